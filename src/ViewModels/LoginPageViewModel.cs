/*
 * Drives the login screen. It reads the typed username and the password box, chooses between a
 * credential login and a single sign-on path, and on success hands the returned extension details
 * to the settings view model and brings up the main window. A username typed without a password is
 * checked by email domain, which selects Azure (ID 1) or Google (ID 2) sign-in; GoogleLogin and
 * LoginMicrosoft start those paths directly. Each path builds a MilelixLogin, wires its status and
 * record events to the main window, and treats a SendLogin result of 0 as success. OnLoaded must
 * run before LoginClick, which reads the password from the stored view.
 */
using Caliburn.Micro;
using DradaTra.Helpers;
using DradaTra.HelpWindows;
using DradaTra.Views;
using System;
using System.Windows;
using MilelixRealtimeAPI;
using DradaTra.Properties;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = DradaTra.HelpWindows.MessageBoxImage;

namespace DradaTra.ViewModels
{
    class LoginPageViewModel : Screen
    {
        #region Variables

        private SettingsViewModel _settingsViewModel;
        /// <summary>
        /// Despite the field name, this holds the main window itself; other members reach the main
        /// window through Application.Current.MainWindow instead.
        /// </summary>
        private MainWindowView _mainWindowViewModel;
        private LoginPageView _loginPageView;

        #endregion Variables

        #region Binding Properties

        /// <summary>
        /// Bound to the username box and preset to placeholder text by the constructor.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Holds only placeholder text; LoginClick reads the real password from the view's
        /// PasswordBox.
        /// </summary>
        public string Password { get; set; }

        private bool _IsVisibleLoginsButton;
        public bool IsVisibleLoginsButton
        {
            get => _IsVisibleLoginsButton;
            set
            {
                _IsVisibleLoginsButton = value;
                NotifyOfPropertyChange(() => IsVisibleLoginsButton);
            }
        }

        #endregion Binding Properties

        public LoginPageViewModel(SettingsViewModel settingsViewModel, MainWindowView mainWindowViewModel)
        {
            _settingsViewModel = settingsViewModel;
            _mainWindowViewModel = mainWindowViewModel;
            Login = "Enter your username / Email";
            Password = "*************";
            // The single sign-on buttons are hidden when the SoftphoneHideSSO setting is true.
            IsVisibleLoginsButton = !Properties.Settings.Default.SoftphoneHideSSO;
        }

        public async void LoginClick()
        {
            var vcUser = Login;
            var vcPass = _loginPageView.PasswordBox.Password;
            // Starts as failure (-1), so a single sign-on attempt that yields no AuthResult
            // reaches the error branch without SendLogin ever running.
            var loginFlag = -1;

            // Only the case where both fields are empty is rejected here. An empty username with a
            // password falls through to the credential login.
            if (vcUser == "" && vcPass == "")
            {
                AlertBox.Show("Attention", "Please enter the User name and Password for your milelix user ", MessageBoxType.Warning, MessageBoxImage.Warning);
                return;
            }

            // ID -1 means credential login. It changes only when a username is entered without a
            // password and the domain lookup returns another ID.
            var response = new ResponseSAML() { ID = -1 };

            if (vcUser != "" && vcPass == "")
            {
                // The domain comes from the username. A null or empty result ends the attempt with
                // a warning, and no login is sent.
                var domain = Helpers.SamlHelper.GetDomain(vcUser);

                if (!String.IsNullOrEmpty(domain))
                {
                    // The returned ID selects the path below. If the lookup still yields -1, the
                    // code goes on to a credential login with an empty password.
                    response = SamlHelper.IsSamlDomain(domain);
                }
                else
                {
                    AlertBox.Show("Attention", "This email account is not associated with any Milelix extension.", MessageBoxType.Warning, MessageBoxImage.Warning);
                    return;
                }
            }

            
            // Created before the path is known. On the single sign-on path this instance is
            // replaced by a new one before SendLogin is called.
            MilelixLogin vcLogin = new MilelixLogin();
            vcLogin.LoginStatusChangeEvent += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).LoginStatusChangeEventHandler);
            vcLogin.StartRecButton += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).RecordButtonEvent);

            if (response.ID != -1)
            {
                string softphoneUsername = vcUser;
                MilelixLogger.LOGGER.Info("Active Directory user - " + softphoneUsername + " try login Softphone");
                // IDs other than 1 and 2 skip both sign-in calls and depend only on whatever
                // AuthResult the main window already holds.
                if (response.ID == 1)
                    await _mainWindowViewModel.LoginToAzure();
                else if (response.ID == 2)
                {
                    // Google sign-in errors are logged and the flow continues to the AuthResult
                    // check. The Azure call above is not wrapped this way.
                    try
                    {
                        await _mainWindowViewModel.LoginToGoogle();
                    }
                    catch (Exception ex)
                    {
                        MilelixLogger.LOGGER.ErrorException("LoginClick exception", ex);
                    }
                }


                // Without an AuthResult no login is sent, so loginFlag stays -1 and the timeout
                // warning below is shown.
                if (_mainWindowViewModel.AuthResult != null)
                {
                    vcLogin = new MilelixLogin();
                    vcLogin.LoginStatusChangeEvent += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).LoginStatusChangeEventHandler);
                    vcLogin.StartRecButton += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).RecordButtonEvent);
                    // Passes the token with empty password fields and the provider ID as the last
                    // argument, the same 1 and 2 that LoginMicrosoft and GoogleLogin pass.
                    loginFlag = vcLogin.SendLogin(softphoneUsername, "", "", _mainWindowViewModel.AuthResult, response.ID);
                }
            }
            else
            {
                // A credential login passes 0 in the provider argument.
                loginFlag = vcLogin.SendLogin(vcUser, vcPass, "", "", 0);
            }
            
            if (loginFlag == 0)
            {
                SetLoginUserSettings(vcLogin);
            }
            else
            {

                // Every failed single sign-on attempt shows the timeout warning, whatever the flag
                // value.
                if (response.ID != -1)
                    AlertBox.Show("Attention", "Timeout exception", MessageBoxType.Warning, MessageBoxImage.Warning);
                else
                {
                    // For credential logins: -1 is a wrong username or password, -3 is no
                    // connection, and any other non-zero code (e.g. -2) gets the generic error
                    // box.
                    switch (loginFlag)
                    {
                        case -1:
                            AlertBox.Show("The username or " + Environment.NewLine + "password is incorrect", "Please check your username or password and try again.", MessageBoxType.Warning, MessageBoxImage.UserNameOrPassIsIncorrect);
                            break;
                        case -3:
                            AlertBox.Show("No Internet Connection", "Please check your connection and try again.", MessageBoxType.Warning, MessageBoxImage.NoInternet);
                            break;
                        default:
                            AlertBox.Show("An Error has Occured", "Please contact our support center at:", MessageBoxType.Warning, MessageBoxImage.AnErrorHasOccured);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Must run before LoginClick, which dereferences the stored view to read the password box.
        /// </summary>
        public void OnLoaded(LoginPageView loginPageView)
        {
            _loginPageView = loginPageView;
        }

        /// <summary>
        /// Signs out of any previous Google session, then signs in again. Failures in either step
        /// are only logged, and the method always reaches the login attempt check and activates the
        /// main window.
        /// </summary>
        public async void GoogleLogin()
        {


            try
            {
                ((MainWindowView)Application.Current.MainWindow).SignOutGoogle();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("GoogleLogin exception", ex);
            }
            try
            {
                await ((MainWindowView)Application.Current.MainWindow).LoginToGoogle();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("GoogleLogin exception", ex);
            }


            MilelixLogin vcLogin = new MilelixLogin();

            vcLogin.LoginStatusChangeEvent += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).LoginStatusChangeEventHandler);
            vcLogin.StartRecButton += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).RecordButtonEvent);



            // The && short-circuits, so SendLogin runs only when an AuthResult exists; provider 2
            // is fixed here.
            if (((MainWindowView)Application.Current.MainWindow).AuthResult != null && vcLogin.SendLogin("", "", "", ((MainWindowView)Application.Current.MainWindow).AuthResult, 2) == 0)
            {
                SetLoginUserSettings(vcLogin);
            }

            ((MainWindowView)Application.Current.MainWindow).Activate();

        }

        /// <summary>
        /// LoginMicrosoft runs the Azure sign-in and sends a provider 1 login only when an
        /// AuthResult came back; a non-zero SendLogin result is ignored without any message.
        /// </summary>
        public async void LoginMicrosoft()
        {
            await _mainWindowViewModel.LoginToAzure();
            if (_mainWindowViewModel.AuthResult != null)
            {
                MilelixLogin vcLogin = new MilelixLogin();

                vcLogin.LoginStatusChangeEvent += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).LoginStatusChangeEventHandler);
                vcLogin.StartRecButton += new EventHandler<MilelixRealtimeResponseArgs>(((MainWindowView)Application.Current.MainWindow).RecordButtonEvent);


                if (vcLogin.SendLogin("", "", "", ((MainWindowView)Application.Current.MainWindow).AuthResult, 1) == 0)
                {
                    SetLoginUserSettings(vcLogin);
                }
            }
        }

        #region Helper functions

        /// <summary>
        /// Applies a successful login. It copies the SIP user, password and server into the
        /// settings view model and picks TLS with forced encryption when IsSRtp is set, otherwise
        /// UDP with no encryption. It saves those settings before showing the main window and
        /// starting its status, history, speed dial and realtime listener setup.
        /// </summary>
        private void SetLoginUserSettings(MilelixLogin vcLogin)
        {

            _settingsViewModel.SipUserText = vcLogin.ExtensionUsername;
            _settingsViewModel.SipPassword = vcLogin.ExtensionPassword;
            _settingsViewModel.ServerAddress = vcLogin.ServerIP;

            if (vcLogin.IsSRtp)
            {
                _settingsViewModel.SettingsView.ProtocolComboBox.SelectedValue = "TLS";
                _settingsViewModel.SettingsView.EncryptionComboBox.SelectedValue = "Force";
            }
            else
            {
                _settingsViewModel.SettingsView.ProtocolComboBox.SelectedValue = "UDP";
                _settingsViewModel.SettingsView.EncryptionComboBox.SelectedValue = "No";
            }

            // Saving happens before StartRealtimeListeners and the other main window setup that
            // follow.
            _settingsViewModel.SaveButtonClick(true);
            ((MainWindowView)Application.Current.MainWindow).Visibility = Visibility.Visible;
            ((MainWindowView)Application.Current.MainWindow).LoadUserStatusCombo();

            ((MainWindowView)Application.Current.MainWindow).callHistoryController.InitializeHistory();
            ((MainWindowView)Application.Current.MainWindow).LoadSpeedDials();
            ((MainWindowView)Application.Current.MainWindow).StartRealtimeListeners();


            // The popup button gets a height of 40 only when the login reports
            // SoftphonePopupButton; otherwise 0 collapses it.
            int popupHeight = 0;
            if (vcLogin.SoftphonePopupButton)
            {
                popupHeight = 40;
            }
            _settingsViewModel.SetDefaultValues();
            // The height change is run through the application dispatcher so it happens on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ((MainWindowView)Application.Current.MainWindow).PopupButton.Height = popupHeight;

            }));
            // Closes this login screen last, after the main window is fully set up; the returned
            // task is not awaited.
            TryCloseAsync();
        }

        #endregion Helper functions

        public void CloseWindow()
        {
            _mainWindowViewModel.CloseProgram();
        }

        /// <summary>
        /// Enter in the password box starts LoginClick and is marked handled so the box does not
        /// process it. The event args are expected to be KeyEventArgs.
        /// </summary>
        public void PasswordBox_PreviewKeyDown(ActionExecutionContext context)
        {
            if (context != null)
            {
                var e = context.EventArgs as System.Windows.Input.KeyEventArgs;
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    e.Handled = true;
                    LoginClick();
                }
            }
        }


    }
}
