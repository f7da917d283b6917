/*
 * Runs a five-step wizard that builds one backup job at a time, with its steps listed in Steps.
 * The wizard state lives here and in the child step view models. The credential in use, the
 * selected users and sites, and the backup flags are written onto the shared CJobConfig.jobDetails
 * object. NextStep and BackOrCancel move CurrentStepNumber, whose setter refreshes the step strip.
 * Step 2 runs its own flow through a backup-type popup and then a data panel for the chosen
 * source. At creation, RefreshDraft copies every setting into Draft, a clone goes to the
 * addCreatedJob callback, and the wizard clears itself for the next job.
 */
using CommonAPI;
using LocalOprations;
using MOCommunicator;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
namespace Solrevo.Office365Backup.ViewModels
{
    public sealed class CreateBackupJobViewModel : ViewModelBase
    {
        /// <summary>
        /// These callbacks are supplied by the owner and never replaced. showDashboard runs on
        /// Cancel at step 1, and showBackupJobs runs from the job-created popup. addCreatedJob
        /// receives the finished draft.
        /// </summary>
        private readonly Action showDashboard;
        private readonly Action showBackupJobs;
        private readonly Action<CreateBackupJobDraft> addCreatedJob;
        /// <summary>
        /// This flag blocks a second hand-off inside CreateJob while it is set. NextStep clears it
        /// again after each create attempt.
        /// </summary>
        private bool isJobCreated = false;
        private string jobName;
        private string localPath;
        private  Job m_objObj;
        public BackupOptionsStepViewModel back = null;

        private bool isAccountPopupVisible;
        private bool isConnectionVerified;
        private bool isBackupTypePopupVisible;
        private bool isJobCreatedPopupVisible;
        private bool isSharePointDataSelectionVisible;
        private bool isMicrosoft365DataSelectionVisible;
        public Microsoft365DataSelectionStepViewModel micro = null;

        /// <summary>
        /// These hold what the user types into the account popup. Verification and saving both need
        /// all three to be non-blank. A successful save empties them.
        /// </summary>
        private string tenantId;
        private string clientId;
        private string clientSecret;
        /// <summary>
        /// Domain of the credential in use. UseAccount compares it to decide whether the selected
        /// data must be dropped. RemoveAccount checks it to see whether the removed account was the
        /// active one, and RefreshDraft copies it into Draft.AccountName.
        /// </summary>
        private string DomainAccount;
        //----------------------- Account Model for Pop up-------------------------------
        public string TenantId
        {
            get => tenantId;
            set
            {
                tenantId = value;
                OnPropertyChanged(nameof(TenantId));
            }
        }
        public string ClientId
        {
            get => clientId;
            set
            {
                clientId = value;
                OnPropertyChanged(nameof(ClientId));
            }
        }

        public string ClientSecret
        {
            get => clientSecret;
            set
            {
                clientSecret = value;
                OnPropertyChanged(nameof(ClientSecret));
            }
        }
        
        /// <summary>
        /// The wizard starts on step 1, with Microsoft 365 as the source and Selective as the
        /// backup type. These defaults hold until the source step or the type popup changes them.
        /// </summary>
        string selectedBackupSource = "Microsoft 365";
        string selectedBackupType = "Selective";
        int currentStepNumber = 1;

        /// <summary>
        /// The outer try wraps the command wiring. The inner try wraps the storage read and the
        /// creation of the step view models. A failure in the inner block is shown in a message
        /// box, and every step model after the failing line stays null.
        /// </summary>
        public CreateBackupJobViewModel(
            Action showDashboard,
            Action showBackupJobs,
            Action<CreateBackupJobDraft> addCreatedJob)
        {
            try
            {
                this.showDashboard = showDashboard;
                this.showBackupJobs = showBackupJobs;
                this.addCreatedJob = addCreatedJob;
                BackOrCancelCommand = new RelayCommand(BackOrCancel);
                NextCommand = new RelayCommand(NextStep);
                // The verified flag is cleared before the popup opens, so a verification from an
                // earlier session is not shown as current.
                ShowAccountPopupCommand = new RelayCommand(() =>
                {
                    IsConnectionVerified = false;
                    IsAccountPopupVisible = true;
                });
                CloseAccountPopupCommand = new RelayCommand(() => IsAccountPopupVisible = false);
                VerifyCredentialsCommand = new RelayCommand(verification);
                SaveAccountCommand = new RelayCommand(SaveAccount);

                CloseBackupTypePopupCommand = new RelayCommand(() => IsBackupTypePopupVisible = false);
                CloseJobCreatedPopupCommand = new RelayCommand(() => IsJobCreatedPopupVisible = false);
                // The popup is hidden before the owner switches views, so it is already closed if
                // the user comes back to the wizard.
                GoToBackupJobsCommand = new RelayCommand(() =>
                {
                    IsJobCreatedPopupVisible = false;
                    showBackupJobs();
                });

                OpenHelpCommand = new RelayCommand(ExecuteOpenHelp);
                SelectBackupTypeCommand = new RelayCommand<BackupTypeOption>(SelectBackupType);
                // This runs when the user confirms the type popup. It pushes the Selective or
                // Complete choice into both data panels before showing one of them, so the visible
                // panel already knows its mode.
                ContinueBackupTypeCommand = new RelayCommand(() =>
                {
                    IsBackupTypePopupVisible = false;
                    // SelectBackupType only ever stores "Selective" or "Complete", so this is true
                    // exactly when the Selective option was last picked.
                    bool isSelective = SelectedBackupType == "Selective";

                    if (SharePointDataSelection != null)
                        SharePointDataSelection.IsSelectiveBackup = isSelective;

                    if (Microsoft365DataSelection != null)
                        Microsoft365DataSelection.IsSelectiveBackup = isSelective;

                    // Only "SharePoint" selects the SharePoint panel. Any other source value falls
                    // through to the Microsoft 365 panel. The other source's picks are dropped, so
                    // only the chosen source is saved.
                    DropPicks(SelectedBackupSource == "SharePoint", SelectedBackupSource != "SharePoint");
                    if (SelectedBackupSource == "SharePoint")
                    {
                        IsSharePointDataSelectionVisible = true;
                        IsMicrosoft365DataSelectionVisible = false;
                        return;
                    }

                    IsMicrosoft365DataSelectionVisible = true;
                    IsSharePointDataSelectionVisible = false;
                });

                // There are five fixed steps, numbered 1 to 5. RefreshSteps and the step checks in
                // NextStep and BackOrCancel rely on these numbers, and NextButtonText turns to
                // "Create" on number 5.
                Steps = new ObservableCollection<CreateJobStep>
        {
            new CreateJobStep(1, "Job & Account", true),
            new CreateJobStep(2, "Backup Selection", false),
            new CreateJobStep(3, "Scheduling", false),
            new CreateJobStep(4, "Configuration", false),
            new CreateJobStep(5, "Review & Create", false)
        };
               
                RemoveAccountCommand = new RelayCommand<TenantAccountOption>(RemoveAccount);
                AccountSelectedCommand = new RelayCommand<TenantAccountOption>(OnAccountSelected);
                Accounts = new ObservableCollection<TenantAccountOption>();
                               
                try
                {

                    // The constructor fills the account list the same way ReadAccount does. The
                    // first stored credential (the active one) is the one in use and the one
                    // marked selected.
                    var repo = new CredentialXmlRepository(EnumDomainRole.Source);                    
                    var credentials = repo.ReadAll();
                    if (credentials != null && credentials.Count > 0)
                    {  
                        foreach (var credential in credentials)
                        {
                            // Each entry shows the time the list was built, not a stored time.
                            Accounts.Add(new TenantAccountOption(credential.Domain,"0","0","0", "0", DateTime.Now.ToString("dd MMM yyyy hh:mm tt"), false));
                        }
                        if (CJobConfig.jobDetails == null)
                        {
                            CJobConfig.jobDetails = new Job();
                        }
                        CJobConfig.jobDetails.SourceCredential = credentials[0];
                        DomainAccount = credentials[0].Domain;
                        Accounts[0].IsSelected = true;
                    }                   
                    // The second option gets one more argument, true, which matches the default
                    // selectedBackupType of "Selective".
                    BackupTypes = new ObservableCollection<BackupTypeOption>
        {
            new BackupTypeOption(
                "Complete Backup",
                "Back up all available data from the selected source.",
                "Recommended for first-time or full backup.",
                "/Images/COMPLETE BACKUP.png"),
            new BackupTypeOption(
                "Selective Backup",
                "Choose specific folders, files, sites, or items to back up.",
                "You will select the data in the next step.",
                "/Images/SELECTIVE BACKUP.png",
                true)
        };

                    // The source step reports the user's choice through this callback, so
                    // SelectedBackupSource always holds the last source picked there.
                    BackupSelection = new BackupSelectionStepViewModel(source => SelectedBackupSource = source);
                   SharePointDataSelection = new SharePointDataSelectionStepViewModel();
                    Microsoft365DataSelection = new Microsoft365DataSelectionStepViewModel();
                    // Draft is created once and handed to both the options step and the review
                    // step. RefreshDraft fills this same instance, and reset clears part of it
                    // after each job.
                    Draft = new CreateBackupJobDraft();
                    BackupOptions = new BackupOptionsStepViewModel(Draft);
                    Destination = new DestinationStepViewModel();
                    ReviewCreate = new ReviewCreateStepViewModel(Draft);

                    // The CurrentStepNumber setter is not used here, so the step strip has to be
                    // marked for step 1 directly.
                    RefreshSteps();


                }
                catch (Exception ex)
                {
                    // The inner try keeps a failing message box from escaping the constructor.
                    try
                    {
                       System.Windows.MessageBox.Show(ex.ToString());
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Rebuilds the account list from storage, with the first stored credential made active and
        /// selected. If storage holds nothing, the list stays empty and the job's credential and
        /// DomainAccount keep their old values.
        /// </summary>
        public void ReadAccount()
        {
            // Accounts is replaced, not cleared, so views bound to the old collection depend on a
            // change notice for Accounts, raised here.
            Accounts = new ObservableCollection<TenantAccountOption>();
            OnPropertyChanged(nameof(Accounts));
            try
            {
                var repo = new CredentialXmlRepository(EnumDomainRole.Source);
                
                var credentials = repo.ReadAll();
                if (credentials != null && credentials.Count > 0)
                {
                    foreach (var credential in credentials)
                    {
                        Accounts.Add(new TenantAccountOption(credential.Domain, "0", "0", "0", "0", DateTime.Now.ToString("dd MMM yyyy hh:mm tt"), false));
                    }
                    if (CJobConfig.jobDetails == null)
                    {
                        CJobConfig.jobDetails = new Job();
                    }
                    // The credential is set here directly, not through UseAccount. A change of
                    // domain on this path does not drop the selected data.
                    CJobConfig.jobDetails.SourceCredential = credentials[0];
                    DomainAccount = credentials[0].Domain;
                    Accounts[0].IsSelected = true;
                }
            }
            catch (Exception ex) { }
        }

        public string JobName
        {
            get => jobName;
            set
            {
                jobName = value;
                OnPropertyChanged(nameof(JobName));
            }
        }
        /// <summary>
        /// Opens document.html from the application's base directory as a modal guide centred on
        /// the main window. A missing file does nothing.
        /// </summary>
        private void ExecuteOpenHelp()
        {
            try
            {
                string appPath = AppDomain.CurrentDomain.BaseDirectory;

                string filePath = System.IO.Path.Combine(appPath, "document.html");

                if (!System.IO.File.Exists(filePath))
                    return;

                // The window is built and shown through the application dispatcher, so it runs on
                // the UI thread. ShowDialog holds this call until the guide is closed.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    GuideHelper guideHelper = new GuideHelper(filePath);
                    guideHelper.Owner = System.Windows.Application.Current.MainWindow;
                    guideHelper.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    guideHelper.ShowDialog();
                });
            }
            catch (Exception ex)
            {
            }
        }

        public string Version => "Version 2.1.0";
        public string Copyright => "© 2026 Solrevo Software";

        /// <summary>
        /// Every step change goes through this setter. It re-raises the button texts and the
        /// validation message, then marks the step strip. For example, setting 3 marks steps 1 and
        /// 2 completed and step 3 current.
        /// </summary>
        public int CurrentStepNumber
        {
            get => currentStepNumber;
            set
            {
                currentStepNumber = value;
                OnPropertyChanged(nameof(CurrentStepNumber));
                OnPropertyChanged(nameof(BackButtonText));
                OnPropertyChanged(nameof(NextButtonText));
                // The review shows the message as it stands when its step is reached.
                OnPropertyChanged(nameof(ValidationMessage));
                RefreshSteps();
            }
        }

        /// <summary>
        /// Step 1 has no previous step, so the same button cancels the wizard there.
        /// </summary>
        public string BackButtonText => CurrentStepNumber == 1 ? "Cancel" : "Back";
        public string SelectedBackupSource
        {
            get => selectedBackupSource;
            set
            {
                selectedBackupSource = value;
                OnPropertyChanged(nameof(SelectedBackupSource));
            }
        }

        public string SelectedBackupType
        {
            get => selectedBackupType;
            set
            {
                selectedBackupType = value;
                OnPropertyChanged(nameof(SelectedBackupType));
            }
        }

        /// <summary>
        /// On step 5 the Next button submits the job instead of moving forward.
        /// </summary>
        public string NextButtonText => CurrentStepNumber == 5 ? "Create" : "Next";

        /// <summary>
        /// Returns the first failing rule, checked in order: job name, then destination path, then
        /// at least one output format. Null means all three pass, and NextStep and CreateJob both
        /// treat null as ready to create.
        /// </summary>
        public string ValidationMessage
        {
           
            get
            {

                if (string.IsNullOrWhiteSpace(JobName))
                    return "Enter a job name before creating the backup job.";

                if (string.IsNullOrWhiteSpace(Destination.BackupPath))
                    return "Choose a backup destination path.";

                // One selected format from either list is enough. For example, a single file
                // format with no mailbox formats passes.
                bool outputSelected =
                    BackupOptions.MailboxFormats.Any(format => format.IsSelected) ||
                    BackupOptions.FileFormats.Any(format => format.IsSelected);

                if (!outputSelected)
                    return "Select at least one output format.";

                return null;
            }
        }

        public bool IsAccountPopupVisible
        {
            get => isAccountPopupVisible;
            set
            {
                isAccountPopupVisible = value;
                OnPropertyChanged(nameof(IsAccountPopupVisible));
            }
        }

        /// <summary>
        /// This is set by verification to whether a token came back, and reset when the popup opens
        /// and after a save.
        /// </summary>
        public bool IsConnectionVerified
        {
            get => isConnectionVerified;
            set
            {
                isConnectionVerified = value;
                OnPropertyChanged(nameof(IsConnectionVerified));
            }
        }

        public bool IsBackupTypePopupVisible
        {
            get => isBackupTypePopupVisible;
            set
            {
                isBackupTypePopupVisible = value;
                OnPropertyChanged(nameof(IsBackupTypePopupVisible));
            }
        }

        public bool IsJobCreatedPopupVisible
        {
            get => isJobCreatedPopupVisible;
            set
            {
                isJobCreatedPopupVisible = value;
                OnPropertyChanged(nameof(IsJobCreatedPopupVisible));
            }
        }

        /// <summary>
        /// The two panel flags are set as a pair. At most one panel is visible, and both are false
        /// while step 2 shows the source choice.
        /// </summary>
        public bool IsSharePointDataSelectionVisible
        {
            get => isSharePointDataSelectionVisible;
            set
            {
                isSharePointDataSelectionVisible = value;
                OnPropertyChanged(nameof(IsSharePointDataSelectionVisible));
            }
        }

        public bool IsMicrosoft365DataSelectionVisible
        {
            get => isMicrosoft365DataSelectionVisible;
            set
            {
                isMicrosoft365DataSelectionVisible = value;
                OnPropertyChanged(nameof(IsMicrosoft365DataSelectionVisible));
            }
        }

        public ObservableCollection<CreateJobStep> Steps { get; }
        /// <summary>
        /// This is settable because ReadAccount replaces the whole collection.
        /// </summary>
        public ObservableCollection<TenantAccountOption> Accounts { get; set; }
        public ObservableCollection<BackupTypeOption> BackupTypes { get; }
        public CreateBackupJobDraft Draft { get; }

        public BackupSelectionStepViewModel BackupSelection { get; }
        public SharePointDataSelectionStepViewModel SharePointDataSelection { get; }
        public Microsoft365DataSelectionStepViewModel Microsoft365DataSelection { get;  }
        public BackupOptionsStepViewModel BackupOptions { get; }
        public DestinationStepViewModel Destination { get; }
        public ReviewCreateStepViewModel ReviewCreate { get; }

        public ICommand BackOrCancelCommand { get; }
        public ICommand OpenHelpCommand { get; set; }
        public ICommand NextCommand { get; }
        
        public ICommand ShowAccountPopupCommand { get; }
        public ICommand CloseAccountPopupCommand { get; }
        public ICommand VerifyCredentialsCommand { get; }
        public ICommand SaveAccountCommand { get; }
        public ICommand CloseBackupTypePopupCommand { get; }
        public ICommand SelectBackupTypeCommand { get; }
        public ICommand ContinueBackupTypeCommand { get; }
        public ICommand CloseJobCreatedPopupCommand { get; }
        public ICommand GoToBackupJobsCommand { get; }
        /// <summary>
        /// This is async void, so exceptions after an await are caught only by this try. They are
        /// shown, and the wizard stays on its current step.
        /// </summary>
        private async void NextStep()
        {
            try
            {
                if (CurrentStepNumber == 5)
                {
                    // Nothing is saved or registered while a validation rule fails; the review
                    // shows why.
                    if (ValidationMessage != null)
                    {
                        OnPropertyChanged(nameof(ValidationMessage));
                        return;
                    }
                    // The options step's Trigger runs before the job is created. CreateJob then
                    // rebuilds the draft, checks again and hands off a clone.
                    BackupOptions.Trigger();
                    CreateJob();
                    // From here on the wizard is cleared for the next job. The destination is
                    // reset, both data panels are reloaded and reset, and the draft's schedule
                    // text is emptied. The job's selected users, sites and flags are also cleared,
                    // so no selection carries into the next job.
                    isJobCreated = false;
                    IsJobCreatedPopupVisible = true;
                    CJobConfig.jobDetails.DestinationPath = null;
                    Destination.Reset();
                    Microsoft365DataSelection.GetUsers();
                    Microsoft365DataSelection.Initialize();
                    reset();
                    SharePointDataSelection.Initialize();
                    SharePointDataSelection.reset();
                    Microsoft365DataSelection.reset();
                    CJobConfig.jobDetails.OneDriveUsersList = null;
                    CJobConfig.jobDetails.MailBoxUsersList = null;
                    CJobConfig.jobDetails.SitesList = null;
                    CJobConfig.jobDetails.isOneDriveSelected = false;
                    CJobConfig.jobDetails.isMailBoxSelected = false;
                    CJobConfig.jobDetails.isSitesSelected = false;
                    return;
                }
                // A data panel is visible on step 2, so the user has finished picking data. Both
                // panels are hidden before moving on, so that going Back from step 3 lands on the
                // source choice.
                if (CurrentStepNumber == 2)
                {
                    if (IsSharePointDataSelectionVisible || IsMicrosoft365DataSelectionVisible)
                    {
                        await SharePointDataSelection.Initialize();
                        IsSharePointDataSelectionVisible = false;
                        IsMicrosoft365DataSelectionVisible = false;
                        CurrentStepNumber = 3;
                        return;
                    }
                }
                // With no panel visible, the user is still on the source choice. Both panels
                // reload their data before the type popup opens, and the popup's Continue command
                // then shows one panel.
                if (CurrentStepNumber == 2)
                {
                    Microsoft365DataSelection.Initialize();
                    await SharePointDataSelection.Initialize();
                    IsBackupTypePopupVisible = true;
                    return;
                }

                // Step 2 always returns above, so this block handles steps 1, 3 and 4. The name
                // and account checks therefore repeat on each of these steps.
                if (CurrentStepNumber < 5)
                {
                    // Leaving step 1 loads both data panels behind a loading window. The window is
                    // closed in finally, even if the load throws.
                    if (CurrentStepNumber == 1)
                    {
                        LoadingWindow loading = new LoadingWindow();
                        loading.Show();
                        try
                        {
                            // The load runs on a thread-pool thread, so the loading window stays
                            // responsive while it runs.
                            await Task.Run(async () =>
                            {
                                await SharePointDataSelection.Initialize();
                                Microsoft365DataSelection.Initialize();
                            });
                        }
                        finally
                        {
                            loading.Close();
                        }
                    }
                    // This check blocks only null or empty names. ValidationMessage also rejects
                    // whitespace-only names at step 5.
                    if (JobName == null || JobName == "")
                    {
                        System.Windows.MessageBox.Show("Enter Your Job Name", "Solrevo Backup Tool", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // An account is required because the selection steps read the active
                    // credential from the job.
                    if (Accounts == null || Accounts.Count == 0)
                    {
                        System.Windows.MessageBox.Show("First , Add your Credentials ", "Solrevo Backup Tool", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    // Leaving step 4 fills the draft and the review before the destination check.
                    // The job's DestinationPath must be set by then, or the wizard stays on step
                    // 4.
                    if (CurrentStepNumber == 4)
                    {
                        RefreshDraft();
                        ReviewCreate.Refresh();
                        if (CJobConfig.jobDetails.DestinationPath == null)
                        {
                            System.Windows.MessageBox.Show("Select Backup Path", "solrevo Backup Tool", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                       
                    }
                    // The setter raises the change notices and refreshes the step strip for the
                    // new step.
                    CurrentStepNumber++;
                   
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Checks the popup's credentials by requesting an access token, without saving anything.
        /// Blank fields return silently. The result is shown both through IsConnectionVerified and
        /// in a message box.
        /// </summary>
        private void verification()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(TenantId) || string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(ClientSecret))
                {
                    return ;
                }
                TokkenHandler tokkenHandler = new TokkenHandler(TenantId, ClientId, ClientSecret);
                // Test to get the Azure Access Tocken 
                string error = "";
                string AzureToken = tokkenHandler.GetToken(ref error);
                // The flag is set before the message so the popup reflects the result even while
                // the message box is open.
                IsConnectionVerified = !string.IsNullOrEmpty(AzureToken);
                if (string.IsNullOrEmpty(AzureToken) || AzureToken == "")
                {
                    System.Windows.MessageBox.Show("You are not verifed");
                    return;
                }
                else
                {
                    System.Windows.MessageBox.Show("You are  verifed");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Saves the popup's credentials as the active account and adds them to the history. The
        /// credentials must yield a token and a readable tenant domain first. On success the
        /// account list is updated and the popup is cleared and closed.
        /// </summary>
        private void SaveAccount()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(TenantId) || string.IsNullOrWhiteSpace(ClientId) || string.IsNullOrWhiteSpace(ClientSecret))
                {
                    return;
                }
                var repo = new CredentialXmlRepository(EnumDomainRole.Source);
              
                TokkenHandler tokkenHandler = new TokkenHandler(TenantId, ClientId, ClientSecret);
                // Test to get the Azure Access Tocken 
                string error = "";
                string AzureToken = tokkenHandler.GetToken(ref error);
                // Success is judged by the error text left in error, not by the token. An empty error
                // with an empty token still goes on to the domain lookup.
                if (string.IsNullOrEmpty(error))
                {
                    // Set the  Azure Cross Tenent Object 
                    if (CJobConfig.jobDetails == null)
                    {
                        CJobConfig.jobDetails = new Job();
                    }
                    // The credential gets its domain only after the lookup below succeeds. Nothing
                    // is written while its domain is unknown.
                    Credential credential = new Credential();
                    credential.TenantId = TenantId;
                    credential.ClientId = ClientId;
                    credential.ClientSecret = ClientSecret;
                        // Get the Domain Name 

                        OtherOpearations otherOpearations = new OtherOpearations();
                        // The domain is read with the token just obtained, and the same error
                        // variable is reused. A failure here leaves text in error, which the check
                        // below reads.
                        string Domain = otherOpearations.GetDomainName(AzureToken, ref error);
                    if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(Domain))
                    {
                        credential.Domain = Domain;
                        // UseAccount runs before the writes, so a new domain drops the previous
                        // tenant's selections before the credential is stored.
                        UseAccount(credential);
                        repo.WriteActive(credential);
                        repo.WriteHistory(credential);
                    }
                    else
                    {
                        // Nothing was saved: the popup stays open and says why.
                        System.Windows.MessageBox.Show("The tenant's domain could not be read. " + error);
                        return;
                    }
                        // The saved account is added to the list and selected. A domain already
                        // listed is selected, not added again.
                        if (Accounts!=null)
                        {
                            foreach (var acc in Accounts)
                            {
                                // Tenant is compared with ordinal ==, which is case-sensitive. For
                                // example, with a.com and b.com listed, saving b.com leaves only
                                // b.com selected and adds nothing. Saving c.com clears both flags
                                // and adds c.com with its last argument true.
                                acc.IsSelected = acc.Tenant == Domain;
                            }
                            if (!checkAccount(Domain))
                                Accounts.Add(new TenantAccountOption(Domain, ClientId, ClientSecret, TenantId, Domain, DateTime.Now.ToString("dd MMM yyyy hh:mm tt"), true));
                        }
                       
                        // The fields are cleared only after the list entry is built, because that
                        // entry reads ClientId, ClientSecret and TenantId. Clearing them first
                        // would store empty strings.
                        TenantId = string.Empty;
                        ClientId = string.Empty;
                        ClientSecret = string.Empty;
                        IsConnectionVerified = false;
                        IsAccountPopupVisible = false;


                }
                else
                {
                    System.Windows.MessageBox.Show(error);
                }
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Makes the clicked account active. Its full credential is looked up in the stored
        /// history, because the list entry holds only display values. If nothing matches, nothing
        /// changes.
        /// </summary>
        private void OnAccountSelected(TenantAccountOption selectedAccount)
        {
            if (selectedAccount == null) return;

            try
            {
                var repo = new CredentialXmlRepository(EnumDomainRole.Source);
                var credentials = repo.ReadAllHistroy();
                // The first history entry whose Domain or TenantId equals the clicked Tenant wins,
                // compared without regard to case. For example, "A.com" matches a stored "a.com".
                var selectedCredential = credentials
                    .FirstOrDefault(x => x.Domain.Equals(selectedAccount.Tenant, StringComparison.OrdinalIgnoreCase)
                                      || x.TenantId.Equals(selectedAccount.Tenant, StringComparison.OrdinalIgnoreCase));

                if (selectedCredential != null)
                {
                    // Mark this account as active
                    // Choosing an account writes it as the active credential in storage and on the
                    // shared job. The IsSelected flags in the list are left as the view sets them.
                    repo.WriteActive(selectedCredential);

                    // Update Job Config
                    UseAccount(selectedCredential);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Removes the account from the list first, then from storage. If it was the one in use,
        /// the first remaining stored credential takes its place.
        /// </summary>
        private void RemoveAccount(TenantAccountOption accountToRemove)
        {
            if (accountToRemove == null) return;

            try
            {
                var repo = new CredentialXmlRepository(EnumDomainRole.Source);

                // Remove from UI Collection
                Accounts.Remove(accountToRemove);

                // Storage is asked to remove by domain only, so this credential carries nothing
                // else.
                var currentCredentials = new Credential();
                currentCredentials.Domain = accountToRemove.Tenant;
                // Remove from the saved accounts and the history storage
                repo.Remove(currentCredentials);

                // A removed account in use gives way to the account the next start would use,
                // the first one still saved.
                if (string.Equals(DomainAccount, accountToRemove.Tenant, StringComparison.OrdinalIgnoreCase))
                {
                    // If no saved account is left, next is null. UseAccount then clears the job's
                    // credential and DomainAccount.
                    var next = repo.ReadAll().FirstOrDefault();
                    UseAccount(next);
                    foreach (var acc in Accounts)
                    {
                        // With next null, next?.Domain is null, so no account stays selected.
                        // Otherwise only the entry whose Tenant equals next's domain is selected.
                        acc.IsSelected = acc.Tenant == next?.Domain;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Makes the credential the one in use. When the tenant changes, the previous tenant's
        /// picks and loaded data are dropped, so the steps load the new tenant's data.
        /// </summary>
        private void UseAccount(Credential credential)
        {
            // The job object must exist before DropPicks writes to it.
            if (CJobConfig.jobDetails == null)
                CJobConfig.jobDetails = new Job();
            // The domains are compared without regard to case. Switching from a.com to A.COM keeps
            // the selections, and a.com to b.com drops both sources. Two null domains count as
            // equal, so nothing is dropped.
            if (!string.Equals(DomainAccount, credential?.Domain, StringComparison.OrdinalIgnoreCase))
                DropPicks(true, true);
            CJobConfig.jobDetails.SourceCredential = credential;
            DomainAccount = credential?.Domain;
        }
        /// <summary>
        /// Drops the Microsoft 365 (mailbox, OneDrive) or SharePoint picks from the job and from
        /// their step, which then loads its data again.
        /// </summary>
        private void DropPicks(bool microsoft365, bool sharePoint)
        {
            // This needs CJobConfig.jobDetails to be set. UseAccount guarantees it, and the type
            // popup relies on it already existing. Each true flag clears that source's lists and
            // flags on the job and resets its step.
            if (microsoft365)
            {
                CJobConfig.jobDetails.MailBoxUsersList = null;
                CJobConfig.jobDetails.OneDriveUsersList = null;
                CJobConfig.jobDetails.isMailBoxSelected = false;
                CJobConfig.jobDetails.isOneDriveSelected = false;
                Microsoft365DataSelection.reset();
            }
            if (sharePoint)
            {
                CJobConfig.jobDetails.SitesList = null;
                CJobConfig.jobDetails.isSitesSelected = false;
                SharePointDataSelection.reset();
            }
        }
        /// <summary>
        /// This uses an exact ordinal match on Tenant. It returns false when the list is null or
        /// has no such domain, so SaveAccount then adds the account.
        /// </summary>
        public bool checkAccount(string Domain)
        {
            if ( Accounts != null)
            {
                if (Accounts.Any(c => c.Tenant == Domain))
                {
                    return true;
                }
               return false;

            }
            return false;
        }
        /// <summary>
        /// Builds the draft, refreshes the review and, if nothing blocks, passes the job to the
        /// owner. It then returns the wizard to step 1 with its popups and panels closed and the
        /// name cleared.
        /// </summary>
        private void CreateJob()
        {
            RefreshDraft();
            ReviewCreate.Refresh();

            // The change notice makes the review show the failing rule when creation is refused.
            if (isJobCreated || ValidationMessage != null)
            {
                OnPropertyChanged(nameof(ValidationMessage));
                return;
            }

            // The owner gets Draft.Clone(), not the Draft instance, which the wizard keeps reusing
            // and partly clears afterwards.
            addCreatedJob(Draft.Clone());
            isJobCreated = true;
            IsJobCreatedPopupVisible = true;
            // This goes through the setter, so the step strip and the button texts switch back to
            // step 1.
            CurrentStepNumber = 1;
            IsSharePointDataSelectionVisible = false;
            IsMicrosoft365DataSelectionVisible = false;
            IsBackupTypePopupVisible = false;
            JobName = string.Empty;
        }
        public ICommand RemoveAccountCommand { get; set; }
        public ICommand AccountSelectedCommand { get; set; }
        /// <summary>
        /// On step 2 with a data panel open, Back first closes the panel and returns to the source
        /// choice. On step 1 it cancels to the dashboard, and elsewhere it moves back one step.
        /// </summary>
        private void BackOrCancel()
        {
            try
            {
                if (CurrentStepNumber == 2)
                {
                    if (IsSharePointDataSelectionVisible || IsMicrosoft365DataSelectionVisible)
                    {
                        IsSharePointDataSelectionVisible = false;
                        IsMicrosoft365DataSelectionVisible = false;
                        return;
                    }
                }
                if (CurrentStepNumber == 1)
                {
                    showDashboard();
                    return;
                }

                // For example, step 4 goes to step 3. From step 3 it lands on step 2 with both
                // panels already hidden by NextStep, so the source choice shows.
                CurrentStepNumber--;
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Handles a click in the type popup. It marks the clicked option, records the type and
        /// sets the job's backup flags to match.
        /// </summary>
        private void SelectBackupType(BackupTypeOption backupType)
        {
            try
            {
                if (backupType == null)
                    return;

                foreach (BackupTypeOption item in BackupTypes)
                {
                    // The options are matched by reference, so exactly the clicked instance ends
                    // up selected. A null argument returned earlier, before any option changed.
                    item.IsSelected = ReferenceEquals(item, backupType);
                }

                // Only the title prefix counts. "Complete Backup" gives "Complete", and "Selective
                // Backup", or any title not starting with "Complete", gives "Selective".
                SelectedBackupType = backupType.Title.StartsWith("Complete", StringComparison.Ordinal)
                    ? "Complete"
                    : "Selective";

                // These three job flags follow the type. RefreshDraft sets them again from the
                // same choice, so at creation they match the last type picked.
                if (SelectedBackupType == "Selective")
                {
                    CJobConfig.jobDetails.MailselectiveBackup = true;
                    CJobConfig.jobDetails.OneDriveBackupBool = true;
                    CJobConfig.jobDetails.SharePointBool = true;


                }
                else
                {
                    CJobConfig.jobDetails.MailselectiveBackup = false;
                    CJobConfig.jobDetails.OneDriveBackupBool = false;
                    CJobConfig.jobDetails.SharePointBool = false;
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Clears the schedule text left in Draft after a job is created. RefreshDraft fills these
        /// fields again when the next job reaches step 4.
        /// </summary>
        private void reset()
        {
            try
            {
                Draft.Schedule = "";
                Draft.RunWindow = "";
                Draft.ActiveDays = "";
                Draft.StartDate = "";
                Draft.EndDate = "";
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Copies the whole wizard state into Draft for the review and for creation. It also writes
        /// the name, a fresh id and the backup flags onto the shared job. It is called when leaving
        /// step 4 and again inside CreateJob.
        /// </summary>
        private void RefreshDraft()
        {
            try
            {
                Draft.JobName = JobName;
                CJobConfig.jobDetails.Name = jobName;
                // Each call creates a new id, so the job keeps the id from the last refresh before
                // creation.
                CJobConfig.jobDetails.Id = Guid.NewGuid().ToString();    
                Draft.AccountName = DomainAccount;
                Draft.BackupSource = SelectedBackupSource;
                // Only the exact source "SharePoint" maps to SharePoint, and every other value
                // maps to Microsoft 365, as in the type popup.
                Draft.SourceType = SelectedBackupSource == "SharePoint"
                    ? BackupSourceType.SharePoint
                    : BackupSourceType.Microsoft365;
                Draft.BackupType = SelectedBackupType;
                Draft.BackupMode = SelectedBackupType == "Complete"
                    ? BackupMode.Complete
                    : BackupMode.Selective;

                if (Draft.BackupType == "Selective")
                {
                    CJobConfig.jobDetails.MailselectiveBackup = true;
                    CJobConfig.jobDetails.OneDriveBackupBool = true;
                    CJobConfig.jobDetails.SharePointBool = true;
                }
                else
                {
                    CJobConfig.jobDetails.MailselectiveBackup = false;
                    CJobConfig.jobDetails.OneDriveBackupBool = false;
                    CJobConfig.jobDetails.SharePointBool = false;
                }
                Draft.BackupMethod = "Incremental";
                Draft.MethodType = BackupMethodType.Incremental;
                // Any pattern other than Daily, Monthly or Yearly, including null, becomes Weekly.
                // For example, null gives Weekly, with an empty Schedule text.
                Draft.SchedulePattern = BackupOptions.SelectedSchedulePattern switch
                {
                    "Daily" => SchedulePatternType.Daily,
                    "Monthly" => SchedulePatternType.Monthly,
                    "Yearly" => SchedulePatternType.Yearly,
                    _ => SchedulePatternType.Weekly
                };
                Draft.Schedule = BackupOptions.SelectedSchedulePattern ?? "";
                // The window is either "All day" or the two times joined by " - ".
                Draft.RunWindow = BackupOptions.IsAllDay
                    ? "All day"
                    : $"{BackupOptions.StartTime} - {BackupOptions.EndTime}";
                // Each selected day contributes its first three letters, so every day title must
                // be at least three characters long. For example, Monday and Wednesday selected
                // give "Mon, Wed".
                Draft.ActiveDays = string.Join(
                    ", ",
                    BackupOptions.WeekDays.Where(day => day.IsSelected).Select(day => day.Title.Substring(0, 3)));
                // Only the text before the first space is kept, which for a default date-time
                // string is the date without the time.
                Draft.StartDate = BackupOptions.StartDate.ToString().Split(' ')[0];
                Draft.EndDate = BackupOptions.HasNoEndDate
                    ? "No end date"
                    : $"{BackupOptions.EndDate}";
                if (BackupOptions.IsImmediateMode)
                {
                    // An immediate job registers no trigger: it runs once, when it is created.
                    Draft.Schedule = "Immediate";
                    Draft.ActiveDays = Draft.EndDate = "N/A";
                    Draft.StartDate = "When the job is created";
                }
                // The display text lists the selected mailbox formats first, then the file
                // formats. For example, PST and ZIP selected give "PST + ZIP".
                Draft.OutputFormat = string.Join(
                    " + ",
                    BackupOptions.MailboxFormats
                        .Concat(BackupOptions.FileFormats)
                        .Where(format => format.IsSelected)
                        .Select(format => format.Title));
                // The typed list is cleared and rebuilt on every refresh, so repeated refreshes do
                // not add duplicates.
                Draft.OutputFormats.Clear();
                foreach (OutputFormatType format in BackupOptions.MailboxFormats
                             .Concat(BackupOptions.FileFormats)
                             .Where(format => format.IsSelected)
                             .Select(MapOutputFormat))
                {
                    Draft.OutputFormats.Add(format);
                }
                Draft.BackupDestinationPath = Destination.BackupPath;
                // Free space of the destination's drive; nothing estimates the backup's size.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => string.Equals(d.Name, Path.GetPathRoot(Destination.BackupPath), StringComparison.OrdinalIgnoreCase));
                // The free bytes are divided by 1073741824, the number of bytes in a GiB, and
                // shown with at most one decimal. For example, 5905580032 bytes shows "5.5 GB". A
                // path with no matching drive, or a drive that is not ready, shows "N/A".
                Draft.AvailableSpace = drive?.IsReady == true ? $"{drive.AvailableFreeSpace / 1073741824.0:0.#} GB" : "N/A";
                Draft.EstimatedBackupSize = "N/A";
                // This is cleared before the SharePoint branch refills it. The Microsoft 365
                // branch leaves it empty.
                Draft.SelectedPaths.Clear();
                if (SelectedBackupSource == "SharePoint")
                {
                    Draft.SelectedDataSummary = "SharePoint";
                    // The count starts as all rows in each list. Mailbox and OneDrive rows are
                    // normally empty here, because choosing SharePoint in the type popup drops
                    // them.
                    int selectedUserCount = CJobConfig.jobDetails.SitesList?.Count() ?? 0;
                    int MailBoxCount = CJobConfig.jobDetails.MailBoxUsersList?.Count() ?? 0;
                    int OnedriveCount = CJobConfig.jobDetails.OneDriveUsersList?.Count() ?? 0;
                    if (SelectedBackupType == "Selective")
                    {
                        Draft.SelectedFolderCount = FolderRows(CJobConfig.jobDetails.SitesList).ToString();
                        int counter = 0;
                        if (CJobConfig.jobDetails.SitesList != null)
                        {
                            foreach (var cont in CJobConfig.jobDetails.SitesList)
                            {
                                // Rows whose path is null or "//" stand for whole sites, and
                                // FolderRows leaves these rows out of its count.
                                if (cont.Paths == null || cont.Paths == "//")
                                {
                                    counter++;
                                }

                            }
                            // If any whole-site rows exist, only they are counted as sites. For
                            // example, one "//" row plus two folder rows give a folder count of 2
                            // and a site count of 1. With no "//" rows, all rows count as sites.
                            if (counter > 0)
                            {
                                selectedUserCount = counter;
                            }
                        }
                        Draft.SelectedUsersOrSites = (selectedUserCount + MailBoxCount + OnedriveCount).ToString();
                    }
                    else
                    {
                        Draft.SelectedUsersOrSites = (selectedUserCount + MailBoxCount + OnedriveCount).ToString();
                        Draft.SelectedFolderCount = "All Complete";
                    }
                    // The paths come from the SharePoint step itself, not from the job's site
                    // list.
                    foreach (string path in SharePointDataSelection.SelectedPaths)
                    {
                        Draft.SelectedPaths.Add(path);
                    }
                }
                else
                {
                    // The step's own summary is kept unless both mailbox and OneDrive rows exist,
                    // in which case the line below replaces it.
                    Draft.SelectedDataSummary = Microsoft365DataSelection.SelectedDataSummary;
                    int selectedUserCount = CJobConfig.jobDetails.SitesList?.Count() ?? 0;
                    int MailBoxCount = CJobConfig.jobDetails.MailBoxUsersList?.Count() ?? 0;
                    int OnedriveCount = CJobConfig.jobDetails.OneDriveUsersList?.Count() ?? 0;
                    if (MailBoxCount > 0 && OnedriveCount > 0)
                    {
                        Draft.SelectedDataSummary = "Onedrive & MailBox";
                    }

                    if (SelectedBackupType == "Selective")
                    {
                        // SelectedFolderCount counts the folder and file rows only.
                        Draft.SelectedFolderCount = (FolderRows(CJobConfig.jobDetails.MailBoxUsersList) + FolderRows(CJobConfig.jobDetails.OneDriveUsersList)).ToString();

                        // Rows whose path is null or "//" stand for whole users. If there are any,
                        // they replace the row count, the same way as for sites above.
                        int counter = 0;
                        if (CJobConfig.jobDetails.MailBoxUsersList != null)
                        {
                            foreach (var cont in CJobConfig.jobDetails.MailBoxUsersList)
                            {
                                if (cont.Paths == null || cont.Paths == "//")
                                {
                                    counter++;
                                }

                            }
                            if (counter > 0)
                            {
                                MailBoxCount = counter;
                            }


                        }
                        int counter1 = 0;
                        if (CJobConfig.jobDetails.OneDriveUsersList != null)
                        {
                            foreach (var cont in CJobConfig.jobDetails.OneDriveUsersList)
                            {
                                if (cont.Paths == null || cont.Paths == "//")
                                {
                                    counter1++;
                                }

                            }
                            if (counter1 > 0)
                            {
                                OnedriveCount = counter1;
                            }


                        }
                        // For example, four mailbox rows (two whole users and two folders) and one
                        // OneDrive folder row give a folder count of 3. The mailbox count is 2,
                        // OneDrive stays at 1 because it has no whole-user rows, and with no site
                        // rows the total is "3".
                        Draft.SelectedUsersOrSites = (selectedUserCount + MailBoxCount + OnedriveCount).ToString();

                    }
                    else
                    {
                        Draft.SelectedUsersOrSites = (selectedUserCount + MailBoxCount + OnedriveCount).ToString();
                        // A complete backup takes its folder text from the Microsoft 365 step.
                        Draft.SelectedFolderCount = Microsoft365DataSelection.SelectedFolderCountText;
                    }
                   

                }
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Rows of folders and files; the whole-user and whole-site rows carry no path.
        /// </summary>
        private static int FolderRows(List<Items> list) => list?.Count(x => x.Paths != null && x.Paths != "//") ?? 0;
        /// <summary>
        /// Titles are matched exactly and with case. Any title not listed here maps to Pst.
        /// </summary>
        private static OutputFormatType MapOutputFormat(OutputFormatOption format) => format.Title switch
        {
            "EML" => OutputFormatType.Eml,
            "MSG" => OutputFormatType.Msg,
            "PDF" => OutputFormatType.Pdf,
            "Original Files" => OutputFormatType.OriginalFiles,
            "ZIP" => OutputFormatType.Zip,
            _ => OutputFormatType.Pst
        };

        /// <summary>
        /// Marks each step by comparing its number to CurrentStepNumber. Lower numbers are
        /// completed, the equal number is current, and higher numbers are neither.
        /// </summary>
        private void RefreshSteps()
        {
            try
            {
                foreach (CreateJobStep step in Steps)
                {
                    // For example, with the wizard on step 1, step 1 is current and nothing is
                    // completed. This is the state after a job is created.
                    step.IsCurrent = step.Number == CurrentStepNumber;
                    step.IsCompleted = step.Number < CurrentStepNumber;
                }

            }
            catch (Exception ex)
            {
                
            }
        }
    }
}
