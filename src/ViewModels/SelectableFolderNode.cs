/*
 * A node in a check-box tree of folders, files and drives, with flags for lazy loading and
 * expansion. Checking or unchecking a node pushes the same state to all of its descendants. Each
 * ancestor up to the nearest drive node then becomes checked only if all of its children are
 * checked. The _isUpdating flag marks changes made by this cascade, so they notify the UI without
 * starting another cascade.
 */
using Solrevo.Office365Backup.Views;
using System.Collections.ObjectModel;

namespace Solrevo.Office365Backup.ViewModels;

public class SelectableFolderNode : ViewModelBase
{
    public SelectableFolderNode Parent { get; set; }
    public string Id { get; set; }
    public string Title { get; set; }
    public bool HideCheckbox { get; set; }         
    public string SiteId { get; set; }
    public string DriveId { get; set; }
    public string ParentFolderId { get; set; }
    public bool IsFolder { get; set; }
    public string NodeType { get; set; }
    public bool IsFile { get; set; }
    public string fileId { get; set; }
    public string folderId { get; set; }
    public ObservableCollection<SelectableFolderNode> Children { get; set; }

    private bool isExpanded;
    public bool IsExpanded
    {
        get => isExpanded;
        set { isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); }
    }

    private bool isLoaded;
    public bool IsLoaded
    {
        get => isLoaded;
        set { isLoaded = value; OnPropertyChanged(nameof(IsLoaded)); }
    }

    private bool isReadOnlySelection;
    public bool IsReadOnlySelection
    {
        get => isReadOnlySelection;
        set { isReadOnlySelection = value; OnPropertyChanged(nameof(IsReadOnlySelection)); }
    }

    public SelectableFolderNode(string title) { Title = title; Children = new ObservableCollection<SelectableFolderNode>(); }

    public SelectableFolderNode(string title, string id, bool isFolder) : this(title)
    {
        Id = id;
        IsFolder = isFolder;
    }

    private bool isDriveNode;
    public bool IsDriveNode
    {
        get => isDriveNode;
        set
        {
            isDriveNode = value;
            OnPropertyChanged(nameof(IsDriveNode));
        }
    }

    private bool isChecked;
    public bool IsChecked
    {
        get => isChecked;
        // Example: take a folder whose children A and B are both checked. Unchecking A unchecks
        // A's descendants, then sets the folder to false; that nested set only notifies, because
        // the folder is marked as updating. B keeps its state, and the grandparent is recomputed
        // next.
        set
        {
            if (isChecked == value) return;

            isChecked = value;
            OnPropertyChanged(nameof(IsChecked));

            if (_isUpdating) return;

            UpdateChildrenState(isChecked);
            UpdateParentState();
        }
    }

    private bool _isUpdating = false;

    /// <summary>
    /// Marking each child stops its setter from calling UpdateParentState for every child in the
    /// loop. The explicit recursion still reaches grandchildren even when a child's state was
    /// already equal and its setter returned early.
    /// </summary>
    void UpdateChildrenState(bool value)
    {
        foreach (var child in Children)
        {
            child._isUpdating = true;
            child.IsChecked = value;
            child.UpdateChildrenState(value);
            child._isUpdating = false;
        }
    }


    void UpdateParentState()
    {
        if (Parent == null) return;

        // A drive node's check state changes only when it is set directly, never through its
        // children.
        if (Parent.IsDriveNode) return;

        Parent._isUpdating = true;

        bool allChecked = true;

        foreach (var child in Parent.Children)
        {
            if (!child.IsChecked)
            {
                allChecked = false;
                break;
            }
        }

        Parent.IsChecked = allChecked;
        Parent.UpdateParentState();

        Parent._isUpdating = false;
    }
}
