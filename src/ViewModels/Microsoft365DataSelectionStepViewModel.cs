/*
 * Drives a wizard step where the user picks which Microsoft 365 users, and which of their mailbox
 * or OneDrive folders, go into a backup job. GetUsers fetches the tenant's users into MailList and
 * OneDriveList. PopulateUsersBasedOnView turns the active tab's list into Users, and each option's
 * SelectionChanged event calls OnUserSelection, which adds or removes a root node in FolderNodes
 * and a "User" entry in the job. Expanding a node runs a category handler or SubfolderFetch; these
 * fetch children on a pool thread, add them on the dispatcher, and then call
 * RecalculateSelectedFolderPaths, which rewrites the Folder and File entries of the active tab's
 * list in m_job. The two tabs keep separate trees by swapping FolderNodes with otherViewNodes.
 */
using CommonAPI;
using LocalOprations;
using MOCommunicator;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Services;
using Solrevo.Office365Backup.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Task = System.Threading.Tasks.Task;

namespace Solrevo.Office365Backup.ViewModels
{
    /// <summary>
    /// Writes both per-user and per-folder entries into m_job's MailBoxUsersList or
    /// OneDriveUsersList, always choosing the list from ActiveView at the moment of the call, so a
    /// tab switch in the middle of an operation changes which list later steps touch.
    /// </summary>
    public sealed class Microsoft365DataSelectionStepViewModel : ViewModelBase
    {
        /// <summary>
        /// Per-tab selection state, filled from the same fetched users; OnUserSelection updates
        /// only the active tab's list, so a user can be ticked in one tab and not in the other.
        /// </summary>
        public ObservableCollection<UserModel> MailList { get; set; } = new ObservableCollection<UserModel>();
        public ObservableCollection<UserModel> OneDriveList { get; set; } = new ObservableCollection<UserModel>();

        /// <summary>
        /// Guards only the duplicate check that reads FolderNodes in OnUserSelection; adds and
        /// removes on FolderNodes go through the dispatcher instead.
        /// </summary>
        private readonly object _collectionLock = new object();
        private Microsoft365UserOption selectedUser;
        /// <summary>
        /// Handed to the mail, calendar and contact operation objects that the fetch handlers
        /// create.
        /// </summary>
        private LocalOprations.CExecutionHandlerForBackend CExeHandler;
        private LogGenerator logger = new LogGenerator();
        /// <summary>
        /// Replaced with a new draft on every OnUserSelection call, so it carries only the count
        /// and summary from the latest selection change.
        /// </summary>
        public CreateBackupJobDraft draft;
        public string error;
        public ObservableCollection<Items> SelectedFolderItems { get; set; } = new ObservableCollection<Items>();
        /// <summary>
        /// Raised only around the replay loop in PopulateUsersBasedOnView.
        /// </summary>
        private bool isLoadingView = false;

        public Microsoft365DataSelectionStepViewModel()
        {
            // Setting ActiveView to a different tab runs its setter, which swaps the trees and
            // reloads the user list for the new tab.
            ShowMailboxCommand = new RelayCommand(() => ActiveView = "Mailbox");
            ShowOneDriveCommand = new RelayCommand(() => ActiveView = "OneDrive");
            SelectUserCommand = new RelayCommand<Microsoft365UserOption>(SelectUser);
            FolderSelectedCommand = new RelayCommand<SelectableFolderNodeMail>(OnFolderClick);

            // RefreshAllPathsAction is static on the node class, so the view model constructed
            // most recently is the one whose paths each node's callback recalculates.
            SelectableFolderNodeMail.RefreshAllPathsAction = () =>
            {
                RecalculateSelectedFolderPaths();
            };
            // GetUsers has no await, so when Initialize calls it, it runs to completion before
            // returning, and Users is already filled when the next line checks its count.
            Initialize();
            // The first user becomes the selected one, and RefreshUserSelection then marks only
            // that option as active.
            if (Users.Count > 0) { selectedUser = Users[0]; }
            RefreshUserSelection();
        }

        public ObservableCollection<Microsoft365UserOption> Users { get; set; } = new ObservableCollection<Microsoft365UserOption>();
        public ICommand FolderSelectedCommand { get; set; }

        /// <summary>
        /// Recalculates from the whole tree, not just the clicked node, so the argument is only
        /// checked for null and used in the log line.
        /// </summary>
        public void OnFolderClick(SelectableFolderNodeMail selectedFolder)
        {
            if (selectedFolder == null)
            {
                return;
            }
            RecalculateSelectedFolderPaths();
            logger.WriteLog($"[UI Selection Updated] Folder: {selectedFolder.Title}, Status: {selectedFolder.IsChecked}");
        }

        /// <summary>
        /// Handles one user's tick or untick in the active tab. Ticking adds a root node and one
        /// "User" job entry; unticking removes the root node and every job entry whose Id is that
        /// user's id, folder entries included. Being async void, callers do not wait for the
        /// OneDrive folder load.
        /// </summary>
        public async void OnUserSelection(string userId, bool isSelected, Microsoft365UserOption userOption)
        {
            // The draft is recreated before anything else, so the values set below are the only
            // ones it holds.
            draft = new CreateBackupJobDraft();

            // During a replay from PopulateUsersBasedOnView the lists already hold this state, so
            // only the tree and job are rebuilt.
            if (!isLoadingView)
            {
                // An existing entry is updated in place; a user not yet in the list is appended
                // with the option's name.
                var targetCollection = (ActiveView == "Mailbox") ? MailList : OneDriveList;
                var existingItem = targetCollection.FirstOrDefault(x => x.UserId == userId);

                if (existingItem != null)
                {
                    existingItem.IsSelected = isSelected;
                }
                else
                {
                    targetCollection.Add(new UserModel { UserName = userOption.Name, UserId = userId, IsSelected = isSelected });
                }
            }

            bool isMailboxView = (ActiveView == "Mailbox");
            // ??= creates the list on first use and stores it on m_job, so targetJobList is the
            // job's own list and every add or remove below changes the job.
            List<Items> targetJobList = isMailboxView ? (m_job.MailBoxUsersList ??= new List<Items>()) : (m_job.OneDriveUsersList ??= new List<Items>());

            if (isSelected)
            {
                bool alreadyExists;
                // The root node's FolderId is the user id, so this finds a root already built for
                // this user, for example by an earlier replay.
                lock (_collectionLock) { alreadyExists = FolderNodes.Any(x => x.FolderId == userId); }

                if (!alreadyExists)
                {
                    // Passing userId as both ids marks this as the user root, which the path
                    // builders skip when recording entries and use to reset paths for children.
                    var userRootNode = new SelectableFolderNodeMail(userOption.Name, "", false, true, userId, userId);

                    Application.Current.Dispatcher.Invoke(() => { userRootNode.Children.Clear(); });

                    // The Mailbox tab gets four fixed category nodes, each wired to its own
                    // lazy-load handler; the OneDrive root gets its children from
                    // LoadOneDriveFoldersAsync below.
                    if (isMailboxView)
                    {
                        var mailboxNode = new SelectableFolderNodeMail("Mailbox", "", false, true, userId, userId, userRootNode);
                        var calendarNode = new SelectableFolderNodeMail("Calendar", "", false, true, userId, userId, userRootNode);
                        var contactsNode = new SelectableFolderNodeMail("Contacts", "", false, true, userId, userId, userRootNode);
                        var tasksNode = new SelectableFolderNodeMail("Tasks", "", false, true, userId, userId, userRootNode);

                        mailboxNode.folderChanged = OnMailboxNodeClicked;
                        calendarNode.folderChanged = OnCalendarNodeClicked;
                        contactsNode.folderChanged = OnContactsNodeClicked;
                        tasksNode.folderChanged = OnTasksNodeClicked;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            userRootNode.Children.Add(mailboxNode);
                            userRootNode.Children.Add(calendarNode);
                            userRootNode.Children.Add(contactsNode);
                            userRootNode.Children.Add(tasksNode);
                        });
                    }
                    Application.Current.Dispatcher.Invoke(() => { FolderNodes.Add(userRootNode); });
                    // The job flag is set as soon as any root node is built, before any folder is
                    // picked.
                    if (isMailboxView) m_job.isMailBoxSelected = true;
                    else m_job.isOneDriveSelected = true;

                    // Only one "User" entry per user is kept, so ItemCount counts distinct users
                    // added.
                    if (!targetJobList.Any(x => x.Id == userId && x.Type == "User"))
                    {
                        // ItemCount is one counter shared by both tabs: ticking user A in Mailbox
                        // gives 1, and ticking A again in OneDrive adds a new OneDrive "User"
                        // entry and gives 2.
                        ItemCount++;
                        targetJobList.Add(new Items
                        {
                            Id = userId,
                            Name = userOption.Name,
                            isSelected = userOption.IsSelected,
                            Type = "User",
                            folderId = null, // User level
                            IsFile = false
                        });
                        // This writes to CJobConfig.jobDetails, the object m_job was last taken
                        // from, using the option's own IsSelected value.
                        if (isMailboxView) Solrevo.Office365Backup.Models.CJobConfig.jobDetails.isMailBoxSelected = userOption.IsSelected;
                        else Solrevo.Office365Backup.Models.CJobConfig.jobDetails.isOneDriveSelected = userOption.IsSelected;
                        SelectedUsersOrSites = ItemCount.ToString();
                        SelectedDataSummary = isMailboxView ? "Mailbox" : "OneDrive";
                        SelectedFolderCountText = "All Complete";
                        draft.SelectedFolderCount = ItemCount.ToString();
                        draft.SelectedDataSummary = SelectedDataSummary;
                    }

                    // Only the OneDrive root loads its first level now; Mailbox categories wait
                    // until they are expanded.
                    if (!isMailboxView) await LoadOneDriveFoldersAsync(userRootNode, userId);
                }
            }
            else
            {
                // Children are unticked before the root is removed, so nodes that stay referenced
                // elsewhere do not keep a checked state.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var nodeToRemove = FolderNodes.FirstOrDefault(x => x.FolderId == userId);
                    if (nodeToRemove != null)
                    {
                        UncheckAllChildrenRecursive(nodeToRemove);
                        FolderNodes.Remove(nodeToRemove);
                    }
                });

                // Folder entries carry the user id in Id as well, so this drops the user's "User"
                // entry and all of that user's folder entries from this tab's list.
                targetJobList.RemoveAll(x => x.Id == userId);

                // ItemCount drops by one per untick and never below zero: ticking A and B gives 2,
                // then unticking A gives 1.
                if (ItemCount > 0) ItemCount--;
                if (targetJobList.Count == 0)
                {
                    if (isMailboxView) m_job.isMailBoxSelected = false;
                    else m_job.isOneDriveSelected = false;
                }

                SelectedUsersOrSites = ItemCount.ToString();
                // The summary names only the services that still have users in the job.
                SelectedDataSummary = m_job.MailBoxUsersList?.Count > 0 ? "Mailbox" : m_job.OneDriveUsersList?.Count > 0 ? "OneDrive" : null;
                // Unlike SelectedDataSummary above, the draft's summary names the active tab even
                // when that tab's list is now empty.
                draft.SelectedFolderCount = ItemCount.ToString();
                draft.SelectedDataSummary = isMailboxView ? "Mailbox" : "OneDrive";
                // Rewrites the tab's Folder and File entries from the trees that remain, so
                // selections under the removed root disappear from the job.
                RecalculateSelectedFolderPaths();
            }
        }

        /// <summary>
        /// Loads the user's top-level mail folders the first time the Mailbox node is expanded.
        /// IsLoadingInProgress blocks a second fetch while one is running, and IsLoaded blocks any
        /// later one.
        /// </summary>
        private async void OnMailboxNodeClicked(bool isExpanded, bool isLoaded, bool isFolder, string folderId, SelectableFolderNodeMail mailboxNode)
        {
            if (!isExpanded || mailboxNode.IsLoaded || mailboxNode.IsLoadingInProgress) return;
            mailboxNode.IsLoadingInProgress = true;

            // The user id is read on the UI thread before the work moves to a pool thread.
            string userId = mailboxNode.RootUserId;
            await Task.Run(() =>
            {
                try
                {
                    var TokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                    var mailOps = new MailOperations(TokenHandler, logger, CExeHandler);
                    string folderCheck = string.Empty;
                    // folderCheck receives error text from the call; it becomes the exception
                    // message when no folders come back.
                    var items = mailOps.GetMailFolders(ref folderCheck, userId);
                    // A failed fetch is reported below, and the node can be expanded again.
                    if (items == null) throw new InvalidOperationException(folderCheck);

                    List<SelectableFolderNodeMail> tempNodes = new List<SelectableFolderNodeMail>();
                    if (items != null)
                    {
                        tempNodes.AddRange(items.Select(item =>
                        {
                            // Only folders with a childFolderCount above zero get SubfolderFetch;
                            // a count of 0 makes the node a leaf that never fetches.
                            bool hasChildren = item.childFolderCount > 0;
                            var node = new SelectableFolderNodeMail(item.displayName, "", false, hasChildren, item.id, userId, mailboxNode);
                            if (hasChildren)
                            {
                                // Removing the handler before adding it leaves exactly one
                                // subscription even if this code runs twice on the same node.
                                node.folderChanged -= SubfolderFetch;
                                node.folderChanged += SubfolderFetch;
                            }
                            return node;
                        }));
                    }

                    // BeginInvoke queues the tree update and lets the pool thread finish without
                    // waiting; the loading flags are cleared inside the queued action, on the UI
                    // thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        mailboxNode.Children.Clear();
                        foreach (var child in tempNodes)
                        {
                            // The backing field is set before the child is added, so a ticked
                            // Mailbox node shows its new folders ticked, and the recalculation
                            // below records them.
                            if (mailboxNode.IsChecked) child._isChecked = true;
                            mailboxNode.Children.Add(child);
                        }
                        mailboxNode.IsLoaded = true;
                        mailboxNode.IsLoadingInProgress = false;
                        // New children may already be ticked, so the job's folder entries are
                        // rebuilt after every load.
                        RecalculateSelectedFolderPaths();
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Mailbox Dynamic Fetch Error: " + ex.Message);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // IsLoaded stays false here, so the next expand runs the fetch again.
                        mailboxNode.Children.Clear();
                        mailboxNode.IsLoadingInProgress = false;
                        MessageBox.Show("Mailbox Dynamic Fetch Error: " + ex.Message);
                    }));
                }
            });
        }

        /// <summary>
        /// Same flow as OnMailboxNodeClicked for the user's calendars, except that a null result
        /// gives a loaded node with no children and a failure is only written to the console.
        /// </summary>
        private async void OnCalendarNodeClicked(bool isExpanded, bool isLoaded, bool isFolder, string folderId, SelectableFolderNodeMail calendarNode)
        {
            if (!isExpanded || calendarNode.IsLoaded || calendarNode.IsLoadingInProgress) return;
            calendarNode.IsLoadingInProgress = true;

            var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, null);

            string userId = calendarNode.RootUserId;
            await Task.Run(() =>
            {
                try
                {
                    var TokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                    var calOps = new calendraOpTruGraphAPI(TokenHandler, logger, CExeHandler);
                    string errorString = string.Empty;
                    // getCalenderFolder takes the user id first and reports errors through
                    // errorString, which this handler does not read.
                    var items = calOps.getCalenderFolder(userId, logger, ref errorString);

                    List<SelectableFolderNodeMail> tempNodes = new List<SelectableFolderNodeMail>();
                    if (items != null)
                    {
                        tempNodes.AddRange(items.Select(item =>
                        {
                            // Calendars have no child calendars, so they are leaves, like task
                            // lists, and SubfolderFetch is never attached to them.
                            bool hasChildren = false;
                            // Tagging children with the calendar type makes the path builders
                            // produce calendars paths for them instead of mailFolders paths.
                            var node = new SelectableFolderNodeMail(item.DisplayName, "", false, hasChildren, item.Id, userId, CommonAPI.Type.calender, calendarNode);
                            if (hasChildren)
                            {
                                node.folderChanged -= SubfolderFetch;
                                node.folderChanged += SubfolderFetch;
                            }
                            return node;
                        }));
                    }

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Clear-then-add replaces any placeholder children the Calendar node was
                        // created with.
                        calendarNode.Children.Clear();
                        foreach (var child in tempNodes)
                        {
                            if (calendarNode.IsChecked) child._isChecked = true;
                            calendarNode.Children.Add(child);
                        }
                        calendarNode.IsLoaded = true;
                        calendarNode.IsLoadingInProgress = false;
                        RecalculateSelectedFolderPaths();
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Mailbox Dynamic Fetch Error: " + ex.Message);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Children are cleared and IsLoaded stays false, so a later expand retries
                        // the fetch.
                        calendarNode.Children.Clear();
                        calendarNode.IsLoadingInProgress = false;
                    }));
                }
            });
        }

        /// <summary>
        /// Same flow for contact folders, but folders with a childFolderCount above zero get
        /// SubfolderFetch, whose Mailbox branch loads their children and gives them the parent's
        /// contact type.
        /// </summary>
        private async void OnContactsNodeClicked(bool isExpanded, bool isLoaded, bool isFolder, string folderId, SelectableFolderNodeMail contactsNode)
        {
            if (!isExpanded || contactsNode.IsLoaded || contactsNode.IsLoadingInProgress) return;
            contactsNode.IsLoadingInProgress = true;

            var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, null);

            string userId = contactsNode.RootUserId;
            await Task.Run(() =>
            {
                try
                {
                    var TokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                    var contactOps = new ContactOprations(TokenHandler, logger, CExeHandler);
                    string folderCheck = string.Empty;
                    // GetContactFolders takes the error string by ref before the user id, matching
                    // GetMailFolders' argument order.
                    var items = contactOps.GetContactFolders(ref folderCheck, userId);

                    List<SelectableFolderNodeMail> tempNodes = new List<SelectableFolderNodeMail>();
                    if (items != null)
                    {
                        tempNodes.AddRange(items.Select(item =>
                        {
                            bool hasChildren = item.childFolderCount > 0;
                            // The contact type steers the path builders to contactFolders paths
                            // for this node and, through SubfolderFetch, for its children.
                            var node = new SelectableFolderNodeMail(item.displayName, "", false, hasChildren, item.id, userId, CommonAPI.Type.contact, contactsNode);
                            if (hasChildren)
                            {
                                node.folderChanged -= SubfolderFetch;
                                node.folderChanged += SubfolderFetch;
                            }
                            return node;
                        }));
                    }

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A null result still ends here with no children and the node marked
                        // loaded, so an empty contact folder list is not fetched again.
                        contactsNode.Children.Clear();
                        foreach (var child in tempNodes)
                        {
                            if (contactsNode.IsChecked) child._isChecked = true;
                            contactsNode.Children.Add(child);
                        }
                        contactsNode.IsLoaded = true;
                        contactsNode.IsLoadingInProgress = false;
                        RecalculateSelectedFolderPaths();
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Mailbox Dynamic Fetch Error: " + ex.Message);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // IsLoaded stays false here, so the next expand retries.
                        contactsNode.Children.Clear();
                        contactsNode.IsLoadingInProgress = false;
                    }));
                }
            });
        }

        /// <summary>
        /// Loads the user's To Do task lists when the Tasks node is expanded; lists are always
        /// leaves, so no deeper fetch is wired.
        /// </summary>
        private async void OnTasksNodeClicked(bool isExpanded, bool isLoaded, bool isFolder, string folderId, SelectableFolderNodeMail tasksNode)
        {
            // As in the other category handlers, a loaded list is not fetched again, so its ticks
            // stay.
            if (!isExpanded || tasksNode.IsLoaded || tasksNode.IsLoadingInProgress) return;
            tasksNode.IsLoadingInProgress = true;

            string userId = tasksNode.RootUserId;
            await Task.Run(() =>
            {
                try
                {
                    var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                    // TaskOperations takes the logger before the token handler and, unlike the
                    // other operation objects, no execution handler.
                    var taskOps = new TaskOperations(logger, tokenHandler);
                    string folderCheck = string.Empty;

                    // The null second argument and the ref error string are passed as given;
                    // folderCheck is not read afterwards.
                    var items = taskOps.GetTaskFolders(userId, null, ref folderCheck);

                    List<SelectableFolderNodeMail> tempNodes = new List<SelectableFolderNodeMail>();
                    if (items != null)
                    {
                        tempNodes.AddRange(items.Select(item =>
                        {
                            bool hasChildren = false;
                            var node = new SelectableFolderNodeMail(item.DisplayName, "", false, hasChildren, item.Id, userId, CommonAPI.Type.task, tasksNode);
                            if (hasChildren)
                            {
                                node.folderChanged -= SubfolderFetch;
                                node.folderChanged += SubfolderFetch;
                            }
                            return node;
                        }));
                    }

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Clearing first replaces whatever the Tasks node held before the fetch.
                        tasksNode.Children.Clear();
                        foreach (var child in tempNodes)
                        {
                            if (tasksNode.IsChecked) child._isChecked = true;
                            tasksNode.Children.Add(child);
                        }
                        tasksNode.IsLoaded = true;
                        tasksNode.IsLoadingInProgress = false;
                        RecalculateSelectedFolderPaths();
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Mailbox Dynamic Fetch Error: " + ex.Message);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Children are cleared and IsLoaded stays false, so the next expand
                        // retries.
                        tasksNode.Children.Clear();
                        tasksNode.IsLoadingInProgress = false;
                    }));
                }
            });
        }


        /// <summary>
        /// Lists the top level of a user's drive for a new OneDrive root node. It sets no
        /// IsLoadingInProgress flag, and OnUserSelection awaits it, so the tick handler finishes
        /// only after the fetch and queued update are done.
        /// </summary>
        private async Task LoadOneDriveFoldersAsync(SelectableFolderNodeMail userRootNode, string userId)
        {
            await Task.Run(() =>
            {
                try
                {
                    var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                    var oneDriveOps = new OneDriveOperations(tokenHandler);
                    string folderCheck = string.Empty;

                    // No folder id is passed here, while SubfolderFetch passes the expanded
                    // folder's id to list one level further down.
                    var items = oneDriveOps.GetItems(null, userId, ref folderCheck);

                    List<SelectableFolderNodeMail> tempNodes = new List<SelectableFolderNodeMail>();
                    if (items != null)
                    {
                        tempNodes.AddRange(items.Where(item => item != null).Select(item =>
                        {
                            // Anything that is not a file is treated as a folder and given
                            // SubfolderFetch, so files stay leaves.
                            bool hasChildren = !item.isFile;
                            var node = new SelectableFolderNodeMail(item.Name, "", false, hasChildren, item.Id, userId, userRootNode);
                            if (hasChildren)
                            {
                                node.folderChanged -= SubfolderFetch;
                                node.folderChanged += SubfolderFetch;
                            }
                            return node;
                        }));
                    }

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Replaces the root's children with the fetched items and marks the root
                        // loaded before recalculating the job entries.
                        userRootNode.Children.Clear();
                        foreach (var child in tempNodes)
                        {
                            if (userRootNode.IsChecked) child._isChecked = true;
                            userRootNode.Children.Add(child);
                        }
                        userRootNode.IsLoaded = true;
                        RecalculateSelectedFolderPaths();
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("OneDrive Fetch Error: " + ex.Message);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The root stays unloaded with no children after a failure; this root has
                        // no expand handler that would retry it.
                        userRootNode.Children.Clear();
                    }));
                }
            });
        }

        /// <summary>
        /// Unticks the node itself first, then every descendant already in the tree; branches not
        /// fetched yet have no nodes to untick.
        /// </summary>
        private void UncheckAllChildrenRecursive(SelectableFolderNodeMail node)
        {
            if (node == null) return;
            node.IsChecked = false;
            foreach (var child in node.Children)
            {
                UncheckAllChildrenRecursive(child);
            }
        }

        /// <summary>
        /// Loads the subfolders of an expanded node for both Mailbox and OneDrive navigation.
        /// </summary>
        public async void SubfolderFetch(bool isExpanded, bool isLoaded, bool isFolder, string folderId, SelectableFolderNodeMail parentNode)
        {
            // Returns when the node is collapsed, the handler reports it as loaded, it is not a
            // folder, or a fetch for it is already running.
            if (!isExpanded | isLoaded || !isFolder || parentNode.IsLoadingInProgress)
                return;

            parentNode.IsLoadingInProgress = true;
            // The user id comes from the node, so the fetch targets the node's own user even when
            // several users are expanded.
            string localUserContextId = parentNode.RootUserId;

            if (parentNode.Children.Count > 0)
            {
                // A node with children shows its first child as "Loading...";
                // ProcessAndPopulatePathsRecursive skips nodes with that title, so the placeholder
                // is never written into the job.
                parentNode.Children[0].Title = "Loading...";
            }

            // ActiveView at the moment of expansion chooses the API, so the tab that owns
            // FolderNodes decides how this node is loaded.
            if (ActiveView == "Mailbox")
            {
                await Task.Run(() =>
                {
                    try
                    {
                        var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                        var mailOps = new MailOperations(tokenHandler, logger, CExeHandler);
                        string folderCheck = string.Empty;

                        // Passing the folder id asks for that folder's child folders rather than
                        // the user's top level.
                        var items = mailOps.GetMailFolders(ref folderCheck, localUserContextId, folderId);

                        List<SelectableFolderNodeMail> tempChildren = new List<SelectableFolderNodeMail>();
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                bool hasChildren = item.childFolderCount > 0;

                                // Set proper type depending on the parent type
                                CommonAPI.Type childType = parentNode.ExchangeType;

                                var node = new SelectableFolderNodeMail(item.displayName, "", false, hasChildren, item.id, localUserContextId, childType, parentNode);
                                if (hasChildren)
                                {
                                    node.folderChanged -= SubfolderFetch;
                                    node.folderChanged += SubfolderFetch;
                                }

                                tempChildren.Add(node);
                            }
                        }

                        // Invoke waits for the tree update, so the finally block below clears the
                        // loading flag only after the children are in place.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            parentNode.Children.Clear();
                            foreach (var child in tempChildren) parentNode.Children.Add(child);

                            parentNode.IsLoaded = true;
                            if (parentNode.IsChecked)
                            {
                                // Children are ticked through the IsChecked property here, after
                                // they are added, while the OneDrive branch below sets the backing
                                // field before adding.
                                foreach (var child in parentNode.Children) child.IsChecked = true;
                            }
                            RecalculateSelectedFolderPaths();
                        });
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error fetching subfolders: " + ex.Message);
                        Application.Current.Dispatcher.Invoke(() => { parentNode.Children.Clear(); });
                    }
                    finally
                    {
                        // Runs on the pool thread after success or failure, so a failed fetch can
                        // be retried by expanding again.
                        parentNode.IsLoadingInProgress = false;
                    }
                });
            }
            else // OneDrive Navigation Mode
            {
                await Task.Run(() =>
                {
                    try
                    {
                        var tokenHandler = new TokkenHandler(m_job.SourceCredential.TenantId, m_job.SourceCredential.ClientId, m_job.SourceCredential.ClientSecret, logger);
                        // This branch builds OneDriveOperations with two extra null arguments,
                        // unlike LoadOneDriveFoldersAsync.
                        var oneDriveOps = new OneDriveOperations(tokenHandler, null, null);
                        string folderCheck = string.Empty;
                        // Lists the children of the expanded folder for the node's user.
                        var items = oneDriveOps.GetItems(folderId, localUserContextId, ref folderCheck);

                        List<SelectableFolderNodeMail> tempChildren = new List<SelectableFolderNodeMail>();
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                // Null items are skipped so they add no node.
                                if (item == null) continue;
                                bool hasChildren = !item.isFile;
                                var node = new SelectableFolderNodeMail(item.Name, "", false, hasChildren, item.Id, localUserContextId, parentNode);

                                if (hasChildren)
                                {
                                    node.folderChanged -= SubfolderFetch;
                                    node.folderChanged += SubfolderFetch;
                                }

                                tempChildren.Add(node);
                            }
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            parentNode.Children.Clear();
                            foreach (var child in tempChildren)
                            {
                                if (parentNode.IsChecked) child._isChecked = true; // Inherit parents check status
                                parentNode.Children.Add(child);
                            }
                            // IsLoaded is set only after a successful listing; the catch path
                            // leaves it false.
                            parentNode.IsLoaded = true;
                            RecalculateSelectedFolderPaths();
                        });
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("OneDrive Error: " + ex.Message);
                        Application.Current.Dispatcher.Invoke(() => { parentNode.Children.Clear(); });
                    }
                    finally
                    {
                        parentNode.IsLoadingInProgress = false;
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the job's folder items from the checked nodes in FolderNodes for the active view.
        /// </summary>
        public void SaveAllSelectedPathsToJob()
        {
            // Only entries typed "Folder" are removed before the rebuild; "User" entries and any
            // "File" entries written by RecalculateSelectedFolderPaths stay in the list.
            Application.Current.Dispatcher.Invoke(() =>
            {
                bool isMailbox = ActiveView == "Mailbox";

                // Isolate jobs dynamically
                var targetList = isMailbox ? (m_job.MailBoxUsersList ??= new List<Items>()) : (m_job.OneDriveUsersList ??= new List<Items>());
                targetList.RemoveAll(x => x.Type == "Folder");

                foreach (var node in FolderNodes)
                {
                    // Both trees' roots are walked from an empty parent path, so each user starts
                    // a fresh path.
                    ProcessNodeRecursive(node, "", targetList);
                }
            });
        }
        /// <summary>
        /// Same as SaveAllSelectedPathsToJob, but it enters through ProcessNodeRecursiveType, which
        /// hands mail-typed subtrees to ProcessNodeRecursive and builds contact, calendar and task
        /// paths itself.
        /// </summary>
        public void SaveAllSelectedPathsToJobType()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                bool isMailbox = ActiveView == "Mailbox";

                // Isolate jobs dynamically
                var targetList = isMailbox ? (m_job.MailBoxUsersList ??= new List<Items>()) : (m_job.OneDriveUsersList ??= new List<Items>());
                targetList.RemoveAll(x => x.Type == "Folder");
                foreach (var node in FolderNodes)
                {
                    ProcessNodeRecursiveType(node, "", targetList);
                }
            });
        }

        /// <summary>
        /// Builds a contact, calendar or task path for the node, records a checked non-root node
        /// once, and then always passes its own path to the children. Any type other than mail,
        /// contact or calendar falls into the task branch.
        /// </summary>
        private void ProcessNodeRecursiveType(SelectableFolderNodeMail node, string parentPath, List<Items> targetList)
        {
            if (node == null || node.FolderId == null) return;
            // Mail-typed nodes, the user root and its categories among them, take the mail paths.
            if (node.ExchangeType == CommonAPI.Type.mail) { ProcessNodeRecursive(node, parentPath, targetList); return; }

            string currentPath;
            if (node.ExchangeType == CommonAPI.Type.contact)
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    // With an empty parent path, the user-id node gives "u1/contactFolders/" and a
                    // contact folder c1 gives "u1/contactFolders/c1/".
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/contactFolders/" : node.RootUserId + "/contactFolders/" + node.FolderId + "/";
                }
                else
                {
                    // A child c2 under "u1/contactFolders/c1/" ends neither in contactFolders/ nor
                    // in childFolders/, so it becomes "u1/contactFolders/c1/childFolders/c2/".
                    if (parentPath.EndsWith("contactFolders/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }
            else if (node.ExchangeType == CommonAPI.Type.calender)
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    // For a calendar cal1 with an empty parent path this gives
                    // "u1/calendars/cal1/".
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/calendars/" : node.RootUserId + "/calendars/" + node.FolderId + "/";
                }
                else
                {
                    if (parentPath.EndsWith("calendars/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }
            else // task
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/todo/lists/" : node.RootUserId + "/todo/lists/" + node.FolderId + "/";
                }
                else
                {
                    if (parentPath.EndsWith("lists/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }

            // User-id nodes are never recorded; the check below keeps one "Folder" entry per
            // folder id, whichever user reached it first.
            if (node.IsChecked && node.FolderId != node.RootUserId)
            {
                if (!targetList.Any(x => x.folderId == node.FolderId && x.Type == "Folder"))
                {
                    // Any recorded folder turns on selective backup for the job; nothing in this
                    // walk turns it off again.
                    m_job.MailselectiveBackup = true;
                    targetList.Add(new Items
                    {
                        Id = node.RootUserId,
                        folderId = node.FolderId,
                        Paths = currentPath,
                        Type = "Folder",
                        isSelected = true,
                        ExchangeType = node.ExchangeType,
                        IsFile = !node.IsFolder,
                        Name = node.Title
                    });
                }
            }

            // Unlike ProcessNodeRecursive, children always inherit currentPath, even below a
            // user-id node.
            foreach (var child in node.Children)
            {
                ProcessNodeRecursiveType(child, currentPath, targetList);
            }
        }
        /// <summary>
        /// Builds a mail, contact, calendar or task path for each node and records a checked
        /// non-root node as a "Folder" entry, files included, with IsFile telling them apart.
        /// </summary>
        private void ProcessNodeRecursive(SelectableFolderNodeMail node, string parentPath, List<Items> targetList)
        {
            if (node == null || node.FolderId == null) return;

            string currentPath = string.Empty;
            // Unlike ProcessNodeRecursiveType, this variant also handles mail. Each entry it
            // records keeps the node's own type.
            if(node.ExchangeType == CommonAPI.Type.mail)
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    // With an empty parent path, the user root u1 gives "u1/mailFolders/" and a
                    // mail folder f1 gives "u1/mailFolders/f1/".
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/mailFolders/" : node.RootUserId + "/mailFolders/" + node.FolderId + "/";
                }
                else
                {
                    // Below f1, folder f2 becomes "u1/mailFolders/f1/childFolders/f2/" and f3
                    // under it becomes "u1/mailFolders/f1/childFolders/f2/childFolders/f3/".
                    if (parentPath.EndsWith("mailFolders/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }
            else if (node.ExchangeType == CommonAPI.Type.contact)
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/contactFolders/" : node.RootUserId + "/contactFolders/" + node.FolderId + "/";
                }
                else
                {
                    if (parentPath.EndsWith("contactFolders/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }
            else if (node.ExchangeType == CommonAPI.Type.calender)
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/calendars/" : node.RootUserId + "/calendars/" + node.FolderId + "/";
                }
                else
                {
                    if (parentPath.EndsWith("calendars/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }
            else // task
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    currentPath = (node.FolderId == node.RootUserId) ? node.RootUserId + "/todo/lists/" : node.RootUserId + "/todo/lists/" + node.FolderId + "/";
                }
                else
                {
                    if (parentPath.EndsWith("lists/") || parentPath.EndsWith("childFolders/"))
                        currentPath = parentPath + node.FolderId + "/";
                    else
                        currentPath = parentPath + "childFolders/" + node.FolderId + "/";
                }
            }

            if (node.IsChecked && node.FolderId != node.RootUserId)
            {
                // An id already recorded as a "Folder" entry is not added twice, so a second
                // checked node with the same folder id is dropped.
                if (!targetList.Any(x => x.folderId == node.FolderId && x.Type == "Folder"))
                {
                    m_job.MailselectiveBackup = true;
                    targetList.Add(new Items
                    {
                        Id = node.RootUserId,
                        folderId = node.FolderId,
                        Paths = currentPath,
                        Type = "Folder",
                        isSelected = true,
                        IsFile = !node.IsFolder,
                        ExchangeType = node.ExchangeType,
                        Name = node.Title
                    });
                }
            }

            // The user root and its category nodes carry the user id, so their children start a
            // fresh path.
            foreach (var child in node.Children)
            {
                // Children of a user-id node get an empty parent path, so their paths are rebuilt
                // from the user id and their own type.
                ProcessNodeRecursive(child, node.FolderId == node.RootUserId ? "" : currentPath, targetList);
            }
        }


        
        /// <summary>
        /// Starts as selective, so BackupTypeLabel reads "Selective" until this is changed.
        /// </summary>
        private bool isSelectiveBackup = true;
        public bool IsSelectiveBackup
        {
            get => isSelectiveBackup;
            // BackupTypeLabel is derived from this flag, so its change is raised too.
            set { isSelectiveBackup = value; OnPropertyChanged(nameof(IsSelectiveBackup)); OnPropertyChanged(nameof(BackupTypeLabel)); }
        }

        public void Initialize()
        {
            // Users already loaded keep their ticks, as the job keeps their picks; reset() empties
            // both for another tenant or job.
            if (MailList.Count == 0)
                GetUsers();
        }

        /// <summary>
        /// Each tab keeps its own tree, so a tab switch keeps the other tab's picks. Users are
        /// fetched again only when no mailbox users are cached, because both lists are filled
        /// together.
        /// </summary>
        public void LoadCurrentViewData()
        {
            (FolderNodes, otherViewNodes) = (otherViewNodes, FolderNodes);
            // FolderNodes now points to a different collection instance, so bindings must be told
            // the property changed to show the swapped tree.
            OnPropertyChanged(nameof(FolderNodes));
            // When users are cached, the new tab's Users list is rebuilt on the dispatcher and its
            // ticked users are replayed into the swapped-in tree.
            if (MailList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(() => { PopulateUsersBasedOnView(); });
            }
            else
            {
                // The fetch runs on a pool thread and is not awaited; GetUsers sends its
                // collection edits to the dispatcher itself.
                Task.Run(async () => { await GetUsers(); });
            }
        }

        /// <summary>
        /// Takes m_job again from CJobConfig.jobDetails, gets a token and the tenant's users, and
        /// on the dispatcher clears both trees and all user lists before refilling them, so any
        /// tree built earlier is discarded. A null user result leaves everything as it was, and
        /// exceptions are only written to the console.
        /// </summary>
        public async Task GetUsers()
        {
            m_job = m_objJob = CJobConfig.jobDetails;
            try
            { 
                string error = null;
                // The token call reports problems through the local error string, which is then
                // reused for the user query.
                var token = new TokkenHandler(m_objJob.SourceCredential.TenantId, m_objJob.SourceCredential.ClientId, m_objJob.SourceCredential.ClientSecret).GetToken(ref error);
                var useroperations = new MOCommunicator.UserOperations();
                var items = useroperations.GetUsers(token, ref error);
                if (items != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Both trees are emptied because every user now starts unticked in both
                        // lists.
                        FolderNodes.Clear();
                        otherViewNodes.Clear();
                        Users.Clear();
                        MailList.Clear();
                        OneDriveList.Clear();
                        foreach (var user in items)
                        {
                            MailList.Add(new UserModel { UserName = user.DisplayName, UserId = user.Id, IsSelected = false });
                            OneDriveList.Add(new UserModel { UserName = user.DisplayName, UserId = user.Id, IsSelected = false });
                        }
                        // MailList and OneDriveList are filled from the same user set, so both
                        // views show the same users, each with its own selection state.
                        PopulateUsersBasedOnView();
                    });
                }
            }
            catch (Exception ex) { Console.WriteLine("Error in GetUsers: " + ex.Message); }
        }

        /// <summary>
        /// Clears the trees, user lists and summary only; the job's lists, its flags and ItemCount
        /// are left as they are.
        /// </summary>
        public void reset()
        {
            FolderNodes.Clear();
            otherViewNodes.Clear();
            SelectedDataSummary = null;
            Users.Clear();
            MailList.Clear();
            OneDriveList.Clear();
        }

        /// <summary>
        /// Rebuilds Users from the active tab's list, subscribing each new option to
        /// OnUserSelection, and replays ticked users so their roots exist in the current tree.
        /// </summary>
        public void PopulateUsersBasedOnView()
        {
            // This flag makes OnUserSelection skip updating MailList and OneDriveList while the
            // loop below replays them. OnUserSelection awaits only for OneDrive, so the flag may
            // already be false by the time that async work finishes.
            isLoadingView = true;
            Users.Clear();

            var currentCollection = ActiveView == "Mailbox" ? MailList : OneDriveList;

            foreach (var user in currentCollection)
            {
                // The first argument is the name's first character, or "U" when the name is null
                // or empty; a name starting with M gives "M".
                var userOption = new Microsoft365UserOption(
                    !string.IsNullOrEmpty(user.UserName) ? user.UserName[0].ToString() : "U",
                    user.UserName,
                    user.IsSelected,
                    false
                )
                { UserId = user.UserId };

                // Every rebuild creates new option objects, so the options from earlier calls are
                // no longer in Users.
                userOption.SelectionChanged += OnUserSelection;
                Users.Add(userOption);

                if (user.IsSelected)
                {
                    // Already-selected users are replayed so their root nodes and job entries are
                    // rebuilt where the tab's tree lacks them.
                    OnUserSelection(user.UserId, true, userOption);
                }
            }
            // Cleared only after the loop, so every replayed OnUserSelection call within it sees
            // the flag set.
            isLoadingView = false;
        }

        /// <summary>
        /// Derived from IsSelectiveBackup, whose setter raises the change for this label.
        /// </summary>
        public string BackupTypeLabel => IsSelectiveBackup ? "Selective" : "Complete";

        private string activeView = "Mailbox";
        public string ActiveView
        {
            get => activeView;
            // Setting the same view again does nothing. A real change shows the new view's own
            // tree and reloads users for it.
            set { if (activeView != value) { activeView = value; OnPropertyChanged(nameof(ActiveView)); OnPropertyChanged(nameof(IsMailboxView)); OnPropertyChanged(nameof(IsOneDriveView)); OnPropertyChanged(nameof(ActiveViewLabel)); OnPropertyChanged(nameof(SelectedFolderCount)); OnPropertyChanged(nameof(SelectedPaths)); LoadCurrentViewData(); } }
        }
        /// <summary>
        /// Derived from ActiveView, whose setter raises changes for both flags.
        /// </summary>
        public bool IsMailboxView => ActiveView == "Mailbox";
        public bool IsOneDriveView => ActiveView == "OneDrive";
        public string ActiveViewLabel => ActiveView;
        public string SelectedFolderCount => IsMailboxView ? "6" : "7";

        public Microsoft365UserOption SelectedUser
        {
            // Raising SelectedPaths lets bindings read its value again, and RefreshUserSelection
            // moves the active mark to the new user.
            get => selectedUser; set { selectedUser = value; OnPropertyChanged(nameof(SelectedUser)); OnPropertyChanged(nameof(SelectedPaths)); RefreshUserSelection(); }
        }

        /// <summary>
        /// Built from the selected user's name and fixed folder names rather than from the tree; a
        /// user named "Finance Team" gets its own fixed set. Each read returns a new collection.
        /// </summary>
        public ObservableCollection<string> SelectedPaths
        {
            get
            {
                if (SelectedUser == null) return new ObservableCollection<string>();
                if (IsOneDriveView) return SelectedUser.Name == "Finance Team" ? new ObservableCollection<string> { "Finance Team / OneDrive / Shared Documents", "Finance Team / OneDrive / Budgets", "Finance Team / OneDrive / Invoices" } : new ObservableCollection<string> { SelectedUser.Name + " / OneDrive / Documents", SelectedUser.Name + " / OneDrive / Desktop", SelectedUser.Name + " / OneDrive / Pictures" };
                return SelectedUser.Name == "Finance Team" ? new ObservableCollection<string> { "Finance Team / Mailbox / Inbox", "Finance Team / Mailbox / Approvals", "Finance Team / Mailbox / Reports" } : new ObservableCollection<string> { SelectedUser.Name + " / Mailbox / Inbox", SelectedUser.Name + " / Mailbox / Inbox / Reports", SelectedUser.Name + " / Mailbox / Inbox / Invoices", SelectedUser.Name + " / Mailbox / Sent Items", SelectedUser.Name + " / Mailbox / Archive" };
            }
        }

        public ICommand ShowMailboxCommand { get; }
        public ICommand ShowOneDriveCommand { get; }
        public ICommand SelectUserCommand { get; }

        /// <summary>
        /// A null command parameter leaves the current selection as it is.
        /// </summary>
        private void SelectUser(Microsoft365UserOption user)
        {
            if (user != null) { SelectedUser = user; }
        }

        private void RefreshUserSelection()
        {
            // Uses reference equality, so after PopulateUsersBasedOnView rebuilds the options,
            // none is marked active until SelectedUser is set to one of the new objects.
            foreach (var user in Users) { user.IsActive = ReferenceEquals(user, SelectedUser); }
        }

        /// <summary>
        /// Searches depth-first and returns the first matching node's title. "Unknown" means no
        /// match, so a folder whose title is "Unknown" is treated like a miss and the search goes
        /// on to its siblings.
        /// </summary>
        private string GetFolderNameFromId(SelectableFolderNodeMail node, string folderId)
        {
            if (node == null) return "Unknown";
            if (node.FolderId == folderId) return node.Title;
            foreach (var child in node.Children)
            {
                string name = GetFolderNameFromId(child, folderId);
                if (name != "Unknown") return name;
            }
            return "Unknown";
        }
        
        /// <summary>
        /// Rebuilds the SelectedFolderItems collection from the checked nodes and writes it into the job.
        /// </summary>
        public void RecalculateSelectedFolderPaths()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // SelectedFolderItems is rebuilt from nothing on each call, so it holds only what
                // is ticked right now.
                SelectedFolderItems.Clear();

                // Determine active workspace view to fetch current dynamic downloaded tree data
                bool isMailbox = ActiveView.Equals("Mailbox", StringComparison.OrdinalIgnoreCase);

                // Loop dynamic tree structure representing FolderNodes population
                foreach (var node in FolderNodes)
                {
                    // Each root starts with an empty parent path; all entries from both users go
                    // into one collection.
                    ProcessAndPopulatePathsRecursive(node, "", SelectedFolderItems, isMailbox);
                }

                // Route into the job list of the active view
                var targetList = isMailbox ? (m_job.MailBoxUsersList ??= new List<Items>()) : (m_job.OneDriveUsersList ??= new List<Items>());
                // Both Folder and File entries are replaced, while "User" entries stay.
                targetList.RemoveAll(x => x.Type == "Folder" || x.Type == "File");
                // Because "User" entries remain, the tab's selected flag set just after stays true
                // while any user is ticked, even with no folders picked.
                targetList.AddRange(SelectedFolderItems);

                // Track selection state after recalculation
                if (isMailbox) m_job.isMailBoxSelected = targetList.Any();
                else m_job.isOneDriveSelected = targetList.Any();
            });
        }

        /// <summary>
        /// Helper method that walks the downloaded FolderNodes tree recursively.
        /// </summary>
        private void ProcessAndPopulatePathsRecursive(SelectableFolderNodeMail node, string parentPath, ObservableCollection<Items> targetList, bool isMailbox)
        {
            // Exclude placeholder loading nodes from structural path generation
            if (node == null || string.IsNullOrEmpty(node.FolderId) || node.Title == "Loading...")
                return;

            // The Mailbox paths depend on the parent's path, but the OneDrive paths depend only on
            // the node itself.
            string currentPath;

            // Derive dynamic path formatting based on interaction type logic
            if (isMailbox)
            {
                switch (node.ExchangeType)
                {
                    case CommonAPI.Type.calender:
                        // A calendar cal1 whose parent path is empty or whose parent is the user
                        // root gives "u1/calendars/cal1"; deeper, it gives the parent's path with
                        // "/childFolders/cal1" appended.
                        currentPath = string.IsNullOrEmpty(parentPath) || node.IsRootUser || (node.ParentNode?.IsRootUser ?? false)
                            ? $"{node.RootUserId}/calendars/{node.FolderId}"
                            : $"{parentPath.TrimEnd('/')}/childFolders/{node.FolderId}";
                        break;
                    case CommonAPI.Type.contact:
                        currentPath = string.IsNullOrEmpty(parentPath) || node.IsRootUser || (node.ParentNode?.IsRootUser ?? false)
                            ? $"{node.RootUserId}/contactFolders/{node.FolderId}"
                            : $"{parentPath.TrimEnd('/')}/childFolders/{node.FolderId}";
                        break;
                    case CommonAPI.Type.task:
                        // Aligns directly with explicit Microsoft Graph Endpoint structure: /todo/lists/{listId}/tasks
                        currentPath = string.IsNullOrEmpty(parentPath) || node.IsRootUser || (node.ParentNode?.IsRootUser ?? false)
                            ? $"{node.RootUserId}/todo/lists/{node.FolderId}"
                            : $"{parentPath.TrimEnd('/')}/tasks/{node.FolderId}";
                        break;
                    default:
                        // Any other type, mail included, uses mailFolders: f2 under
                        // "u1/mailFolders/f1" gives "u1/mailFolders/f1/childFolders/f2", as
                        // TrimEnd drops any trailing slash first.
                        currentPath = string.IsNullOrEmpty(parentPath) || node.IsRootUser || (node.ParentNode?.IsRootUser ?? false)
                            ? $"{node.RootUserId}/mailFolders/{node.FolderId}"
                            : $"{parentPath.TrimEnd('/')}/childFolders/{node.FolderId}";
                        break;
                }
            }
            else
            {
                // A root gives "u1/drive/root"; a folder A1 gives "u1/drive/items/A1/children" and
                // a file B2 gives "u1/drive/items/B2".
                if (node.IsRootUser || node.FolderId == node.RootUserId)
                    currentPath = $"{node.RootUserId}/drive/root";
                else
                    currentPath = node.IsFolder ? $"{node.RootUserId}/drive/items/{node.FolderId}/children" : $"{node.RootUserId}/drive/items/{node.FolderId}";
            }

            // Insert path/item only if component is explicitly checked
            if (node.IsChecked && !node.IsRootUser && node.FolderId != node.RootUserId)
            {
                // The duplicate check looks at folder id alone, across all users and types, so
                // only the first node with a given id is recorded.
                if (!targetList.Any(x => x.folderId == node.FolderId))
                {
                    if (isMailbox)
                    {
                        // Recording any item turns on selective backup for Mailbox, or the
                        // OneDrive flag for OneDrive.
                        m_job.MailselectiveBackup = true;
                    }
                    else
                    {
                        m_job.isOneDriveSelected = true;
                    }

                    // Guard clause ensures 'Name' is never null before assigning to Items
                    string safeName = string.IsNullOrEmpty(node.Title) ? "Item_" + node.FolderId : node.Title;

                    // The entry is typed "File" for non-folder nodes, which is why the
                    // recalculation removes both types before adding.
                    targetList.Add(new Items
                    {
                        Id = node.RootUserId,
                        folderId = node.FolderId,
                        Paths = currentPath,
                        Type = node.IsFolder ? "Folder" : "File",
                        isSelected = true,
                        IsFile = !node.IsFolder,
                        ExchangeType = node.ExchangeType,
                        Name = safeName
                    });
                }
            }

            // Execute sequential progression across children branches
            if (node.IsFolder && node.Children != null)
            {
                // OneDrive displays folders specifically above standalone files
                IEnumerable<SelectableFolderNodeMail> processingList = isMailbox
                    ? node.Children
                    : node.Children.OrderByDescending(c => c.IsFolder);

                // Children are visited only under folder nodes; in OneDrive, folders come before
                // files because OrderByDescending puts true ahead of false.
                foreach (var child in processingList)
                {
                    ProcessAndPopulatePathsRecursive(child, currentPath, targetList, isMailbox);
                }
            }
        }

        /// <summary>
        /// Recursively seeks nodes where the IsChecked property evaluates to true and collects their FolderId paths.
        /// </summary>
        private void GetCheckedPathsRecursive(SelectableFolderNodeMail node, string currentPath)
        {
            // Collects ids, not titles, and skips nodes with a null or empty FolderId together
            // with their subtrees.
            if (node == null || string.IsNullOrEmpty(node.FolderId)) return;

            // Ids are joined with slashes: root u1, child f1 and grandchild f2 give "u1/f1/f2".
            string path = string.IsNullOrEmpty(currentPath) ? (node.FolderId ?? "") : $"{currentPath.TrimEnd('/')}/{node.FolderId}";

            if (node.IsChecked && !node.IsRootUser)
            {
                // Only appends; without clearing FinalSelectedPaths first, repeated walks add the
                // same paths again.
                FinalSelectedPaths.Add(path);
            }

            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    GetCheckedPathsRecursive(child, path);
                }
            }
        }


        /// <summary>
        /// The tree for the active tab; LoadCurrentViewData swaps it with otherViewNodes, so after
        /// a tab switch this points to a different collection.
        /// </summary>
        public ObservableCollection<SelectableFolderNodeMail> FolderNodes { get; set; } = new ObservableCollection<SelectableFolderNodeMail>();
        /// <summary>
        /// Holds the inactive tab's tree until the next switch.
        /// </summary>
        private ObservableCollection<SelectableFolderNodeMail> otherViewNodes = new ObservableCollection<SelectableFolderNodeMail>();

        public ObservableCollection<string> MailboxSelectedPaths { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> OneDriveSelectedPaths { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Filled only by GetCheckedPathsRecursive.
        /// </summary>
        public ObservableCollection<string> FinalSelectedPaths { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Both job fields start as CJobConfig.jobDetails and GetUsers takes that value again for
        /// both; all job list and flag edits in this class go through m_job.
        /// </summary>
        private CommonAPI.Job m_job = Solrevo.Office365Backup.Models.CJobConfig.jobDetails;
        private CommonAPI.Job m_objJob = Solrevo.Office365Backup.Models.CJobConfig.jobDetails;
        /// <summary>
        /// Plain public fields, so assigning them raises no PropertyChanged and bindings do not see
        /// the new values.
        /// </summary>
        public string SelectedUsersOrSites;
        public string SelectedDataSummary;
        public string SelectedFolderCountText;
        /// <summary>
        /// Counts distinct "User" entries added across both tabs, minus one per untick, and is
        /// copied into SelectedUsersOrSites and the draft as text.
        /// </summary>
        public int ItemCount;
    }
}
