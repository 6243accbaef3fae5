/*
 * Handles the main window's startup sign-in, its periodic timer work, microphone presence checks
 * and Google contact import. Window_Loaded reads the Windows user principal name and asks
 * SamlHelper whether its domain uses single sign-on. ID 1 goes through LoginToAzure and ID 2
 * through LoginToGoogle, and either one leaves an access token in AuthResult. That token is sent
 * through MilelixLogin.SendLogin, and on success SaveLoginSettings copies the returned SIP
 * credentials into the settings view and saves them. TimerTick refreshes call durations and volume
 * meters on each tick, and MicrophoneCheckDevice switches the mute controls and user status when
 * microphones disappear or come back. ProvideContactGoogle pages through Google contacts into
 * SpeedDialObserv using the PeopleService that LoginToGoogle creates.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using DradaTra.Helpers;
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.ComponentModel;
using Google.Apis.People.v1;
using DradaTra.SpeedDialsResources;
using System.Collections.ObjectModel;
using Google.Apis.Auth.OAuth2;
using Google.Apis.People.v1.Data;
using Google.Apis.Services;
using Microsoft.Identity.Client;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Application = System.Windows.Application;

namespace DradaTra
{
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Moves the UI between a no-microphone state and a normal state. The no-mic branch can run
        /// on every check, but the restore branch only runs once after MicrophoneAlert was set,
        /// because it clears that flag.
        /// </summary>
        private void MicrophoneCheckDevice()
        {
            try
            {
                if (sipController.MicrophoneDevices().Count == 0)
                {
                    MicrophoneAlert = true;
                    // When not connected, only MicrophoneAlert is raised. The balloon, the hidden
                    // mute button and the forced "Log out" status are applied only while
                    // Connected.Value is true.
                    if (Connected.Value == false) return;
                    MilelixLogger.LOGGER.Trace("SOFTLOG MicrophoneCheckDevice: Connected.Value = false");

                    // MicrophoneAlertCount is incremented and never reset here, so the balloon
                    // appears at most once per run no matter how often the microphone disappears.
                    if (MicrophoneAlertCount < 1)
                    {
                        MicrophoneAlertCount++;
                            tray.ShowBalloon("Please connect any microphone device.", "You're not connected to Milelix", 5000, System.Windows.Forms.ToolTipIcon.Error);
                    }
                    MuteBtn.Visibility = Visibility.Hidden;
                    MuteNoMicImgVisibility.Value = Visibility.Visible;
                    StatusCheckFrequency = 5;

                    // -1 marks "no microphone" and is turned back into 0 when a device returns. A
                    // line that is in a call (1) is left untouched.
                    if (CurrentLineInCall.Value == 0)
                    {
                        CurrentLineInCall.Value = -1;
                    }

                    // The current status is remembered only when LastStatus is empty, so repeated
                    // checks without a microphone don't overwrite it with "Log out".
                    if (string.IsNullOrEmpty(LastStatus))
                    {
                        LastStatus = Convert.ToString(UserStatusCombo.SelectedValue);
                        UserStatusCombo.SelectedValue = "Log out";
                    }

                }
                else
                {
                    // Connected is set whenever a microphone exists and HasConnection succeeds,
                    // even if no alert was raised before.
                    if (HasConnection())
                    {
                        MilelixLogger.LOGGER.Info("MicrophoneCheckDevice: Connected.Value = true");
                        Connected.Value = true;
                    }
                    if (MicrophoneAlert)
                    {
                        MicrophoneAlert = false;
                        trayConnectedAlert = true;
                        MuteBtn.Visibility = Visibility.Visible;
                        MuteNoMicImgVisibility.Value = Visibility.Collapsed;
                        StatusCheckFrequency = 5;

                        if (CurrentLineInCall.Value == -1)
                        {
                            CurrentLineInCall.Value = 0;
                        }

                        if (!string.IsNullOrEmpty(LastStatus))
                        {
                            foreach (var itemInstance in UserStatusCombo.Items)
                            {
                                // Convert.ToInt32 throws if an item's DataContext is not numeric.
                                // The outer catch then logs the error and leaves the selection
                                // unchanged.
                                if (Convert.ToInt32(((dynamic)itemInstance).DataContext) == Properties.Settings.Default.DefaultUserLoginStatus)
                                {
                                    UserStatusCombo.SelectedItem = itemInstance;
                                    LastStatus = "";
                                    break;
                                }
                            }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("SOFTLOG Got MicrophoneCheckDevice exception.", ex);
            }
        }
        /// <summary>
        /// Runs the statistics update first, then either refreshes the active-call displays or
        /// resets the idle-state UI. DoStatusCheck runs at the end of every tick in both branches.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            TimerTickStatistics();

            if (ActiveCalls != null && ActiveCalls.Any())
            {
                try
                {
                    // Finds every Label in the CallsData visual tree. Only those named "Calltime"
                    // are updated, and their DataContext holds the call's SessionID as text.
                    List<Label> stats = FindVisualChildren<Label>(this.CallsData).ToList();
                    foreach (Label tb in stats)
                    {
                        if (tb.Name == "Calltime")
                        {
                            this.Dispatcher.Invoke(() => { 
                                try
                                {
                                    // First() throws when no active call has this SessionID, for
                                    // example a label left over from a call that just ended. The
                                    // inner catch logs that and the remaining labels still get
                                    // updated.
                                    string calltime = sipController.activeCallsList.Where(x => x.SessionID == Int32.Parse(tb.DataContext.ToString())).First().HumanCallTime;
                                    tb.Content = calltime;
                                    sipController.activeCallsList.Where(x => x.SessionID == Int32.Parse(tb.DataContext.ToString())).First().HumanCallTime = calltime;
                                    // CallTimeNotify ends up holding the duration of the last
                                    // label processed in this tick.
                                    CallTimeNotify.Value = tb.Content;
                                }
                                catch(Exception ex)
                                {
                                    MilelixLogger.LOGGER.ErrorException("Failed update Calltime", ex);
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got TimerTick exception.", ex);
                }


                foreach (ActiveCall ac in ActiveCalls)
                {
                    // Only calls that are talking or on hold are marked for a time refresh.
                    // Ringing or other states keep their current text.
                    if (ac.State == CALL_STATES.talking || ac.State == CALL_STATES.hold)
                        ac.HumanCallTime = "update";
                }

                // The volume meter timer runs only while calls exist. The else branch stops it and
                // zeroes both meters.
                if (!timerVolumeLevel.IsEnabled)
                    timerVolumeLevel.Start();

            }
            else
            {
                try
                {
                    if (TranGrid.Visibility == Visibility.Visible) 
                        TranGrid.Visibility = Visibility.Collapsed;
                    if (timerVolumeLevel.IsEnabled)
                    {
                        timerVolumeLevel.Stop();
                        UpdateMicLevel(0);
                        UpdateSpeakerLevel(0);
                    }

                    // When no calls remain, an in-call line (1) goes back to 0. A no-microphone
                    // marker (-1) is kept.
                    if (CurrentLineInCall.Value == 1)
                    {
                        CurrentLineInCall.Value = 0;
                    }

                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got TimerTick2 exception.", ex);
                }
            }
            DoStatusCheck();
        }
        /// <summary>
        /// Lets the user drag the borderless window from any point. DragMove throws when the left
        /// button is no longer pressed, and that exception is logged instead of propagating.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                DragMove();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got OnMouseLeftButtonDown exception.", ex);
            }
        }
        /// <summary>
        /// Toggles the settings panel. Any of the contacts, speed-dial or history panels that is
        /// open (width above 0) is slid closed, and op, currentGrid and currentWidth are set so
        /// SlideOutGrid can open SettingsGrid at 836. The sender and event arguments are not used,
        /// so SaveLoginSettings calls this with nulls.
        /// </summary>
        public void Settings_Button_Clicked(
            object sender, 
            RoutedEventArgs e)
        {
            // op is cleared first, so a delegate left from an earlier click is dropped when no
            // other panel is open.
            op = null;

            if (ContactsGrid.Width > 0 )
            {
                currentWidth = 836;
                currentGrid = SettingsGrid;
                op = new OpenClose(SlideOutGrid);

                ContactsAreShown.Value = false;
                SlideInGrid(ContactsGrid, false);
            }
            if (SpeedDialGrid.Width > 0)
            {
                currentWidth = 836;
                currentGrid = SettingsGrid;
                op = new OpenClose(SlideOutGrid);

                SpeedDialTab.Value = false;
                SlideInGrid(SpeedDialGrid, false);
            }
            if (HistoryGrid.Width > 0)
            {
                currentWidth = 836;
                currentGrid = SettingsGrid;
                op = new OpenClose(SlideOutGrid);

                HistoryIsShown.Value = false;
                SlideInGrid(HistoryGrid, false);

            }
            


                // The settings grid is toggled on its own width. It closes if it is already open
                // and otherwise slides out to 836.
                if (SettingsGrid.Width > 0)
            {
                SlideInGrid(SettingsGrid, false);
            }
            else
            {
                SlideOutGrid(SettingsGrid, 836);
            }

            MainFocus();
        }

        /// <summary>
        /// Startup sequence: set up history and collection hooks, check the stored Milelix tokens,
        /// attempt single sign-on or the regular login, connect SIP, then set up the labels,
        /// microphone state, speaker slider and speed dials.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ID -1 means "no single sign-on domain". It stays -1 when no domain is derived from
            // the user name.
            var response = new ResponseSAML { ID = -1 };
            var vcLogin = new MilelixLogin();
            // This first instance only forwards the record button event. A new instance replaces
            // it if the SSO login path runs.
            vcLogin.StartRecButton += ((MainWindowView)Application.Current.MainWindow).RecordButtonEvent;
            string environmentUsername = "";

            try
            {
                // UserPrincipal.Current throws outside a domain context. The name then stays empty
                // and is still passed to the domain lookup and the login calls.
                environmentUsername = UserPrincipal.Current.UserPrincipalName;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SOFTLOG: UserPrincipalName Error: " + ex.Message);
            }

            MilelixLogger.LOGGER.Info("SOFTLOG enviroment user - " + environmentUsername + " , try to login to Softphone");

            bool firstEntry = false;

            Process thisProc = Process.GetCurrentProcess();
            List<Process> procList = Process.GetProcesses().Where(p => p.ProcessName == thisProc.ProcessName).ToList();

            ((System.Collections.Specialized.INotifyCollectionChanged)IncomingCallsData.Items).CollectionChanged += IncomingCallsDataChanged;

            callHistoryController.InitializeHistory();

            // The history view is sorted by CallStart descending, so the newest call comes first.
            _CallHistoryView = (CollectionView)CollectionViewSource.GetDefaultView(CallHistoryList.ItemsSource);

            _CallHistoryView.SortDescriptions.Add(new SortDescription("CallStart", ListSortDirection.Descending));

            string domain = SamlHelper.GetDomain(environmentUsername);

            if(!string.IsNullOrEmpty(domain))
            {
                response =  SamlHelper.IsSamlDomain(domain);
            }

            if (!IsLogOut)
            {
                var db = new DradaTra.SQLite.DB();
                var setting = db.LoadSettingFromDb();
                MilelixLoginTokenInfo = new MilelixLoginTokenInfo(setting.VcToken, setting.VcTokenExpiry, setting.VcRefreshToken, setting.VcRefreshTokenExpiry);

                // Hours left until expiry, rounded. An empty value becomes DateTime.MinValue,
                // which gives a large negative number. Example: 1h20m left gives 1.33, which
                // rounds to 1 and counts as expired; 1h40m gives 1.67, which rounds to 2 and
                // counts as valid.
                double tokenExpiryVariance = Math.Round((string.IsNullOrEmpty(MilelixLoginTokenInfo.TokenExpiry) ? DateTime.MinValue : Convert.ToDateTime(MilelixLoginTokenInfo.TokenExpiry)).Subtract(DateTime.Now).TotalHours);
                double refreshTokenExpiryVariance = Math.Round((string.IsNullOrEmpty(MilelixLoginTokenInfo.RefreshTokenExpiry) ? DateTime.MinValue : Convert.ToDateTime(MilelixLoginTokenInfo.RefreshTokenExpiry)).Subtract(DateTime.Now).TotalHours);
                                                              
                if (tokenExpiryVariance <= 1)
                {
                    // Logout(false) is called only when both the token and the refresh token are
                    // within about an hour of expiry. A valid refresh token alone keeps the
                    // session.
                    if (refreshTokenExpiryVariance <= 1)
                    {
                        MilelixLogger.LOGGER.Info("Token and RefreshToken is expired - need to login in order to get new ones");
                        Logout(false);
                    }                        
                }
            }

            if (!(response.ID == -1))
            {
                string softphoneUsername = environmentUsername;

                MilelixLogger.LOGGER.Info("Active Directory user - " + softphoneUsername + " try login Softphone");


                if (response.ID == 1)
                {
                    // LoginToAzure catches MSAL errors itself. Google errors are caught here, so a
                    // failed Google login doesn't stop the rest of the startup.
                    await LoginToAzure();
                }
                else if (response.ID == 2)
                {
                    try
                    {
                        await LoginToGoogle();
                    }
                    catch (Exception ex)
                    {
                        MilelixLogger.LOGGER.ErrorException("Window_Loaded exception", ex);
                    }
                }

                if (((MainWindowView)Application.Current.MainWindow).AuthResult != null)
                {
                    vcLogin = new MilelixLogin();
                    vcLogin.LoginStatusChangeEvent += ((MainWindowView)Application.Current.MainWindow).LoginStatusChangeEventHandler;
                    vcLogin.StartRecButton += ((MainWindowView)Application.Current.MainWindow).RecordButtonEvent;
                    // The SSO login sends an empty password and extension together with the token
                    // and the provider ID. A return value of 0 means success.
                    int loginFlag = vcLogin.SendLogin(softphoneUsername, string.Empty, string.Empty, AuthResult,response.ID);

                    if (loginFlag == 0)
                    {
                        MilelixLogger.LOGGER.Info("Active Directory user - " + softphoneUsername + " logon successfully to Softphone");
                        ((MainWindowView)Application.Current.MainWindow).Visibility = Visibility.Visible;
                        ((MainWindowView)Application.Current.MainWindow).LoadUserStatusCombo();
                        SaveLoginSettings(vcLogin, firstEntry);
                    }
                }
            }
            else
            {
                // With no SSO domain, the regular Milelix login is reloaded instead.
                ReLoadMilelixLogin();
            }
                

            // SIP connects on both login paths. Status 400 opens the settings window for the
            // current user.
            int connectSipStatus = sipController.ConnectSip();
            if (connectSipStatus == 400)
            {
                MilelixLogger.LOGGER.Trace("Window_Loaded ConnectSipStatus 400 LoadSettingWindow ");
                LoadSettingWindow(false, environmentUsername);
            }

            sipController.IncomingCallEvent += sipController_IncomingCallEvent;

            HistoryIsShown.Value = false;
            ContactsAreShown.Value = false;
            FilterSpeedDialAreShown.Value = false;
            SpeedDialTab.Value = false;
            AllSpeedDialAreShown.Value = false;

            // A stored MilelixUserName counts as logged in. Without one, the timers start and the
            // login page is shown.
            if (DradaTra.Properties.Settings.Default.MilelixUserName.Length > 0)
            {
                ConnectedUserLabel.Content = DradaTra.Properties.Settings.Default.MilelixUserName;
                ConnectedUserLabelNeedToUpdate = false;
            }
            else
            {
                StartTimers();
                ConnectedUserLabel.Content = "Not Login";
                settings.ShowLoginPage();
            }
            MicrophoneCheckDevice();
            LoadSliderSpeaker();


            if (DradaTra.Properties.Settings.Default.MilelixUserName.Length > 0)
            {
                // Speed dials load only for a logged-in user, but the list is bound to
                // SpeedDialSearch either way.
                LoadSpeedDials();
            }

            SpeedDialList.ItemsSource = SpeedDialSearch;
            _IsFirstLoaded = false;
            MainFocus();

        }

        /// <summary>
        /// Copies the extension credentials and server from a successful login into the settings
        /// view, opens the settings panel and saves. It then reloads the status list and starts the
        /// realtime listeners.
        /// </summary>
        private void SaveLoginSettings(MilelixLogin vcLogin, bool firstEntry)
        {
            try
            {
                Settings_Button_Clicked(null, null);
                settings.MilelixSocketInfoLabel = SocketStatus;
                settings.SipUserText = vcLogin.ExtensionUsername;
                settings.SipPassword = vcLogin.ExtensionPassword;
                settings.ServerAddress = vcLogin.ServerIP;
                // SRTP selects TLS transport with forced encryption. Otherwise UDP with no
                // encryption is used.
                if (vcLogin.IsSRtp)
                {
                    settings.SettingsView.ProtocolComboBox.SelectedValue = "TLS";
                    settings.SettingsView.EncryptionComboBox.SelectedValue = "Force";
                }
                else
                {
                    settings.SettingsView.ProtocolComboBox.SelectedValue = "UDP";
                    settings.SettingsView.EncryptionComboBox.SelectedValue = "No";
                }
                settings.SaveButtonClick(true);
                ((MainWindowView)Application.Current.MainWindow).LoadUserStatusCombo();
                StartRealtimeListeners();

            }
            catch (Exception ex)
            {
                // Failures are logged at Info level with the stored user name and the full
                // exception text, and are not rethrown.
                MilelixLogger.LOGGER.Info("SOFTLOG: SaveLoginSettings - username = " + DradaTra.Properties.Settings.Default.MilelixUserName + "  error = " + ex?.ToString());
            }
        }
        /// <summary>
        /// Gets an Azure access token into AuthResult, first silently from the MSAL cache and then
        /// interactively with an account picker if the user has to act. AuthResultLoginID 1 marks
        /// the token as Azure.
        /// </summary>
        public async Task LoginToAzure()
        {// Signing in users in the application
        IPublicClientApplication app = App.PublicClientApp;

            var accounts = app.GetAccountsAsync();

            // The first cached account may be null. In that case the silent request raises
            // MsalUiRequiredException and the flow goes to the interactive branch.
            IAccount firstAccount = accounts.Result.FirstOrDefault();

  

            AuthenticationResult authResultLocal;
            try
            {
                authResultLocal = await app.AcquireTokenSilent(scopes, firstAccount).ExecuteAsync();

                // A cached token that has already expired is refreshed from the service once
                // before it is used.
                if (authResultLocal.ExpiresOn.LocalDateTime <= System.DateTime.Now)
                {
                    authResultLocal = await app.AcquireTokenSilent(scopes, firstAccount).WithForceRefresh(true).ExecuteAsync();
                }

                AuthResult = authResultLocal.AccessToken;
                AuthResultLoginID = 1;
            }
            catch (MsalUiRequiredException ex)
            {
                System.Diagnostics.Debug.WriteLine("MsalUiRequiredException: " + ex.Message);
                MilelixLogger.LOGGER.ErrorException("LoginToAzure exception", ex);
                try
                {
                    // The interactive sign-in shows the account picker even when a cached account
                    // exists. If this also fails, AuthResult keeps its earlier value.
                    authResultLocal = await app.AcquireTokenInteractive(scopes)
                        .WithAccount(accounts.Result.FirstOrDefault()).WithPrompt(Prompt.SelectAccount)
                        .ExecuteAsync();

                    AuthResult = authResultLocal.AccessToken;
                    AuthResultLoginID = 1;
                }
                catch (MsalException msalex)
                {
                    MilelixLogger.LOGGER.ErrorException("LoginToAzure exception", msalex);

                }
            }
            catch (MsalException ex)
            {
                // A service or network failure of the silent request leaves AuthResult as it was.
                MilelixLogger.LOGGER.ErrorException("LoginToAzure exception", ex);
            }
        }
        /// <summary>
        /// Authorizes the Google user through a file token store under the user's Personal folder,
        /// refreshes an expired token, and stores it in AuthResult with AuthResultLoginID 2. It
        /// also creates the PeopleService that ProvideContactGoogle uses.
        /// </summary>
        public async Task LoginToGoogle()
        {
            string credPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            credPath = System.IO.Path.Combine(credPath, ".credentials/people-dotnet-quickstart");

            // With no stored token, AuthorizeAsync runs the browser consent flow. The true
            // argument makes credPath a full path rather than one relative to the application data
            // folder.
            credentialGoogle = await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, Scopes, "user", System.Threading.CancellationToken.None, new Google.Apis.Util.Store.FileDataStore(credPath, true), null);
            if (credentialGoogle.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
            {
                await credentialGoogle.RefreshTokenAsync(System.Threading.CancellationToken.None);
            }
             
            AuthResult = credentialGoogle.Token.AccessToken;
            AuthResultLoginID = 2;

            // Create Google People API service.
            peopleServiceGoogle = new PeopleService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credentialGoogle,
                ApplicationName = ApplicationName,
            });
        }
        /// <summary>
        /// Drops the PeopleService, deletes the cached Google token files and then revokes the
        /// token. SignOutGoogle must build the same path as LoginToGoogle.
        /// </summary>
        public void SignOutGoogle()
        {
            peopleServiceGoogle = null;
            string credPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            credPath = System.IO.Path.Combine(credPath, ".credentials/people-dotnet-quickstart");
            // A missing folder makes GetFiles throw. The finally still attempts the revoke, and
            // the exception then propagates to the caller.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(credPath);

                foreach (FileInfo fi in dir.GetFiles())
                {
                    fi.Delete();
                }
            }
            finally
            {
                try
                {
                    // The revoke task is not awaited. This try only catches exceptions raised
                    // before the task is returned, such as when credentialGoogle is null.
                    var t = credentialGoogle.RevokeTokenAsync(System.Threading.CancellationToken.None);
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("SignOutGoogle exception", ex);
                }
            }
        }

        /// <summary>
        /// Adds one page of Google connections to SpeedDialObserv and recurses with NextPageToken,
        /// so recursion depth equals the page count. A null pageToken requests the first page.
        /// </summary>
        public void ProvideContactGoogle(PeopleService service, string pageToken = null)
        {
            // Define parameters of request.
            PeopleResource.ConnectionsResource.ListRequest peopleRequest = service.People.Connections.List("people/me");
            // Limits the response to the fields that the speed-dial item below reads.
            peopleRequest.RequestMaskIncludeField = "person.names,person.emailAddresses,person.phoneNumbers,person.organizations";

            if (pageToken != null)
            {
                peopleRequest.PageToken = pageToken;
            }

            // Request data
            var connectionsResponse = peopleRequest.Execute();

            // An empty page changes neither the total nor the GoogleCount label.
            if (connectionsResponse != null && connectionsResponse.Connections != null && connectionsResponse.Connections.Count > 0)
            {
                int personCounter = 0;
                foreach (var person in connectionsResponse.Connections)
                {
                    // Only people with a non-empty first display name and at least one phone
                    // number become entries.
                    if (person.Names != null && person.Names[0].DisplayName != "" && person.PhoneNumbers != null)
                    {
                        ObservableCollection<string> numbers = new ObservableCollection<string>();
                        string number = string.Empty;

                        // Walks the phone numbers from last to first, so the numbers collection is
                        // in reverse order. number is cleared after each add except index 0, so it
                        // ends up holding the first phone. Example: [A, B] gives numbers [B, A]
                        // and number A.
                        for (int i = person.PhoneNumbers.Count - 1; i >= 0; i--)
                        {
                            PhoneNumber phone = person.PhoneNumbers[i];
                            // The canonical form is preferred and the raw value is the fallback.
                            // When both are missing, a null number is added.
                            number = phone.CanonicalForm ?? phone.Value;
                    
                            if (!string.IsNullOrEmpty(number))
                            {
                                // Removes every match of _RegexPatternDialInput from the number.
                                number = Regex.Replace(number, _RegexPatternDialInput, "");
                            }
                            numbers.Add(number);
                            if (i != 0)
                                number = string.Empty;
                        }
     
                        var speedDialItem = new SpeedDialItem()
                        {
                            Name = person.Names[0].DisplayName,
                            Number = number,
                            PhoneNumber = number,
                            Type = SPEED_CALL_TYPE.Google,
                            Image = "Resources/Icons/Personal_icon.png",
                            ImageContact = "Resources/Icons/google_icon_contact.png",
                            JobTitle = person.Organizations?.FirstOrDefault()?.Title,
                            Email = person.EmailAddresses?.FirstOrDefault()?.Value,
                            PhoneNumbers = numbers
                        };

                        SpeedDialObserv.Add(speedDialItem);
                        personCounter++;
                    }

                } // end of foreach
                // A running total across all pages, so each recursive call adds its own count.
                _googleSummaryContacts += personCounter;

                // Request next page.
                if (connectionsResponse.NextPageToken != null)
                {
                    ProvideContactGoogle(service, connectionsResponse.NextPageToken);
                }

                // Runs after the recursion returns, so every page writes the final total from all
                // pages to the label.
                GoogleCount.Value = "Google(" + _googleSummaryContacts.ToString() + ")";
            }

        }

    }



}
