/*
 * Lets the user pick SharePoint sites and, inside them, drives, folders and files, and writes that
 * choice into the shared job object. Initialize fills the site list through a token request and
 * SitesOperations. Toggling a site through SelectSiteCommand adds or removes the site's entry in
 * the job's SitesList and its root in HierarchyNodes, then loads that site's drives. Drive and
 * folder nodes load their children the first time they are expanded, and nodes passed through
 * AttachNode report IsChecked changes to OnNodeChecked, which rebuilds the item entries of
 * SitesList and SelectedItemsRegistry from the whole tree. UpdateSummary recomputes the summary
 * rows after each of these changes.
 */
using MOCommunicator;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Solrevo.Office365Backup.ViewModels
{
    public class SharePointDataSelectionStepViewModel : ViewModelBase
    {

        /// <summary>
        /// Starts true, so BackupTypeLabel reads "Selective" and SelectSite takes the
        /// FetchFoldersForSite branch until this is set false.
        /// </summary>
        private bool isSelectiveBackup = true;
        /// <summary>
        /// Read once at construction and again by LoadSites. ExecuteChangeHierarchyMode and one
        /// line in SelectSite write to CJobConfig.jobDetails directly instead of this field.
        /// </summary>
        CommonAPI.Job m_objJob = CJobConfig.jobDetails;
        private SharePointSiteOption selectedSite;
        CommonAPI.LogGenerator logger;
        public SharePointDataSelectionStepViewModel()
        {
            // The command parameter is the clicked site option; the same command both selects and
            // deselects it.
            SelectSiteCommand = new RelayCommand<SharePointSiteOption>(SelectSite);

            ChangeHierarchyModeCommand = new RelayCommand<string>(ExecuteChangeHierarchyMode);
        }
        public ICommand ChangeHierarchyModeCommand { get; set; }
        /// <summary>
        /// Compares the mode exactly and case-sensitively against two literals; any other value,
        /// null included, leaves Hir as it was. It does not touch IsWithHierarchy or
        /// IsWithoutHierarchy, so those bound flags must be kept in step elsewhere.
        /// </summary>
        public void ExecuteChangeHierarchyMode(string mode)
        {
            try
            {
                if (Models.CJobConfig.jobDetails == null)
                    return;

                if (mode == "WithHierarchy")
                {
                    Models.CJobConfig.jobDetails.Hir = true;
                }
                else if (mode == "WithoutHierarchy")
                {
                    Models.CJobConfig.jobDetails.Hir = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message}", "Exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public event Action<SelectableFolderNode>? CheckedChanged;
        /// <summary>
        /// Initialize treats a non-empty collection here as proof that sites are already loaded.
        /// </summary>
        public ObservableCollection<SharePointSiteOption> Sites
        {
            get => sites;
            set
            {
                sites = value;
                OnPropertyChanged(nameof(Sites));
            }
        }
        public SelectableFolderNode Parent { get; set; }
        public ObservableCollection<SelectionSummaryRow> SummaryRows
        {
            get => summaryRows;
            set
            {
                summaryRows = value;
                OnPropertyChanged(nameof(SummaryRows));
            }
        }
        /// <summary>
        /// OnNodeChecked rebuilds this from scratch on every check change, and SelectSite drops the
        /// entries of a site when it is deselected.
        /// </summary>
        public ObservableCollection<SelectedItemMetadata> SelectedItemsRegistry
        {
            get => selectedItemsRegistry;
            set { selectedItemsRegistry = value; OnPropertyChanged(nameof(SelectedItemsRegistry)); }
        }

        public async Task Initialize()
        {
            if (sites != null && sites.Count > 0) return;

            await LoadSites();
            RefreshSiteSelection();
        }
        private bool _IsWithoutHierarchy;

        /// <summary>
        /// Besides its own change, it notifies FolderNodes and SelectedPaths so bindings re-read
        /// them. SelectedPaths builds a new collection from the job on every read.
        /// </summary>
        public SharePointSiteOption SelectedSite
        {
            get => selectedSite;
            set
            {
                selectedSite = value;
                OnPropertyChanged(nameof(SelectedSite));
                OnPropertyChanged(nameof(FolderNodes));
                OnPropertyChanged(nameof(SelectedPaths));
                RefreshSiteSelection();
                UpdateSummary();
            }
        }
        /// <summary>
        /// Also notifies BackupTypeLabel because the label is derived from this flag. SelectSite
        /// branches on that label, so a switch only affects sites toggled afterwards; drive nodes
        /// already built keep their checkbox mode.
        /// </summary>
        public bool IsSelectiveBackup
        {
            get => isSelectiveBackup;
            set
            {
                isSelectiveBackup = value;
                OnPropertyChanged(nameof(IsSelectiveBackup));
                OnPropertyChanged(nameof(BackupTypeLabel));
            }
        }
        /// <summary>
        /// true gives "Selective" and false gives "Complete"; SelectSite compares against the
        /// literal "Selective", so changing this text changes which fetch runs.
        /// </summary>
        public string BackupTypeLabel => IsSelectiveBackup ? "Selective" : "Complete";

        public ObservableCollection<SelectableFolderNode> FolderNodes
        {
            get => folderNodes;
            set
            {
                folderNodes = value;
                OnPropertyChanged(nameof(FolderNodes));
            }
        }
        /// <summary>
        /// What the job holds: the name of each selected site and the path of each selected drive,
        /// folder or file.
        /// </summary>
        public ObservableCollection<string> SelectedPaths => new(m_objJob?.SitesList?.Select(x => x.Paths ?? x.Name) ?? []);
        private ObservableCollection<SharePointSiteOption> sites = [];

        private ObservableCollection<SelectionSummaryRow> summaryRows = [];
        private ObservableCollection<SelectedItemMetadata> selectedItemsRegistry = new();
        private ObservableCollection<SelectableFolderNode> folderNodes = new();

        // ------------------------------------------------------------
        // Site Selection
        // ------------------------------------------------------------
        public ICommand SelectSiteCommand { get; }
        /// <summary>
        /// Flips IsSelected instead of setting it. On select it adds one site-level entry, with
        /// null drive and folder ids, unless one exists, adds a tree root and starts loading
        /// drives. On deselect it removes every SitesList entry carrying the site's id, which
        /// includes the drive, folder and file entries OnNodeChecked stored under it, plus the
        /// registry entries and the tree root.
        /// </summary>
        private void SelectSite(SharePointSiteOption site)
        {
            try
            {
                if (site == null)
                    return;

                site.IsSelected = !site.IsSelected;
                // A fresh job may have no list; creating it here lets the Add and RemoveAll calls
                // below work.
                if (m_objJob.SitesList == null)
                {
                    m_objJob.SitesList = new List<CommonAPI.Items>();
                }
                if (site.IsSelected)
                {
                    m_objJob.isSitesSelected = true;
                    // Matches only the site-level entry, so drive or folder entries of the same
                    // site never stop the site entry from being added.
                    if (!m_objJob.SitesList.Any(x => x.Id == site.Id && x.driveId == null && x.folderId == null))
                    {
                        m_objJob.SitesList.Add(new CommonAPI.Items
                        {
                            Id = site.Id,
                            Name = site.Name,
                            isSelected = site.IsSelected,
                            driveId = null,
                            folderId = null,
                            fileId = null,
                            Paths = null
                        });
                        CJobConfig.jobDetails.isSitesSelected = site.IsSelected;
                    }
                    // Runs whether or not the entry already existed, so every select builds a new
                    // root for the site.
                    AddSiteNode(site);

                    // Neither fetch is awaited, so UpdateSummary below runs before the drives
                    // arrive; each fetch calls UpdateSummary again when it finishes. Selective
                    // mode shows drives without checkboxes, while complete mode makes whole drives
                    // checkable.
                    if (BackupTypeLabel == "Selective")
                    {
                        FetchFoldersForSite(site);
                    }
                    else
                    {
                        FetchFoldersForSiteComplete(site);
                    }


                }
                else
                {
                    m_objJob.SitesList.RemoveAll(x => x.Id == site.Id);

                    foreach (var item in SelectedItemsRegistry.Where(x => x.SiteId == site.Id).ToList())
                    {
                        SelectedItemsRegistry.Remove(item);
                    }
                    RemoveSiteNode(site);

                }

                UpdateSummary();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// The root takes the site URL as its title and hides its checkbox. BuildNodePath and
        /// UpdateParentCheckState stop climbing at hidden-checkbox nodes, so this root never
        /// becomes part of an item path. The "Loading..." child is a placeholder that the fetch
        /// methods clear. The map entry for the site id is overwritten if a root already exists.
        /// </summary>
        private void AddSiteNode(SharePointSiteOption site)
        {
            var siteNode = new SelectableFolderNode(site.Siteurl)
            {
                SiteId = site.Id,
                HideCheckbox = true
            };

            var loading = new SelectableFolderNode("Loading...")
            {
                HideCheckbox = true
            };

            siteNode.Children.Add(loading);
            AttachNode(siteNode);
            HierarchyNodes.Add(siteNode);
            siteNodeMap[site.Id] = siteNode;
        }
        /// <summary>
        /// Does nothing when the site has no root in the map. Once the root is out of
        /// HierarchyNodes, its checked descendants no longer count in OnNodeChecked or
        /// UpdateSummary.
        /// </summary>
        private void RemoveSiteNode(SharePointSiteOption site)
        {
            if (siteNodeMap.TryGetValue(site.Id, out var siteNode))
            {
                HierarchyNodes.Remove(siteNode);
                siteNodeMap.Remove(site.Id);
            }
        }
        /// <summary>
        /// Keyed by site id. The fetch methods look the root up here after their awaits, so a site
        /// deselected while its drives load gets no drive nodes.
        /// </summary>
        private Dictionary<string, SelectableFolderNode> siteNodeMap = new();
        /// <summary>
        /// Marks only the option that is reference-equal to SelectedSite as active and every other
        /// option inactive; when SelectedSite is null, all of them are inactive. The loop runs on
        /// an unawaited pool task, so callers continue before the flags change.
        /// </summary>
        private async void RefreshSiteSelection()
        {
            Task.Run(() =>
            {
                foreach (var s in Sites)
                    s.IsActive = ReferenceEquals(s, SelectedSite);
            });
        }
        /// <summary>
        /// Replaces the site root's placeholder with one lazily loading node per drive. It shows the
        /// token call's error and returns, and returns quietly when the site node is already gone.
        /// </summary>
        private async Task FetchFoldersForSite(SharePointSiteOption site)
        {
            try
            {
                if (site == null)
                    return;

                // GetToken reports failure by filling this string through ref; a non-empty value
                // afterwards means no usable token.
                var error = "";
                var tokenHandler = new TokkenHandler(
                    m_objJob.SourceCredential.TenantId,
                    m_objJob.SourceCredential.ClientId,
                    m_objJob.SourceCredential.ClientSecret
                );

                // Moves the token request to the thread pool so the caller's thread is not held
                // while it runs.
                var token = await Task.Run(() => tokenHandler.GetToken(ref error));

                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error);
                    return;
                }

                var api = new SitesOperations();
                var drives = await api.GetDrivesAsync(token, site.Id);

                SelectableFolderNode rootNode;
                if (!siteNodeMap.TryGetValue(site.Id, out rootNode))
                    return; // <-- SAFE GUARD

                // Tree changes go through the application dispatcher, which lets this code run
                // whatever thread resumes after the awaits.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    rootNode.Children.Clear();
                });

                foreach (var drive in drives)
                {
                    // In this mode the drive hides its checkbox and is never passed to AttachNode,
                    // so a selection can only start below drive level.
                    var driveNode = new SelectableFolderNode(drive.name)
                    {
                        SiteId = site.Id,
                        DriveId = drive.driveId,
                        Id = drive.driveId,
                        IsFolder = true,
                        HideCheckbox = true,
                        Parent = rootNode
                    };

                    driveNode.Children.Add(new SelectableFolderNode("Loading...")
                    {
                        HideCheckbox = true
                    });

                    // The token is captured by the expand handler and reused for every lazy load
                    // under this drive.
                    AttachDriveExpandHandler(driveNode, token, site.Id, drive.driveId);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        rootNode.Children.Add(driveNode);
                    });
                }

                UpdateSummary();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Follows the same flow as FetchFoldersForSite, except that each drive shows an unchecked
        /// checkbox and is attached. A whole drive can therefore be selected, and children loaded
        /// later take the drive's checked state.
        /// </summary>
        private async Task FetchFoldersForSiteComplete(SharePointSiteOption site)
        {
            try
            {
                if (site == null)
                    return;

                var error = "";
                var tokenHandler = new TokkenHandler(
                    m_objJob.SourceCredential.TenantId,
                    m_objJob.SourceCredential.ClientId,
                    m_objJob.SourceCredential.ClientSecret
                );

                var token = await Task.Run(() => tokenHandler.GetToken(ref error));

                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error);
                    return;
                }

                var api = new SitesOperations();
                var drives = await api.GetDrivesAsync(token, site.Id);

                SelectableFolderNode rootNode;
                if (!siteNodeMap.TryGetValue(site.Id, out rootNode))
                    return; // <-- SAFE GUARD

                Application.Current.Dispatcher.Invoke(() =>
                {
                    rootNode.Children.Clear();
                });

                foreach (var drive in drives)
                {
                    var driveNode = new SelectableFolderNode(drive.name)
                    {
                        SiteId = site.Id,
                        DriveId = drive.driveId,
                        Id = drive.driveId,
                        IsFolder = true,
                        IsChecked = false,
                        HideCheckbox = false,
                        Parent = rootNode
                    };

                    driveNode.Children.Add(new SelectableFolderNode("Loading...")
                    {
                        HideCheckbox = true
                    });
                    // Attached before it joins the tree. AttachNode also reaches the placeholder
                    // child, which OnNodeChecked ignores by its title.
                    AttachNode(driveNode);
                    AttachDriveExpandHandler(driveNode, token, site.Id, drive.driveId);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        rootNode.Children.Add(driveNode);
                    });
                }

                UpdateSummary();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs on any IsChecked change of an attached node, in either direction, and uses the node
        /// only as a trigger. It collects every visible checked node under HierarchyNodes and keeps
        /// those with no checked ancestor. Then it deletes all SitesList entries that have a drive,
        /// folder or file id and adds one entry per kept node, so site-level entries survive.
        /// Example: with folder A and its subfolder B both checked, only A is stored, because A
        /// covers B.
        /// </summary>
        private void OnNodeChecked(SelectableFolderNode node)
        {
            if (node == null || node.HideCheckbox || node.Title == "Loading...")
                return;

            if (m_objJob.SitesList == null)
                m_objJob.SitesList = new List<CommonAPI.Items>();

            // Remove ALL previous checked items (folder + file) so hierarchy collapses cleanly
            var checkedNodes = GetAllCheckedNodes(HierarchyNodes)
                               .Where(n => !HasCheckedAncestor(n))   // ← only root-most items
                               .ToList();
            // The kept list is built before this removal and the adds come after it, so each call
            // replaces the item entries instead of piling onto them.
            m_objJob.SitesList.RemoveAll(x =>
                x.driveId != null ||
                x.folderId != null ||
                x.fileId != null);

            // Add all top-most selected nodes into SitesList
            foreach (var item in checkedNodes)
            {
                // Three path forms come from one node: the full path with site and drive ids in
                // front, the chain of ancestor titles without the node, and the direct parent's
                // title only.
                string path = BuildNodePath(item);           // full path from site root
                string folderpaths = BuildNodePaths(item);
                string parent = BuildNodePathsParent(item);

                m_objJob.SitesList.Add(new CommonAPI.Items
                {
                    Id = item.SiteId,
                    driveId = item.DriveId,
                    folderId = item.IsFolder ? item.Id : null,
                    fileId = !item.IsFolder ? item.Id : null,
                    IsFile = !item.IsFolder,
                    Name = item.Title,
                    isSelected = true,
                    Paths = path,
                    folderPaths = folderpaths,
                    parentPath = parent
                });

            }

            // Registry
            SelectedItemsRegistry.Clear();
            // Built from the same kept nodes, so the registry matches the new SitesList item
            // entries one for one.
            foreach (var item in checkedNodes)
            {
                SelectedItemsRegistry.Add(new SelectedItemMetadata
                {
                    SiteId = item.SiteId,
                    DriveId = item.DriveId,
                    FolderOrFileId = item.Id,
                    Name = item.Title,
                    IsFolder = item.IsFolder,
                    Path = BuildNodePath(item),
                    folderPaths = BuildNodePaths(item),
                    ParentFolder = BuildNodePathsParent(item)
                });
            }

            UpdateSummary();
        }
        /// <summary>
        /// Climbs through every Parent up to the top. Hidden-checkbox nodes and placeholders are
        /// skipped but do not stop the climb, and the first checked visible ancestor returns true.
        /// </summary>
        private bool HasCheckedAncestor(SelectableFolderNode node)
        {
            var parent = node.Parent;

            while (parent != null)
            {
                if (!parent.HideCheckbox &&
                    parent.IsChecked &&
                    parent.Title != "Loading...")
                {
                    return true; // ancestor already checked → skip child
                }

                parent = parent.Parent;
            }

            return false;
        }
        /// <summary>
        /// Depth-first with each parent before its descendants. It also descends under unchecked
        /// nodes, so a checked item below an unchecked folder is still found. Null input yields an
        /// empty list.
        /// </summary>
        private List<SelectableFolderNode> GetAllCheckedNodes(IEnumerable<SelectableFolderNode> nodes)
        {
            var list = new List<SelectableFolderNode>();

            if (nodes == null)
                return list;

            foreach (var n in nodes)
            {
                if (!n.HideCheckbox && n.IsChecked && n.Title != "Loading...")
                    list.Add(n);

                if (n.Children != null && n.Children.Count > 0)
                    list.AddRange(GetAllCheckedNodes(n.Children));
            }

            return list;
        }
        /// <summary>
        /// Example: site S, drive id d1 titled "Documents", folder A holding f.txt. In selective
        /// mode the drive hides its checkbox, the climb stops there, and the result is
        /// "S/d1/A/f.txt". In complete mode the drive's title is included, giving
        /// "S/d1/Documents/A/f.txt".
        /// </summary>
        private string BuildNodePath(SelectableFolderNode node)
        {
            if (node == null)
                return string.Empty;

            var pathParts = new List<string>();
            var cur = node;

            // Collect parent chain (bottom → top)
            while (cur != null && cur.HideCheckbox == false)
            {
                if (!string.IsNullOrWhiteSpace(cur.Title) &&
                    cur.Title != "Loading...")
                {
                    pathParts.Insert(0, cur.Title.Trim('/'));
                }

                cur = cur.Parent;              // walks SharePoint hierarchy naturally
            }

            // Build path: siteId + driveId + folder chain + (optional file)
            string folderPath = string.Join("/", pathParts);

            // TrimEnd drops the trailing slash when DriveId is null or empty, so "S/" becomes "S".
            var sitePrefix = (node.SiteId + "/" + node.DriveId).TrimEnd('/');

            if (string.IsNullOrWhiteSpace(folderPath))
                return sitePrefix;

            return sitePrefix + "/" + folderPath;
        }
        /// <summary>
        /// Climbs like BuildNodePath but starts at the parent, so the node's own title and the id
        /// prefix are left out. For f.txt in the example above it gives "A" in selective mode and
        /// "Documents/A" in complete mode; an item at a selective drive's root gives an empty
        /// string.
        /// </summary>
        private string BuildNodePaths(SelectableFolderNode node)
        {
            if (node == null)
                return string.Empty;

            var pathParts = new List<string>();
            var cur = node.Parent;

            // Collect parent chain (bottom → top)
            while (cur != null && cur.HideCheckbox == false)
            {
                if (!string.IsNullOrWhiteSpace(cur.Title) &&
                    cur.Title != "Loading...")
                {
                    pathParts.Insert(0, cur.Title.Trim('/'));
                }

                cur = cur.Parent;              // walks SharePoint hierarchy naturally
            }

            return string.Join("/", pathParts);

        }
        /// <summary>
        /// Gives the direct parent's title with slashes trimmed, for example "A" for f.txt. It is
        /// empty when there is no parent, when the parent hides its checkbox (a site root or a
        /// selective-mode drive), or when the parent's title is blank or a placeholder.
        /// </summary>
        private string BuildNodePathsParent(SelectableFolderNode node)
        {
            if (node?.Parent == null)
                return string.Empty;
            if (node.Parent.HideCheckbox)
                return string.Empty;

            // Only folders create a parent ID
            if (!string.IsNullOrWhiteSpace(node.Parent.Title) &&
                node.Parent.Title != "Loading...")
            {
                return node.Parent.Title.Trim('/');
            }

            return string.Empty;
        }
        /// <summary>
        /// Sets every descendant to the value depth-first, placeholder children included.
        /// </summary>
        private void SetChildren(SelectableFolderNode node, bool value)
        {
            foreach (var child in node.Children)
            {
                child.IsChecked = value;
                SetChildren(child, value);
            }
        }
        /// <summary>
        /// Checks the parent only when every child is checked, placeholder children included, then
        /// climbs until it reaches a hidden-checkbox parent. Unchecking one child therefore clears
        /// each visible ancestor up to that stop.
        /// </summary>
        private void UpdateParentCheckState(SelectableFolderNode node)
        {
            if (node?.Parent == null)
                return;

            var parent = node.Parent;

            // stop at root
            if (parent.HideCheckbox)
                return;

            bool allChecked = parent.Children
                                    .All(x => x.IsChecked);

            parent.IsChecked = allChecked;

            UpdateParentCheckState(parent);
        }
        /// <summary>
        /// Loads the drive's root items the first time the node is expanded. IsLoaded is set only
        /// after the request returns, so a request that throws leaves the placeholder in place and
        /// the next expansion tries again.
        /// </summary>
        private void AttachDriveExpandHandler(
    SelectableFolderNode driveNode,
    string token,
    string siteId,
    string driveId)
        {
            driveNode.PropertyChanged += async (s, e) =>
            {
                if (e.PropertyName != nameof(SelectableFolderNode.IsExpanded))
                    return;

                if (!driveNode.IsExpanded || driveNode.IsLoaded)
                    return;

                try
                {
                    var api = new SitesOperations();

                    // Get root items of the drive
                    var folders = await api.GetDriveRootFolderAsync(
                        token,
                        siteId,
                        driveId);

                    // Set before the children are added, so a later expansion skips loading even
                    // while the children are still being filled in.
                    driveNode.IsLoaded = true;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Remove "Loading..." placeholder
                        driveNode.Children.Clear();
                    });

                    foreach (var item in folders)
                    {
                        // Each child takes the drive's current IsChecked, so items loaded under a
                        // checked drive appear checked. HasCheckedAncestor then keeps them out of
                        // SitesList, because the drive already covers them.
                        var childNode = new SelectableFolderNode(
                            item.Name,
                            item.Id,
                            item.IsFolder)
                        {
                            SiteId = siteId,
                            DriveId = driveId,
                            Parent = driveNode,
                            IsChecked = driveNode.IsChecked,
                            HideCheckbox = false
                        };

                        if (item.IsFolder)
                        {
                            childNode.Children.Add(
                                new SelectableFolderNode("Loading...")
                                {
                                    HideCheckbox = true
                                });
                            // Next-level expansion (folder lazy loading)
                            AttachFolderExpandHandler(childNode, token, siteId, driveId);
                        }

                        // Attached after the initializer set IsChecked, so that first value does
                        // not run OnNodeChecked.
                        AttachNode(childNode);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            driveNode.Children.Add(childNode);
                        });
                    }
                    UpdateSummary();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
        }
        /// <summary>
        /// Adds a new handler on every call and recurses into existing children. A node attached
        /// twice therefore runs OnNodeChecked twice for each change.
        /// </summary>
        private void AttachNode(SelectableFolderNode node)
        {
            // Attach checkbox logic
            node.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SelectableFolderNode.IsChecked))
                    OnNodeChecked(node);
            };

            foreach (var c in node.Children)
                AttachNode(c);
        }
        /// <summary>
        /// Follows the pattern of the drive handler but loads a folder's children by the folder's
        /// Id and records ParentFolderId. It attaches itself to each child folder, so expansion
        /// goes as deep as the data does.
        /// </summary>
        private void AttachFolderExpandHandler(
    SelectableFolderNode folderNode,
    string token,
    string siteId,
    string driveId)
        {
            folderNode.PropertyChanged += async (s, e) =>
            {
                if (e.PropertyName != nameof(SelectableFolderNode.IsExpanded))
                    return;

                if (!folderNode.IsExpanded || folderNode.IsLoaded)
                    return;

                try
                {
                    var api = new SitesOperations();
                    var driveItems = await api.GetSharePointItemsAsync(
                        token,
                        siteId,
                        driveId,
                        folderNode.Id,
                        "");

                    folderNode.IsLoaded = true;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        folderNode.Children.Clear();
                    });

                    foreach (var item in driveItems)
                    {
                        var childNode = new SelectableFolderNode(
                            item.Name,
                            item.Id,
                            item.IsFolder)
                        {
                            SiteId = siteId,
                            DriveId = driveId,
                            ParentFolderId = folderNode.Id,
                            Parent = folderNode,
                            IsChecked = folderNode.IsChecked,
                            HideCheckbox = false
                        };
                        if (item.IsFolder)
                        {
                            childNode.Children.Add(
                                new SelectableFolderNode("Loading...")
                                {
                                    HideCheckbox = true
                                });
                            // Recursive handler → infinite depth expansion
                            AttachFolderExpandHandler(childNode, token, siteId, driveId);
                        }

                        // Attach selection logic
                        AttachNode(childNode);

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            folderNode.Children.Add(childNode);
                        });
                    }
                    UpdateSummary();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
        }
        // ------------------------------------------------------------
        // Summary
        // ------------------------------------------------------------
        private void UpdateSummary()
        {
            SummaryRows.Clear();
            SummaryRows.Add(new SelectionSummaryRow("Selected Source", "SharePoint", "\uE958"));
            SummaryRows.Add(new SelectionSummaryRow(
                "Selected Sites",
                Sites.Count(x => x.IsSelected).ToString(),
                "\uE8F4"));

            // Counts the checked folders of the tree in HierarchyNodes.
            var checkedFolders = GetAllCheckedNodes(HierarchyNodes).Where(x => x.IsFolder).ToList();
            SummaryRows.Add(new SelectionSummaryRow(
                "Selected Folders",
                checkedFolders.Count.ToString(),
                "\uE8B7"));

            SummaryRows.Add(new SelectionSummaryRow(
                "Root Folders Selected",
                checkedFolders.Count(x => !HasCheckedAncestor(x)).ToString(),
                "\uE8B7"));
        }

        /// <summary>
        /// Leaves the job's SitesList and SelectedItemsRegistry unchanged. Emptying Sites makes the
        /// next Initialize load the list again.
        /// </summary>
        public void reset()
        {
            SummaryRows.Clear();
            Sites.Clear();
            HierarchyNodes.Clear();
        }

        /// <summary>
        /// Reloads the job from CJobConfig, then requests the token and the sites on the calling
        /// thread; only the mapping to options runs on the pool. Each step goes on only when its
        /// error string is empty, so a failure leaves Sites as it was. Choosing the first site runs
        /// the SelectedSite setter, which refreshes the site marks and the summary.
        /// </summary>
        async Task LoadSites()
        {
            try
            {
                var error = "";
                m_objJob = Models.CJobConfig.jobDetails;

                var tokenHandler = new TokkenHandler(
            m_objJob.SourceCredential.TenantId,
            m_objJob.SourceCredential.ClientId,
            m_objJob.SourceCredential.ClientSecret
            );
                var token = tokenHandler.GetToken(ref error);


                if (string.IsNullOrEmpty(error))
                {
                    SitesOperations operations = new SitesOperations();
                    var siteData = operations.GetSites(token, ref error);

                    if (string.IsNullOrEmpty(error))
                    {
                        var siteList = await Task.Run(() =>
                            siteData
                                .Select(item => new SharePointSiteOption(
                                    GetInitials(item.Name),
                                    item.Name,
                                    item.Id,
                                    item.WebUrl,
                                    false,
                                    GetRandomColor()
                                ))
                                .ToList()

                        );

                        Sites = new ObservableCollection<SharePointSiteOption>(siteList);

                        if (Sites.Count > 0)
                        {
                            SelectedSite = Sites[0];
                        }
                        UpdateSummary();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Examples: "Team Site Alpha" gives "TS", "Marketing" gives "M", and null or blank gives
        /// "SP". Only the first letters of the first two words are used.
        /// </summary>
        private string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "SP";

            var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
                return parts[0].Substring(0, 1).ToUpper();

            return $"{parts[0][0]}{parts[1][0]}".ToUpper();
        }

        /// <summary>
        /// Returns one of the seven strings with equal chance, using a new Random on each call.
        /// </summary>
        private string GetRandomColor()
        {
            var colors = new[]
            {
            "#008C99",
            "#4B7BA7",
            "#0891B2",
            "#6D4EB3",
            "#6B514E",
            "#E67E22",
            "#16A085"
        };

            var r = new Random();
            return colors[r.Next(colors.Length)];
        }

        private bool _IsWithHierarchy = true;
        /// <summary>
        /// Notifies only on a real change. It starts true while IsWithoutHierarchy starts false,
        /// and neither setter changes the other flag or the job.
        /// </summary>
        public bool IsWithHierarchy
        {
            get => _IsWithHierarchy;
            set
            {
                if (_IsWithHierarchy != value)
                {
                    _IsWithHierarchy = value;
                    OnPropertyChanged(nameof(IsWithHierarchy));
                }
            }
        }

        public bool IsWithoutHierarchy
        {
            get => _IsWithoutHierarchy;
            set
            {
                if (_IsWithoutHierarchy != value)
                {
                    _IsWithoutHierarchy = value;
                    OnPropertyChanged(nameof(IsWithoutHierarchy));
                }
            }
        }

        private ObservableCollection<SelectableFolderNode> hierarchyNodes
            = new ObservableCollection<SelectableFolderNode>();

        /// <summary>
        /// Holds one root per selected site. OnNodeChecked, UpdateSummary and GetAllCheckedNodes
        /// scan from here, so a node not reachable from this collection never counts as selected.
        /// </summary>
        public ObservableCollection<SelectableFolderNode> HierarchyNodes
        {
            get => hierarchyNodes;
            set { hierarchyNodes = value; OnPropertyChanged(nameof(HierarchyNodes)); }
        }
    }
}
