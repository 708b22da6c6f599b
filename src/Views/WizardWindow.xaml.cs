/*
 * Drives a three-page sync wizard: page 1 picks a device, page 2 pairs folders over a live
 * connection, and page 3 runs and reports the transfer. Going forward from page 1 starts an
 * asynchronous connection through App.Singleton.Cm. CMConnectProgress then turns a completed
 * connection into a library connection whose callbacks come back to this window,
 * authenticationPromptCallback supplies credentials from a dialog, and UltrasyncConnected lists
 * the remote root folders and shows page 2. The shared App.Singleton.ConnectState moves through
 * Connecting, Authenticating, Connected, Failed and Disconnected, and it decides which message a
 * disconnect shows. Positive connection ids are treated as outgoing and negative ones as incoming;
 * incoming ones are kept in a dictionary guarded by a lock. The pages and their view models also
 * reach the window through named Catel mediator messages.
 */
namespace RalleVan.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml;

    using Catel.IoC;
    using Catel.Messaging;
    using Catel.MVVM;
    using Catel.MVVM.Services;
    using ElretraRegistrarLib;
    using RalleVan.Common;
    using RalleVan.Localization;
    using RalleVan.Models;
    using RalleVan.ViewModels;
    using ElretraUltrasyncLib;
    using MahApps.Metro.Controls;
    using TraceTool;


    public partial class WizardWindow : MetroWindow, UltrasyncConnectionCallbacks
    {
        /// <summary>
        /// Returned as the domain for every outgoing authentication prompt that is answered from
        /// the credential dialog.
        /// </summary>
        private const string _domain = "";

        /// <summary>
        /// ViewModel of Page1
        /// </summary>
        private DevicePageViewModel vm1;

        /// <summary>
        /// ViewModel of Page2
        /// </summary>
        private FolderPairsViewModel vm2;

        /// <summary>
        /// ViewModel of Page3
        /// </summary>
        private SyncViewModel vm3;

        /// <summary>
        /// Holds the delegate subscribed to Cm.ProgressReport in the constructor, which routes
        /// connection-manager reports to CMConnectProgress.
        /// </summary>
        private DElretraConnectionEvents_ProgressReportEventHandler cmProgressReportHandler;

        /// <summary>
        /// Holds the files that failed during a transfer. ProgressCallback adds to it on the UI
        /// thread, GoNext clears it when page 3 opens, and OnCheckForErrors shows it in a dialog
        /// when it is not empty.
        /// </summary>
        private ErrorsListModel _ErrorListModel;

        /// <summary>
        /// Id of the current outgoing connection, set by authenticationPromptCallback and
        /// UltrasyncConnected for positive ids. While it is 0, DisplayPage1 skips the disconnect.
        /// Nothing shown resets it after a disconnect, so it keeps the last id.
        /// </summary>
        private int _outGoingConnectionId;

        public WizardWindow()
        {
            // Must run first, because the page and button elements that DisplayPage1 uses at the
            // end of the constructor only exist after it.
            InitializeComponent();

            // The dictionary and its lock are used together by UltrasyncConnected,
            // UltrasyncConnectProgress, PreviewReady and ErrorsReady, so both must exist before
            // any connection gets this window as its callbacks.
            incomingConnections = new Dictionary<int, IncomingConnection>();
            incomingConnectionLock = new object();
            _ErrorListModel = new ErrorsListModel();
            // The library keeps its own work files (listings, previews, thumbnails) beside its
            // config file; ProgressCallback leaves transfers of those out of the progress view.
            _ultraSyncPath = PathHelper.ToLongFilePath(Path.GetDirectoryName(App.Singleton.Ultrasynclib.GetConfigFilePath()));

            // From here on, every ProgressReport event of App.Singleton.Cm reaches
            // CMConnectProgress, which drives the rest of the connect sequence.
            cmProgressReportHandler = new DElretraConnectionEvents_ProgressReportEventHandler(CMConnectProgress);
            App.Singleton.Cm.ProgressReport += cmProgressReportHandler;

            // Messages are matched by name. FolderExist toggles Next, CheckForErrors shows the
            // error list, TransferComplete restores the page-3 buttons, CloseFlyout closes the
            // flyout, and LanguageChanged retranslates the page title.
            IMessageMediator messageMediator = ServiceLocator.Default.ResolveType<IMessageMediator>();
            messageMediator.Register<bool>(this, OnFoldersExist, "FolderExist");
            messageMediator.Register<int>(this, OnCheckForErrors, "CheckForErrors");
            messageMediator.Register<SyncViewModel>(this, OnComplete, "TransferComplete");
            messageMediator.Register<int>(this, OnCloseFlyout, "CloseFlyout");
            messageMediator.Register<string>(this, OnLanguageChanged, "LanguageChanged");

            // Starts on page 1 with Next and Refresh visible. _outGoingConnectionId is still 0
            // here, so no disconnect is attempted.
            DisplayPage1();
        }

        #region overrides

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // The init flag makes the registration and user-list checks run only on the first
            // activation. The STC auto-launch further down is checked on every activation.
            if (init == false)
            {
                init = true;

                // Launch Registration Dialog if not registered
                try
                {
                    // Determine the state of the registration
                    ElretraRegistrar reg = new ElretraRegistrar();

                    if (reg == null)
                    {
                        // Error getting Ultrasync - must abort
                        IServiceLocator serviceLocator = ServiceLocator.Default;
                        TTrace.Error.Send("Problem Getting Ultrasync");
                        MetroMessageBoxModel model = new MetroMessageBoxModel();
                        model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("138", "Text");
                        model.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("139", "Text");
                        MetroMessageBoxDialogViewModel vm = new MetroMessageBoxDialogViewModel(model);
                        IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                        uiVisualizerService.ShowDialog(vm);
                    }

                    // status is read once here and shown in the dialog prompt on every pass of the
                    // loop below, even after later SendRegistration calls change the registrar's
                    // state.
                    RegistrationStatus status = reg.GetRegistrationState();
                    TTrace.Debug.Send(String.Format("Registration state: {0}", status));

                    // A registered copy skips the dialog. Any other state, an active trial
                    // included, opens the registration dialog prefilled from the saved settings.
                    if(reg.GetRegistrationState() == RegistrationStatus.Registered)
                    {
                        TTrace.Debug.Send(String.Format("Already Registered, serial Number: {0}", reg.GetReturnedSerialNumber()));
                    }
                    else
                    {
                        IServiceLocator serviceLocator = ServiceLocator.Default;
                        RegistrationModel model = new RegistrationModel();
                        model.FirstName = Properties.Settings.Default.FirstName;
                        model.LastName = Properties.Settings.Default.LastName;
                        model.Email = Properties.Settings.Default.Email;
                        model.DaysLeft = reg.TrialDaysLeft;

                        // The button caption depends on whether an email was saved earlier: key
                        // 128 when none is stored, key 143 otherwise.
                        if (String.IsNullOrEmpty(model.Email))
                        {
                            model.ButtonString = LanguageDictionary.Current.Translate<string>("128", "Content");
                        }
                        else
                        {
                            model.ButtonString = LanguageDictionary.Current.Translate<string>("143", "Content");
                        }
                        RegistrationDialogViewModel vm = new RegistrationDialogViewModel(model);
                        IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();

                        bool done = false;
                        // Loops until registration succeeds. Each pass shows the dialog, saves the
                        // entered name and email, sends the registration and re-reads the state.
                        // For example, a Trial result with TrialDaysLeft 0 fails the exit test and
                        // the dialog opens again, while Trial with 5 days left ends the loop.
                        while (!done)
                        {
                            // Set before each showing. Closing the window without pressing the
                            // button leaves it true, which ends the application below.
                            model.Cancelled = true;
                            model.EnterMsg = String.Format(LanguageDictionary.Current.Translate<string>("137", "Text"), status);
                            uiVisualizerService.ShowDialog(vm);

                            // bAware: if the user closes the window w/o clicking the button, model.Cancelled is true
                            if (model.Cancelled)
                            {
                                Application.Current.Shutdown();
                                return;
                            }
                            // The details are saved before sending, so they are prefilled next
                            // time even if this registration attempt fails.
                            Properties.Settings.Default.FirstName = model.FirstName;
                            Properties.Settings.Default.LastName = model.LastName;
                            Properties.Settings.Default.Email = model.Email;
                            Properties.Settings.Default.Save();

                            // Only the names, email and serial number come from the dialog; every
                            // other address field is sent as an empty string.
                            reg.firstName = model.FirstName;
                            reg.lastName = model.LastName;
                            reg.middleInitial = "";
                            reg.address1 = "";
                            reg.address2 = "";
                            reg.city = "";
                            reg.state = "";
                            reg.country = "";
                            reg.zipcode = "";
                            reg.emailAddress = model.Email;
                            reg.phoneNumber = "";
                            reg.serialNumber = model.SerialNumber;
                            // An empty serial number requests a trial. A non-empty one registers
                            // that serial and switches the button caption to key 142 for the next
                            // showing, in case this attempt fails.
                            if (String.IsNullOrEmpty(model.SerialNumber))
                            {
                                reg.registerForTrial = true;
                            }
                            else
                            {
                                model.ButtonString = LanguageDictionary.Current.Translate<string>("142", "Content");
                                reg.registerForTrial = false;
                            }

                            reg.SendRegistration();
                            TTrace.Debug.Send(String.Format("Registration Result: {0}", reg.GetRegistrationState()));
                            RegistrationStatus result = reg.GetRegistrationState();
                            // Success is either a full registration or a trial that still has days
                            // left.
                            if (result == RegistrationStatus.Registered || (reg.TrialDaysLeft > 0 && result == RegistrationStatus.Trial))
                            {
                                done = true;
                            }
                            else
                            {
                                TTrace.Debug.Send(String.Format("Registration Status: {0}", result));
                            }
                        }
                    }

                    reg = null;

                }
                catch (Exception ex)
                {
                    // Any exception while checking or sending the registration is logged, and the
                    // application is asked to shut down.
                    TTrace.Debug.Send(String.Format("Unexpected exception testing ElretraRegistrar: {0}", ex.Message));
                    Application.Current.Shutdown();
                }


                // If there is no user list, or the list has zero users, the security settings
                // dialog opens before the wizard is used.
                userlist users = App.Singleton.Ultrasynclib.GetUserList();
                if (users == null || users.numberOfUsers == 0)
                {
                    IServiceLocator serviceLocator = ServiceLocator.Default;
                    SecuritySettingsDialogViewModel vm = new SecuritySettingsDialogViewModel();
                    IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                    uiVisualizerService.ShowDialog(vm);
                }
            }

            // Launching from an STC session
            if (App.Singleton.STCsessionguid != "")
            {

                // When started for an STC session, the remote device is filled in from the session
                // and the wizard goes straight to connecting, without a device being chosen on
                // page 1.
                TTrace.Debug.Send("In On Activated");

                DevicePageViewModel vm1 = Page1.ViewModel as DevicePageViewModel;
                if (vm1 != null)
                {
                    // Runs only while page 1 shows and App.Singleton.ConnectProgress still equals
                    // -1 cast to ConnectProgress. CMConnectProgress overwrites that value with
                    // each report, so once a connection attempt has reported progress, later
                    // activations do not auto-launch again.
                    if (Page1.Visibility == Visibility.Visible && App.Singleton.ConnectProgress == (ConnectProgress)(-1))
                    {

                        TTrace.Debug.Send("Auto Launching to Page 2");

                        vm1.SelectedDevice2.DeviceName = App.Singleton.Username;
                        vm1.SelectedDevice2.DeviceType = LanguageDictionary.Current.Translate<string>("98", "Text");
                        vm1.SelectedDevice2.DeviceImage = new Uri(@"pack://application:,,,/Assets/StcGeneric.png");

                        string username = App.Singleton.Username;
                        string sessionGuid = App.Singleton.STCsessionguid;
                        // The connection manager builds the device from the session user name and
                        // guid with the STC connection type. DisplayPage2 reads the type back from
                        // this device when it chooses how to connect.
                        vm1.SelectedDevice2.UltraSyncDevice = App.Singleton.Cm.CreateDiscoveredDevice(ConnectionType.IntelSTCConnectionType, username, sessionGuid);

                        // DisplayPage2 hides Next again once ConnectAsync is called, and
                        // CMConnectProgress shows it again if the connection completes or fails
                        // while page 1 is still visible.
                        vm1.NextButtonEnabled = true;
                        DisplayPage2();
                    }
                }
            }
        }

        #endregion

        #region implementation

        /// <summary>
        /// Each of these button helpers shows or collapses a button, its caption text and its stack
        /// panel together, so the three always match.
        /// </summary>
        private void BackButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);
 
            btnBack.Visibility = vis;
            txtBack.Visibility = vis;
            spBack.Visibility = vis;
        }

        private void NextButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);
 
            btnNext.Visibility = vis;
            txtNext.Visibility = vis;
            spNext.Visibility = vis;
        }

        private void StartButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);

            btnStart.Visibility = vis;
            txtStart.Visibility = vis;
            spStart.Visibility = vis;
        }

        private void CancelButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);

            btnCancel.Visibility = vis;
            txtCancel.Visibility = vis;
            spCancel.Visibility = vis;
        }

        private void RefreshButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);

            btnRefresh.Visibility = vis;
            txtRefresh.Visibility = vis;
            spRefresh.Visibility = vis;
        }

        /// <summary>
        /// Controls the clear-conflicts option. OnConnected shows it when page 2 opens; page 1 and
        /// page 3 hide it.
        /// </summary>
        private void ConflictButton(bool bOn)
        {
            Visibility vis = (bOn ?Visibility.Visible : Visibility.Collapsed);

            spConflictClear.Visibility = vis;
            btnConflictClear.Visibility = vis;
            txtConflictClear.Visibility = vis;
        }

        private void GoBack(object sender, RoutedEventArgs e)
        {
            // Going back clears the cancel flag, so ProgressCallback stops answering
            // CancelAllTransfers for the next run.
            _bCancelTransfer = false;

            // From page 3, the sync view is reset first. From either page the wizard returns to
            // page 1, which also disconnects the outgoing connection and clears the folder pairs.
            if (Page3.Visibility == Visibility.Visible)
            {
                Page3.Visibility = Visibility.Collapsed;
                vm3 = Page3.ViewModel as SyncViewModel;
                if (vm3 != null)
                {
                    vm3.ResetScreen();
                }
                DisplayPage1();
            }
            else if (Page2.Visibility == Visibility.Visible)
            {
                Page2.Visibility = Visibility.Collapsed;
                    DisplayPage1();
            }
        }

        /// <summary>
        /// Displays Page 1 of the wizard
        /// </summary>
        private void DisplayPage1()
        {
            // Display Page 1
            Page1.Visibility = Visibility.Visible;

            // Close any existing outgoing connection
            if (_outGoingConnectionId != 0)
            {
                // The connection is looked up in the connection manager by the stored id. A null
                // result, where the connection no longer exists, is skipped.
                ElretraConnection con = App.Singleton.Cm.GetConnection(_outGoingConnectionId);
                if (con != null)
                {
                    con.Disconnect();
                }
            }

            // Clear the folder pairs
            vm2 = Page2.ViewModel as FolderPairsViewModel;
            if (vm2 != null)
            {
                // Pairs are cleared so that the next connection starts with an empty page 2.
                vm2.ClearPairs();
            }
            pageAction.Text = LanguageDictionary.Current.Translate<string>("3", "Text");

            BackButton(false);
            StartButton(false);
            NextButton(true);
            CancelButton(false);
            RefreshButton(true);
            ConflictButton(false);
        }

        /// <summary>
        /// Displays Page 2 of the wizard
        /// </summary>
        private void DisplayPage2()
        {
            // Does not show page 2 itself; it only starts the connection. Page 2 appears when
            // UltrasyncConnected calls OnConnected after the connection and authentication
            // succeed.
            vm2 = Page2.ViewModel as FolderPairsViewModel;
            if (vm2 != null)
            {
                // Establish the connection as an outgoing connection
                DevicePageViewModel vm1 = Page1.ViewModel as DevicePageViewModel;
                
            if (vm1 != null)
                {
                    // The selected devices must be copied into the page-2 view model before
                    // connecting, because UltrasyncConnected later fills vm2.Device2's folders
                    // from the remote listing.
                    vm2.Device1 = vm1.SelectedDevice1;
                    vm2.Device2 = vm1.SelectedDevice2;

                    // Determine what kind of connection to make

                    ConnectionType type = vm2.Device2.UltraSyncDevice.type;
                    
                    // A device with the IsSTCUser capability always uses the STC type. A
                    // UDP-discovered device is reached over TCP, which is upgraded to SSL when
                    // App.Singleton.NoSSL is false and the device has SSLOnly or a nonzero
                    // SSLPort. For example, UDP with SSLPort 0 and no SSLOnly gives TCP. Any other
                    // type is used unchanged.
                    if ((vm2.Device2.UltraSyncDevice.Capabilities & Capabilities.IsSTCUser) != 0)
                    {
                        type = ConnectionType.IntelSTCConnectionType;
                    }
                    else if (type == ConnectionType.UDPConnectionType)
                    {
                        type = ConnectionType.TCPConnectionType;
                        if (!App.Singleton.NoSSL)
                        {
                            if (((vm2.Device2.UltraSyncDevice.Capabilities & Capabilities.SSLOnly) != 0) || (vm2.Device2.UltraSyncDevice.SSLPort != 0))
                            {
                                type = ConnectionType.SSLConnectionType;
                            }
                        }

                    }

                    TTrace.Debug.Send(String.Format("Attempting connection to {0} {1}", vm2.Device2.DeviceName, type));

                    // Takes a fresh id from the manager; the connection callbacks in this class
                    // treat positive ids as outgoing.
                    int iConnectionID = App.Singleton.Cm.GetNextConnectionID();

                    IServiceLocator serviceLocator = ServiceLocator.Default;
                    IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                    // The wait overlay stays up until CMConnectProgress or
                    // UltrasyncConnectProgress hides it on completion, failure, disconnect or
                    // authentication.
                    waiter.Show("");
                    waiter.UpdateStatus(LanguageDictionary.Current.Translate<string>("74", "Text"));
                    // Setting Connecting before ConnectAsync matters: if the connection drops
                    // before authentication, CMConnectProgress sees Connecting and shows the
                    // connect-failure message.
                    App.Singleton.ConnectState = App.Singleton.ConnectionStates.Connecting;

                    App.Singleton.Cm.ConnectAsync(vm2.Device2.UltraSyncDevice, iConnectionID, type);
                    // Next stays hidden while connecting. CMConnectProgress shows it again if page
                    // 1 is still visible after completion, failure or a disconnect that shows a
                    // message.
                    NextButton(false);
                }
            }
        }

        private void GoNext(object sender, RoutedEventArgs e)
        {
            // On page 1, Next starts the connection. On page 2, it moves to page 3 and loads the
            // folder pairs into the sync view.
            if (Page1.Visibility == Visibility.Visible)
            {
                DisplayPage2();
            }
            else if (Page2.Visibility == Visibility.Visible)
            {
                Page2.Visibility = Visibility.Collapsed;
                Page3.Visibility = Visibility.Visible;
                pageAction.Text = LanguageDictionary.Current.Translate<string>("5", "Text");
                BackButton(true);
                StartButton(true);
                NextButton(false);
                CancelButton(false);
                RefreshButton(false);
                ConflictButton(false);

                // update the ViewModel of Page3
                vm3 = Page3.ViewModel as SyncViewModel;
                // Error and conflict counters and the error list start empty on each visit to page
                // 3.
                if (vm3 != null)
                {
                    // Reset error count
                    vm3.Errors = 0;
                    vm3.Conflicts = 0;
                    _ErrorListModel.FilesInError.Clear();
                    vm2 = Page2.ViewModel as FolderPairsViewModel;
                    if (vm2 != null)
                    {
                        vm3.Device1.DeviceName = vm2.Device1.DeviceName;
                        vm3.Device2.DeviceName = vm2.Device2.DeviceName;

                        // A false result puts the wizard back on page 2 with Next shown and Start
                        // hidden, and explains the problem in a message box.
                        if (vm3.UpdateFromFolderPairs(vm2.FolderPairs, _outGoingConnectionId) == false)
                        {
                            // Error getting Ultrasync - easy exit
                            IServiceLocator serviceLocator = ServiceLocator.Default;
                            IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                            waiter.Hide();

                            Page2.Visibility = Visibility.Visible;
                            Page3.Visibility = Visibility.Collapsed;

                            TTrace.Error.Send("Problem Getting Ultrasync");
                            MetroMessageBoxModel model = new MetroMessageBoxModel();
                            model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("138", "Text");
                            model.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("146", "Text");
                            MetroMessageBoxDialogViewModel vm = new MetroMessageBoxDialogViewModel(model);
                            IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                            uiVisualizerService.ShowDialog(vm);
                            NextButton(true);
                            StartButton(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// handler when the Start button in page 3 is clicked.
        /// </summary>
        private void GoStart(object sender, RoutedEventArgs e)
        {
            // Cancel is visible while OnStart runs and is hidden again at once if OnStart returns
            // true. Back returns only once OnStart has returned; if the page has no SyncViewModel,
            // Back stays hidden.
            StartButton(false);
            BackButton(false);
            CancelButton(true);

            vm3 = Page3.ViewModel as SyncViewModel;
            if (vm3 != null)
            {
                if (vm3.OnStart())
                {
                    CancelButton(false);
                }
                BackButton(true);
            }
        }

        private void GoCancel(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation first. Answering no leaves the transfer running and the
            // buttons unchanged.
            MetroYesNoModel model = new MetroYesNoModel();
            model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("179", "Text");
            model.MessageBoxMessage = "";
            MetroYesNoDialogViewModel vm = new MetroYesNoDialogViewModel(model);
            IServiceLocator serviceLocator = ServiceLocator.Default;
            IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
            uiVisualizerService.ShowDialog(vm);
            if (!model.Answer)
                return;

            BackButton(true);
            vm3 = Page3.ViewModel as SyncViewModel;
            if (vm3 != null)
            {
                vm3.OnCancel();
            }
            // From now on, ProgressCallback answers CancelAllTransfers to the library on every
            // report until GoBack clears the flag.
            _bCancelTransfer = true;
            CancelButton(false);
        }

        private void GoGetHelp(object sender, RoutedEventArgs e)
        {
            IServiceLocator serviceLocator = ServiceLocator.Default;
            HelpDialogViewModel vm = new HelpDialogViewModel();
            IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();

            uiVisualizerService.ShowDialog(vm);
        }

        /// <summary>
        /// Uses the library's connection for the stored id, not the connection-manager one that
        /// DisplayPage1 uses. The state is set to Disconnected before Disconnect, so if a
        /// Disconnected report follows, CMConnectProgress shows no message.
        /// </summary>
        private void OnSendDisconnect(bool bNothing)
        {   // Disconnect or Stop Listening

            // Close outgoing connection
            ultrasyncConnection con = App.Singleton.Ultrasynclib.GetConnection(_outGoingConnectionId);

            if (con != null)
            {
                App.Singleton.ConnectState = App.Singleton.ConnectionStates.Disconnected;
                con.Disconnect();
            }
        }

        /// <summary>
        /// ends the nested frame pushed by DoEvents()
        /// </summary>
        private object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            // DispatcherOperationCallback needs an object result; the returned value is not used.
            return null;
        }

        /// <summary>
        /// Runs pending dispatcher work. ExitFrame is queued at Background priority, then a nested
        /// frame pumps messages until that callback runs, so all higher-priority work, including
        /// rendering, is processed before this returns.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// handler for sync complete
        /// </summary>
        private void OnComplete(SyncViewModel svm)
        {
            // Called for the TransferComplete message. DoEvents lets the button changes render
            // right away.
            CancelButton(false);
            StartButton(false);
            BackButton(true);
            DoEvents();
        }

        /// <summary>
        /// Flyout button handler for settings
        /// </summary>
        private void ShowSettings(object sender, RoutedEventArgs e)
        {
            // Toggles the first flyout; OnCloseFlyout and the preview mouse handler close the same
            // one.
            Flyouts[0].IsOpen = !Flyouts[0].IsOpen;
        }

        private void OnLanguagesFlyout(int nothing)
        {

        }

        /// <summary>
        /// handler to close any flyouts that are open
        /// </summary>
        private void OnCloseFlyout(int nothing)
        {
            if (Flyouts[0].IsOpen)
            {
                Flyouts[0].IsOpen = false;
            }
        }

        /// <summary>
        /// handler FoldersExist
        /// </summary>
        private void OnFoldersExist(bool bFoldersExist)
        {
            // A FolderExist message carries whether folders exist, and Next follows that value.
            NextButton(bFoldersExist);
        }

        /// <summary>
        /// handler for OnConnected
        /// </summary>
        private void OnConnected(bool bOutgoing)
        {
            // Only the outgoing case changes pages; UltrasyncConnected calls this with true on the
            // UI dispatcher. Page 2 shows Back and the conflict-clear option, but Next stays
            // hidden until a FolderExist message arrives.
            if (bOutgoing)
            {
                Page1.Visibility = Visibility.Collapsed;
                Page2.Visibility = Visibility.Visible;
                pageAction.Text = LanguageDictionary.Current.Translate<string>("4", "Text");

                BackButton(true);
                StartButton(false);
                CancelButton(false);
                RefreshButton(false);
                ConflictButton(true);
            }
            // Outgoing connection displays Page2
            // Incoming connection opens a balloon and user can elect to go forward or ignore
        }

        /// <summary>
        /// handler for Refresh button
        /// </summary>
        private void GoRefresh(object sender, RoutedEventArgs e)
        {
            DevicePageViewModel vm = Page1.ViewModel as DevicePageViewModel;
            if (vm != null)
            {
                vm.Refresh();
            }
        }

        /// <summary>
        /// handler for when the language is changed
        /// </summary>
        private void OnLanguageChanged(string language)
        {
            // Re-reads the title with the same keys the page-switching code uses: 3 for page 1, 4
            // for page 2 and 5 for page 3.
            if (Page1.Visibility == Visibility.Visible)
            {
                pageAction.Text = LanguageDictionary.Current.Translate<string>("3", "Text");
            }
            else if (Page2.Visibility == Visibility.Visible)
            {
                pageAction.Text = LanguageDictionary.Current.Translate<string>("4", "Text");
            }
            else if (Page3.Visibility == Visibility.Visible)
            {
                pageAction.Text = LanguageDictionary.Current.Translate<string>("5", "Text");
            }
            
        }

        /// <summary>
        /// This handler only ever sets ClearResolutions to true on the sync view model; nothing
        /// here sets it back.
        /// </summary>
        private void DoChecked(object sender, RoutedEventArgs e)
        {
            SyncViewModel vm = Page3.ViewModel as SyncViewModel;
            if (vm != null)
            {
                vm.ClearResolutions = true;
            }
        }
        #endregion


        #region Elretra Event Handling

        /// <summary>
        /// Handles CheckForErrors. A non-empty error list is shown modally first, and SyncComplete
        /// is sent on the mediator only after that dialog closes.
        /// </summary>
        void OnCheckForErrors(int nothing)
        {
            IServiceLocator serviceLocator = ServiceLocator.Default;
            IUIVisualizerService visualizer = serviceLocator.ResolveType<IUIVisualizerService>();
            if (_ErrorListModel.FilesInError.Count > 0)
            {
                ErrorsListDialogViewModel vm = new ErrorsListDialogViewModel(_ErrorListModel);
                visualizer.ShowDialog(vm);
            }
            try
            {
                IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                messageMediator.SendMessage(0, "SyncComplete");
            }
            catch
            {
                // could be called when the app is closing and this will break...no big deal
            }
        }
        #endregion
                
        #region Ultrasync

        /// <summary>
        /// Receives every connection-manager progress report and first stores it in
        /// App.Singleton.ConnectProgress. ConnectComplete hands the connection to the library.
        /// ConnectFailed, and a disconnect while still connecting, show the connect-failure
        /// message. A disconnect during authentication shows its own message for outgoing ids.
        /// </summary>
        public void CMConnectProgress(int id, ConnectProgress progress)
        {
            TTrace.Debug.Send(String.Format("Elretra CM connect progress: {0}, {1}", id, progress));
            App.Singleton.ConnectProgress = progress;
            if (progress == ConnectProgress.ConnectComplete)
            {
                // Only logs the connection type. A missing connection or any other exception is
                // logged and does not stop the handover below.
                try
                {

                    ElretraConnection lc = App.Singleton.Cm.GetConnection(id);
                    TTrace.Debug.Send(String.Format("Connection type {0}", lc.ConnectionType));
                }
                catch (Exception e)
                {
                    TTrace.Error.Send(String.Format("Unexpected exception in CMConnectProgress: {0}", e.Message));
                }

                // A library connection is not expected to exist yet for this id. One that does is
                // only logged, and CreateConnection is called anyway.
                ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(id);
                if (connection != null)
                {
                    TTrace.Warning.Send(String.Format("lib.GetConnection({0}) returned non-null in CMConnectProgress()", id));
                }

                connection = App.Singleton.Ultrasynclib.CreateConnection(id);
                // Callbacks must be set before Start so that the authentication prompt, connected
                // and progress callbacks reach this window.
                connection.SetCallbacks(this);
                IServiceLocator serviceLocator = ServiceLocator.Default;
                IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                waiter.Hide();
                // The page is read on the UI thread, as this report may come on a worker thread.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (Page1.Visibility == Visibility.Visible)
                    {
                        NextButton(true);
                    }
                }));
                // After Start, the lookup only logs whether the library still has the connection;
                // the local reference is dropped either way.
                connection.Start();
                connection = null;
                connection = App.Singleton.Ultrasynclib.GetConnection(id);
                if (connection == null)
                {
                    TTrace.Warning.Send(String.Format("lib.GetConnection({0}) returned null in CMConnectProgress()", id));
                    return;
                }
                connection = null;
                return;
            }
            else if (progress == ConnectProgress.ConnectFailed)
            {
                IServiceLocator serviceLocator = ServiceLocator.Default;
                IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                waiter.Hide();


                // The button change and dialog run synchronously on the UI thread. Exceptions
                // there are logged inside the delegate, so Invoke does not throw them back into
                // this report.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        if (Page1.Visibility == Visibility.Visible)
                        {
                            NextButton(true);
                        }

                        MetroMessageBoxModel model = new MetroMessageBoxModel();
                        model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("102", "Text");
                        model.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("103", "Text");
                        MetroMessageBoxDialogViewModel vm = new MetroMessageBoxDialogViewModel(model);
                        IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                        uiVisualizerService.ShowDialog(vm);
                    }
                    catch (Exception ex)
                    {
                        TTrace.Error.Send(String.Format("Exception with MetroMessageBox Dialog: {0}", ex.Message));
                    }
                }));
                // Set only after the message box closes, because Invoke waits for the dialog.
                App.Singleton.ConnectState = App.Singleton.ConnectionStates.Failed;
                return;
            }
            else if (progress == ConnectProgress.Disconnected)
            {

                IServiceLocator serviceLocator = ServiceLocator.Default;
                IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                waiter.Hide();
                // The message depends on the state the connect sequence had reached.
                // Authenticating, set by UltrasyncConnectProgress, shows messages 99 and 101, for
                // positive ids only. Connecting shows the same 102 and 103 messages as
                // ConnectFailed. Any other state shows nothing.
                if (App.Singleton.ConnectState == App.Singleton.ConnectionStates.Authenticating)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        if (id > 0)
                        {
                            try
                            {
                                if (Page1.Visibility == Visibility.Visible)
                                {
                                    NextButton(true);
                                }

                                MetroMessageBoxModel model = new MetroMessageBoxModel();
                                model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("99", "Text");
                                model.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("101", "Text");
                                MetroMessageBoxDialogViewModel vm = new MetroMessageBoxDialogViewModel(model);
                                IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                                uiVisualizerService.ShowDialog(vm);
                            }
                            catch (Exception ex)
                            {
                                TTrace.Error.Send(String.Format("Exception with MetroMessageBox Dialog: {0}", ex.Message));
                            }
                        }
                    }));
                }
                else if (App.Singleton.ConnectState == App.Singleton.ConnectionStates.Connecting)
                {
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            if (Page1.Visibility == Visibility.Visible)
                            {
                                NextButton(true);
                            }

                            MetroMessageBoxModel model = new MetroMessageBoxModel();
                            model.MessageBoxTitle = LanguageDictionary.Current.Translate<string>("102", "Text");
                            model.MessageBoxMessage1 = LanguageDictionary.Current.Translate<string>("103", "Text");
                            MetroMessageBoxDialogViewModel vm = new MetroMessageBoxDialogViewModel(model);
                            IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                            uiVisualizerService.ShowDialog(vm);
                        }
                        catch (Exception ex)
                        {
                            TTrace.Error.Send(String.Format("Exception with MetroMessageBox Dialog: {0}", ex.Message));
                        }
                    }));

                }

                // Every Disconnected report ends in the Disconnected state, whichever message was
                // shown.
                App.Singleton.ConnectState = App.Singleton.ConnectionStates.Disconnected;

            }

        }


        /// <summary>
        /// Handles library-side progress for a connection. Authenticating hides the wait overlay
        /// and records the state that CMConnectProgress checks on a later disconnect. Disconnected
        /// drops the connection's entry from the incoming dictionary.
        /// </summary>
        public void UltrasyncConnectProgress(int id, ConnectProgress progress)
        {
            TTrace.Debug.Send(String.Format("Ultrasync connect progress: {0}, {1}", id, progress));
            if (progress == ConnectProgress.Authenticating)
            {
                IServiceLocator serviceLocator = ServiceLocator.Default;
                IPleaseWaitService waiter = serviceLocator.ResolveType<IPleaseWaitService>();
                waiter.Hide();
                App.Singleton.ConnectState = App.Singleton.ConnectionStates.Authenticating;
            }
            if (progress == ConnectProgress.Disconnected)
            {
                // Incoming entries, and outgoing ones kept as incoming ("Waiting for Poll"), are
                // detached from this window's callbacks before removal, so the dropped connection
                // no longer calls back into the window.
                lock (incomingConnectionLock)
                {
                    // An id with no entry, such as an ordinary outgoing connection, is ignored.
                    if (incomingConnections.ContainsKey(id))
                    {
                        IncomingConnection con = incomingConnections[id];
                        if (con.Connection != null)
                        {
                            con.Connection.SetCallbacks(null);
                            con.Connection = null;
                        }
                        incomingConnections.Remove(id);
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Used only by authenticationPromptCallback to run the credential dialog; it is joined
        /// before the callback returns.
        /// </summary>
        private Thread _authenticateDialogThread;
        /// <summary>
        /// Written by the dialog thread and read by authenticationPromptCallback after Join. If the
        /// dialog is cancelled or throws, these keep their values from the previous prompt.
        /// </summary>
        private string _userName;
        private string _password;
        /// <summary>
        /// Guards against a second prompt while a dialog is open. A prompt that arrives meanwhile
        /// returns true with empty credentials.
        /// </summary>
        private bool _authenticateDialogDisplaying;
        /// <summary>
        /// Set when the dialog is cancelled; authenticationPromptCallback resets it and returns
        /// false.
        /// </summary>
        private bool _abortConnection;
        /// <summary>
        /// Long-path form of the library's config folder. ProgressCallback compares sent paths
        /// against it with StartsWith.
        /// </summary>
        private string _ultraSyncPath;

        /// <summary>
        /// Outgoing (positive) ids are always accepted. Incoming ids get UseUserList, unless the
        /// connection manager reports an STC connection whose isSelf is true, which is accepted.
        /// Any exception, such as no connection being found for the id, also gives UseUserList.
        /// </summary>
        public UserValidationReturn IsThisUserAllowed(int id, string domain, string username, string password, bool bBasic)
        {
            TTrace.Debug.Send(String.Format("IsThisUserAllowed({0}, {1}\\{2})", id, domain, username));
            // if outgoing connection, return AcceptUser
            // If STC and equal to self, accept connection
            UserValidationReturn uv = UserValidationReturn.AcceptUser;

            if (id > 0)
            {
                uv = UserValidationReturn.AcceptUser;
            }
            else
            {


                uv = UserValidationReturn.UseUserList;
                try
                {
                    ElretraConnection con = App.Singleton.Cm.GetConnection(id);
                    if (con.ConnectionType == ConnectionType.IntelSTCConnectionType)
                    {
                        STCConnection stc = con as STCConnection;
                        if (stc != null && stc.isSelf == true)
                        {
                            TTrace.Error.Send("STC is self, accepting connection");
                            uv = UserValidationReturn.AcceptUser;
                        }
                        else
                        {
                            TTrace.Error.Send("STC not self, fall back to our authentication");
                        }
                    }
                }
                catch
                {
                    uv = UserValidationReturn.UseUserList;
                }
            }
            return uv;
        }

        /// <summary>
        /// Runs on the STA thread started by authenticationPromptCallback, but shows the dialog on
        /// the window's dispatcher through a blocking Invoke. OK stores the credentials and counts
        /// another authentication try. Cancel resets the try count and sets _abortConnection. An
        /// exception is logged and leaves the credentials and the abort flag unchanged.
        /// </summary>
        private void AuthenticateDialogDoWork()
        {

            Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    DevicePageViewModel vm = Page1.ViewModel as DevicePageViewModel;
                    if (vm != null)
                    {
                        string device = vm.SelectedDevice2.DeviceName;
                        AuthenticationDialogViewModel authenticationModel = new AuthenticationDialogViewModel(device);
                        IServiceLocator serviceLocator = ServiceLocator.Default;
                        IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                        IUIVisualizerService uiVisualizerService = serviceLocator.ResolveType<IUIVisualizerService>();
                        if (uiVisualizerService.ShowDialog(authenticationModel) == true)
                        {
                            _userName = authenticationModel.AuthenticateModel.Username;
                            _password = authenticationModel.AuthenticateModel.Password;
                            App.Singleton.AuthenticationTries++;
                        }
                        else	// Dialog was cancelled
                        {
                            App.Singleton.AuthenticationTries = 0;
                            _abortConnection = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    TTrace.Error.Send(String.Format("Exception with Authentication Dialog: {0}", e.Message));
                }
            }));
        }

        /// <summary>
        /// For outgoing ids this blocks the calling library thread while the dialog runs. The call
        /// must not come from the UI thread, since Join would then wait on a thread that is itself
        /// waiting for the UI dispatcher. Incoming ids get empty credentials. Every path that
        /// returns true reports BasicAuthentication.
        /// </summary>
        public bool authenticationPromptCallback(int id, out string domain, out string username, out string password, ref AuthenticationType type)
        {
            domain = "";
            username = "";
            password = "";


            // Recording the id here lets DisplayPage1 and GoNext find the outgoing connection even
            // before UltrasyncConnected runs.
            if (id > 0)
                _outGoingConnectionId = id;

            if (id > 0)	// Outgoing connections need to return username and password
            {
                if (!_authenticateDialogDisplaying)
                {
                    _authenticateDialogDisplaying = true;
                    _authenticateDialogThread = new Thread(new ThreadStart(AuthenticateDialogDoWork));
                    _authenticateDialogThread.SetApartmentState(ApartmentState.STA);
                    _authenticateDialogThread.Start();
                    _authenticateDialogThread.Join();
                    _authenticateDialogDisplaying = false;

                    if (_abortConnection)
                    {
                        App.Singleton.ConnectState = App.Singleton.ConnectionStates.Disconnected;
                        _abortConnection = false;
                        return false;	// Make sure the connection is closed

                    }

                    domain = _domain;
                    username = _userName;
                    password = _password;
                }
            }   // else Incoming connections should already have been authenticated
            //    they could not connect if authentiction failed(users did not match)
            type = AuthenticationType.BasicAuthentication;
            TTrace.Debug.Send(String.Format("authenticationPromptCallback({0}, {1}, {2}, {3}, {4})", id, domain, username, "***", type));
            return true;
        }

        /// <summary>
        /// Called by the library once a connection is up. Incoming ids, and outgoing connections
        /// whose action is Waiting for Poll, are stored as incoming with a tray balloon, or refused
        /// through ret while bIgnoreIncomingConnection is set. Any other outgoing connection
        /// becomes the current one: page 2 is shown, the remote root folders are listed into
        /// vm2.Device2, and vm2.Init runs on the UI thread. This relies on vm2 having been set by
        /// DisplayPage2.
        /// </summary>
        public void UltrasyncConnected(int id, string remoteName, string uniqueID, string action, string actionData, ref bool ret)
        {
            TTrace.Debug.Send(String.Format("Connected to {0}({1})", remoteName, id < 0 ? "Incoming" : "Outgoing"));
            // Resets the try count so the next connection counts authentication attempts from
            // zero.
            App.Singleton.ConnectState = App.Singleton.ConnectionStates.Connected;
            App.Singleton.AuthenticationTries = 0;
            if (action.Length != 0)
            {
                TTrace.Debug.Send(String.Format("Remote requests: {0}", action));
            }

            ultrasyncConnection connection = App.Singleton.Ultrasynclib.GetConnection(id);

            // If the library has no connection for this id, nothing is listed and the pages do not
            // change.
            if (connection == null)
            {
                // We lost the outgoing connection somehow
                return;
            }

            if ((id < 0) || (action == "Waiting for Poll"))
            {

                lock (incomingConnectionLock)
                {
                    if (bIgnoreIncomingConnection == true)
                    {
                        ret = false;                        
                    }
                    else
                    {
                        string title = LanguageDictionary.Current.Translate<string>("0", "Text");
                        string message = String.Format(LanguageDictionary.Current.Translate<string>("86", "Text"), remoteName);
                        MyNotifyIcon.ShowBalloonTip(title, message, MyNotifyIcon.Icon);
                        // A repeated call for the same id shows the balloon again but keeps the
                        // existing entry.
                        if (!incomingConnections.ContainsKey(id))
                        {
                            try
                            {
                                IncomingConnection inc = new IncomingConnection();
                                inc.Connection = connection;
                                incomingConnections[id] = inc;
                            }
                            catch (Exception e)
                            {
                                TTrace.Error.Send(String.Format("Error saving incoming connection data: {0}", e.Message));
                                ret = false;
                            }
                        }
                    }
                }
                connection = null;
                return;
            }
            // Stored again here so that the sync page and later disconnects use the connected id.
            _outGoingConnectionId = id;
            Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    OnConnected(true);
                }
                catch (Exception e)
                {
                    TTrace.Error.Send(String.Format("Exception with page2: {0}", e.Message));
                }
            }));


            /* Need to list remote root directories so we can create the secondary root list */

            try
            {
                // List returns the path of an XML file holding the remote listing, or null. On
                // null, no roots are added, not even the Other root, but vm2.Init below still
                // runs.
                String filename = connection.List("*", ListFlags.DirectoriesOnly, 4, -1, -1);
                if (filename != null)
                {
                    TTrace.Debug.Send(String.Format("List file: {0}", filename));


                    XmlDocument document = new XmlDocument();
                    // With XmlResolver set to null, no external DTDs or entities referenced by the
                    // listing file are fetched while it loads.
                    document.XmlResolver = null;
                    document.Load(filename);
                    XmlNode root = document.DocumentElement;
                    if (root != null)
                    {
                        // Expects Response/LS/Directory elements, each with a csidl attribute and
                        // the path as a CDATA first child. A Directory with no children, or with a
                        // first child that is not CDATA, is skipped.
                        XmlNode ls = root.SelectSingleNode("/Response/LS");
                        if (ls != null)
                        {
                            XmlNodeList dirs = ls.SelectNodes("Directory");
                            foreach (XmlElement dir in dirs)
                            {
                                // Convert the csidl to a folder string

                                string friendlyname = "regular";
                                string csidl = dir.GetAttribute("csidl");

                                XmlNode data = dir.ChildNodes[0];
                                if (data is XmlCDataSection)
                                {
                                    XmlCDataSection elem = data as XmlCDataSection;

                                    string path = elem.Value;

                                    FolderModel rootfolder = new FolderModel();

                                    string folder = "[";
                                    // Five csidl strings map to Documents, Music, Pictures, Videos
                                    // and Desktop, and each stores its path as the matching
                                    // App.Singleton remote root. Any other value is treated as a
                                    // drive. Desktop and drives both use caption key 14, the same
                                    // key the Other root uses.
                                    switch (csidl)
                                    {
                                        case "16389":
                                            friendlyname = "Documents";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Documents;
                                            App.Singleton.RemoteDocumentsRoot = path;
                                            folder += LanguageDictionary.Current.Translate<string>("13", "Text");
                                            break;

                                        case "16397":
                                            friendlyname = "Music";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Music;
                                            App.Singleton.RemoteMusicRoot = path;
                                            folder += LanguageDictionary.Current.Translate<string>("11", "Text");
                                            break;

                                        case "16423":
                                            friendlyname = "Pictures";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Pictures;
                                            App.Singleton.RemotePicturesRoot = path;
                                            folder += LanguageDictionary.Current.Translate<string>("10", "Text");
                                            break;

                                        case "16398":
                                            friendlyname = "Videos";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Video;
                                            App.Singleton.RemoteVideoRoot = path;
                                            folder += LanguageDictionary.Current.Translate<string>("12", "Text");
                                            break;

                                        case "16384":
                                            friendlyname = "Desktop";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Desktop;
                                            folder += LanguageDictionary.Current.Translate<string>("14", "Text");
                                            App.Singleton.RemoteDesktopRoot = path;
                                            break;

                                        default:
                                            friendlyname = "Drive?";
                                            rootfolder.FolderType = FolderModel.FolderTypes.Drive;
                                            folder += LanguageDictionary.Current.Translate<string>("14", "Text");
                                            break;
                                    }
                                    // The caption is the translated name in brackets; for example,
                                    // if key 13 translates to Documents, the caption is
                                    // [Documents].
                                    folder += "]";
                                    rootfolder.FolderName = folder;
                                    rootfolder.FolderRoot = path;
                                    rootfolder.bIsRoot = true;
                                    rootfolder.IsLocal = false;
                                    rootfolder.ConnectionID = id;
                                    // foldername is only used in the trace line. For a path such
                                    // as //?/D:/, GetFileName returns an empty string, so the //?/
                                    // prefix is cut off to give D:/.
                                    string foldername = System.IO.Path.GetFileName(path);
                                    if (foldername == "" && path.StartsWith("//?/"))	// Drive letter vs UNC
                                    {
                                        foldername = path.Substring(4);
                                    }
                                    TTrace.Debug.Send(String.Format("Path: {0} - folder: {1} - Type: {2}", path, foldername, friendlyname));

                                    // Desktop and drive roots only go into TopFolders; the four
                                    // named types are also kept in their own Device2 properties.
                                    switch (csidl)
                                    {
                                        case "16384":
                                            break;
                                        case "16389":
                                            vm2.Device2.DocumentsFolder = rootfolder;
                                            break;
                                        case "16397":
                                            vm2.Device2.MusicFolder = rootfolder;
                                            break;
                                        case "16423":
                                            vm2.Device2.PicturesFolder = rootfolder;
                                            break;
                                        case "16398":
                                            vm2.Device2.VideoFolder = rootfolder;
                                            break;
                                        default:
                                            break;
                                    }
                                    vm2.Device2.TopFolders.Add(rootfolder);
                                }
                            }
                        }

                    }
                    // The Other root has an empty FolderRoot and is appended after all listed
                    // roots, so it is always last in TopFolders.
                    FolderModel otherRoot = new FolderModel();
                    otherRoot.FolderName = "[" + LanguageDictionary.Current.Translate<string>("14", "Text") + "]";
                    otherRoot.FolderRoot = "";
                    otherRoot.FolderType = FolderModel.FolderTypes.Other;
                    otherRoot.bIsRoot = true;
                    otherRoot.IsLocal = false;
                    otherRoot.ConnectionID = id;
                    vm2.Device2.TopFolders.Add(otherRoot);
                    vm2.Device2.ConnectionID = id;
                    vm2.Device2.OtherFolder = otherRoot;
                }
            }
            catch (Exception e)
            {
                TTrace.Error.Send(String.Format("Unexpected exception listing: {0}, {1}", "*", e.Message));

            }


            // Reset the secondary root directory list
            // Switch to page 2
            Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    // Init runs on the UI thread after the roots are added, whether or not the
                    // listing succeeded.
                    vm2.Init();
                }
                catch (Exception e)
                {
                    TTrace.Error.Send(String.Format("Exception with page2: {0}", e.Message));
                }
            }));



        }


        /// <summary>
        /// Maps a ProgressCallback status to a translated message. Each listed code has its own
        /// dictionary key, 154 through 177 in the order shown. For example, 5 gives key 156 and -1
        /// gives key 177, while an unlisted code such as 42 gives the text of key 178 followed by
        /// 42.
        /// </summary>
        private string ErrorToText(int error)
        {
            string val;
            switch (error)
            {
                case 2:
                    val = "154";
                    break;
                case 3:
                    val = "155";
                    break;
                case 5:
                    val = "156";
                    break;
                case 8:
                    val = "157";
                    break;
                case 18:
                    val = "158";
                    break;
                case 21:
                    val = "159";
                    break;
                case 31:
                    val = "160";
                    break;
                case 32:
                    val = "161";
                    break;
                case 80:
                    val = "162";
                    break;
                case 87:
                    val = "163";
                    break;
                case 112:
                    val = "164";
                    break;
                case 121:
                    val = "165";
                    break;
                case 170:
                    val = "166";
                    break;
                case 183:
                    val = "167";
                    break;
                case 997:
                    val = "168";
                    break;
                case 1223:
                    val = "169";
                    break;
                case 1244:
                    val = "170";
                    break;
                case 10057:
                    val = "171";
                    break;
                case -2146893045:
                    val = "172";
                    break;
                case -5:
                    val = "173";
                    break;
                case -4:
                    val = "174";
                    break;
                case -3:
                    val = "175";
                    break;
                case -2:
                    val = "176";
                    break;
                case -1:
                    val = "177";
                    break;
                default:
                    return LanguageDictionary.Current.Translate<string>("178", "Text") + error.ToString();
            }
            return LanguageDictionary.Current.Translate<string>(val, "Text");
        }

        /// <summary>
        /// Set by GoCancel, cleared by GoBack, and read on every ProgressCallback.
        /// </summary>
        private bool _bCancelTransfer;

        /// <summary>
        /// Called by the library for each transfer event. Only outgoing (positive) ids are turned
        /// into mediator messages and error entries. Every call, incoming ones included, returns
        /// CancelAllTransfers while the cancel flag is set and ContinueOperation otherwise.
        /// </summary>
        public CallbackReturn ProgressCallback(int connectionID, UltrasyncProgress _event, string path, int iFileIndex, ulong bytes, int status, bool bRemote)
        {




            TTrace.Debug.Send(String.Format("ProgressCallback: {0}, {1}, {2}, {3}, {4}", connectionID, _event, path, bytes, status));
            if (connectionID > 0)
            {

                IServiceLocator serviceLocator = ServiceLocator.Default;
                IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                // Relies on the enum order: only events at or after ReceivingFile are forwarded,
                // and only while page 3's view model exists with a non-null ToFiles.
                if (_event >= UltrasyncProgress.ReceivingFile)
                {

                    if (vm3 != null && vm3.ToFiles != null)
                    {
                        if (_event == UltrasyncProgress.SendingFile || _event == UltrasyncProgress.FileSent)
                        {
                            // Sent files inside the library's own work folder are skipped. Each
                            // message name is S or R plus the file path and carries the byte
                            // count; for example, sending C:\a.txt with 1024 bytes sends 1024
                            // under the name SC:\a.txt.
                            if (path.StartsWith(_ultraSyncPath) == false)
                            {
                                string msg = "S" + path;
                                messageMediator.SendMessage(bytes, msg);
                                if (_event == UltrasyncProgress.FileSent)
                                {
                                    messageMediator.SendMessage(0, "FileSent");
                                }
                            }
                        }
                        else if (_event == UltrasyncProgress.ReceivingFile || _event == UltrasyncProgress.FileReceiveStatus)
                        {
                            // Received files are not filtered by the work folder.
                            string msg = "R" + path;
                            messageMediator.SendMessage(bytes, msg);
                            if (_event == UltrasyncProgress.FileReceiveStatus)
                            {
                                messageMediator.SendMessage(0, "FileReceived");
                            }
                        }
                        else if (_event == UltrasyncProgress.FileDeleteStatus)
                        {
                            // This must be done after file in view will have been deleted
                            messageMediator.SendMessage(0, "FileDeleted");
                        }
                        else if (_event == UltrasyncProgress.FileMoveStatus)
                        {
                            // This must be done after file in view will have been renamed
                            messageMediator.SendMessage(0, "FileRenamed");
                        }
                    }
                }


                if (_event == UltrasyncProgress.LsRunningTotals && connectionID > 0)
                {
                    // bytes: total number of bytes of files
                    // status: total number of folders
                    // iFileIndex: total number of files
                    messageMediator.SendMessage(bytes, "RemoteSize");
                    messageMediator.SendMessage(status, "RemoteFolders");
                    messageMediator.SendMessage(iFileIndex, "RemoteFiles");

                }


                // Status 0 and 1 count as success; any other value that comes with a path is
                // recorded as a failed file. The entry is built on this thread, but the counter
                // and list are changed through a blocking Dispatcher.Invoke, with vm3 re-read from
                // the page first.
                if (status < 0 || status > 1)
                {
                    if (connectionID > 0 && path != null)
                    {

                        FileInErrorModel fiem = new FileInErrorModel();
                        fiem.FileName = System.IO.Path.GetFileName(path);
                        fiem.FilePath = path;
                        fiem.Error = ErrorToText(status);

                        Dispatcher.Invoke((Action)(() =>
                        {
                            try
                            {
                                vm3 = Page3.ViewModel as SyncViewModel;
                                if (vm3 != null)
                                {
                                    vm3.Errors++;

                                }
                                _ErrorListModel.FilesInError.Add(fiem);
                            }
                            catch (Exception e)
                            {
                                TTrace.Error.Send(String.Format("Error adding error file: {0}", e.Message));
                            }
                        }));
                    }
                }
            }



            if (_bCancelTransfer)
            {
                return CallbackReturn.CancelAllTransfers;
            }
            return CallbackReturn.ContinueOperation;
        }

        /// <summary>
        /// Stores where the library wrote a preview for an incoming connection. Outgoing ids, and
        /// ids without an entry, are ignored.
        /// </summary>
        public void PreviewReady(int connectionID, string filepath)
        {
            if (connectionID < 0)
            {
                lock (incomingConnectionLock)
                {
                    if (incomingConnections.ContainsKey(connectionID))
                    {
                        incomingConnections[connectionID].PreviewPath = filepath;
                        TTrace.Debug.Send(String.Format("Connection {0}: preview ready at {1}", connectionID, filepath));
                    }
                }
            }
        }

        /// <summary>
        /// Stores where the library wrote the error file for an incoming connection. Outgoing ids,
        /// and ids without an entry, are ignored.
        /// </summary>
        public void ErrorsReady(int connectionID, string filepath)
        {
            if (connectionID < 0)
            {
                lock (incomingConnectionLock)
                {
                    if (incomingConnections.ContainsKey(connectionID))
                    {
                        incomingConnections[connectionID].ErrorsPath = filepath;
                        TTrace.Debug.Send(String.Format("Connection {0}: errors ready at {1}", connectionID, filepath));
                    }
                }
            }
        }

        /// <summary>
        /// Only logs the status and always returns false to the library.
        /// </summary>
        public bool TransferStatus(int connectionID, int status)
        {
            TTrace.Debug.Send(String.Format("Transfer status: connection {0}, status {1}", connectionID, status));
            return false;
        }

        /// <summary>
        /// Only logs. The wizard's completion handling runs through the TransferComplete and
        /// CheckForErrors messages.
        /// </summary>
        public void SyncComplete(int connectionID)
        {
            TTrace.Debug.Send(String.Format("Sync is complete on connection {0}", connectionID));
        }

        /// <summary>
        /// Returns one fixed record with both flags true: 0, the integer value of Resolution.Last,
        /// 1, 1 and a closing semicolon. A false flag would put 0 in its place.
        /// </summary>
        public string RequestConflictResolutions(int connectionID)
        {
            bool bCreateMissing = true;
            bool bDeleteMissing = true;

            string data = String.Format("{0}," + (int)Resolution.Last + ",{1},{2};", 0, bCreateMissing ? 1 : 0, bDeleteMissing ? 1 : 0);

            TTrace.Debug.Send(String.Format("GetConflictResolutions returning: {0}", data));
            return data;
        }
        #endregion

        /// <summary>
        /// Incoming connections by id, including outgoing ones kept as Waiting for Poll. Every
        /// access shown happens under incomingConnectionLock.
        /// </summary>
        private Dictionary<int, IncomingConnection> incomingConnections;
        private object incomingConnectionLock;
        /// <summary>
        /// While true, UltrasyncConnected refuses incoming connections through ret.
        /// </summary>
        private bool bIgnoreIncomingConnection;
        /// <summary>
        /// Set on the first activation so that OnActivated runs its one-time checks only once.
        /// </summary>
        private bool init;

        private void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// While the first flyout is open, any click in the window sends CloseFlyout about 200 ms
        /// later. The worker's completion runs on the UI thread, where the message reaches
        /// OnCloseFlyout after the click itself has been handled.
        /// </summary>
        private void MetroWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Flyouts[0].IsOpen)
            {
                BackgroundWorker bk = new BackgroundWorker();
                bk.DoWork += ((bgsender, bge) =>
                {
                    Thread.Sleep(200);
                });
                bk.RunWorkerCompleted += ((bgsender, bge) =>
                {
                    IServiceLocator serviceLocator = ServiceLocator.Default;
                    IMessageMediator messageMediator = serviceLocator.ResolveType<IMessageMediator>();
                    messageMediator.SendMessage(0, "CloseFlyout");
                    
                });
                bk.RunWorkerAsync();
            }
            
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Saves the user settings on close, including the registration name and email stored
            // earlier.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Record for one incoming connection: the library connection, which
        /// UltrasyncConnectProgress detaches on disconnect, and the preview and error file paths
        /// set by PreviewReady and ErrorsReady.
        /// </summary>
        private class IncomingConnection
        {
            public ultrasyncConnection Connection;
            public string PreviewPath;
            public string ErrorsPath;
        }
    }
}
