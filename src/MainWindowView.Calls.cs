/*
 * Handles the main window's call controls: dialing from the dial box and keypad, answering,
 * declining, holding, hanging up, transferring and merging calls, muting and speaker volume, and
 * the exit flow. Most handlers forward to sipController and then return keyboard focus to
 * DialInput through MainFocus. It also loads Microsoft Graph directory users and personal contacts
 * into SpeedDialObserv, and clears stored credentials on logout. DialInput is state shared between
 * handlers: SetMainFocus fills an empty box with Properties.Resources.DialInputDefaultValue as a
 * placeholder, and DialPadButton_Click and DialInput_ContentChanged drop that placeholder once
 * real digits arrive. ExitDialogState must be set before Close is called, because OnClosing
 * otherwise cancels the close and shows the exit dialog again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Markup;
using DradaTra.SpeedDialsResources;
using System.Windows.Media;
using System.Security;
using DradaTra.HelpWindows;
using Microsoft.Identity.Client;
using Microsoft.Graph;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DradaTra.Helpers;
using System.ComponentModel.Design;
using System.Net.Http;
using System.Net;
using System.Management;
using System.Data.SqlClient;
using System.Data.Common;
using System.Web.Script.Serialization;
using DradaTra.Properties;
using ObservableImmutable;
using DradaTra.Models;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Windows.Media.Animation;
using MessageBox = DradaTra.HelpWindows.MessageBox;
using MessageBoxButton = DradaTra.HelpWindows.MessageBoxButton;
using MessageBoxImage = DradaTra.HelpWindows.MessageBoxImage;
using MessageBoxResult = DradaTra.HelpWindows.MessageBoxResult;
using Microsoft.Win32;
using DradaTra.ViewModels;
using DradaTra.Enums;

namespace DradaTra
{
    public partial class MainWindowView : Window
    {
        #region Microsoft Contacts

        /// <summary>
        /// Loads directory users and the signed-in user's contacts from Microsoft Graph into
        /// SpeedDialObserv, then updates the MicrosoftCount label. Being async void, it cannot be
        /// awaited by callers; exceptions inside the try are logged, and items added before a
        /// failure stay in the list.
        /// </summary>
        public async void ProvideContact(string authToken)
        {
               string token = authToken;
               // The delegate runs before each Graph request and sets the captured token as a
               // Bearer Authorization header, so every request of this client, including the
               // NextPageRequest calls below, carries the same token.
               GraphServiceClient client = new GraphServiceClient(
                  new DelegateAuthenticationProvider(
                    (requestMessage) =>
                    {
                        requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        return Task.FromResult(0);
                    }));
            try
            {

                // Only this one response is read: up to 2000 personal contacts, with no
                // NextPageRequest followed, so the final count uses this page's size.
                var defaultContacts = await client.Me.Contacts.Request().Top(2000).GetAsync();
                var users = new List<User>();

                if (client.Users != null)
                {
                    // Directory users are read 500 per page, and the loop follows NextPageRequest
                    // until it is null, collecting every page into users before any of them is
                    // added to the list.
                    var defaultContactsGlobal = await client.Users.Request().Top(500).GetAsync();

                    users.AddRange(defaultContactsGlobal.CurrentPage);

                    while (defaultContactsGlobal.NextPageRequest != null)
                    {
                        defaultContactsGlobal = await defaultContactsGlobal.NextPageRequest.GetAsync();
                        users.AddRange(defaultContactsGlobal.CurrentPage);
                    }
                }

                int microsoftCounter = 0;
                // A directory user is added only if it has a mobile or a business phone. Number
                // and PhoneNumber take the mobile phone first and fall back to the first business
                // phone, while BusinessPhone is filled whenever one exists. Example: no mobile
                // phone and business phones "+1 555 0100" and "+1 555 0199" give Number "+1 555
                // 0100" before stripping.
                foreach (User user in users)
                {
                    string number = "";
                    bool doExistNumber = false;
                    SpeedDialItem newContact = new SpeedDialItem { Name = user.DisplayName, Number = number, Type = SPEED_CALL_TYPE.Microsoft, PhoneNumber = number, Image = "Resources/Icons/Personal_icon.png", ImageContact = "Resources/Icons/windows_icon_contact.png" };
                    if (user.MobilePhone != null)
                    {
                        newContact.Number = user.MobilePhone;
                        newContact.PhoneNumber = user.MobilePhone;
                        doExistNumber = true;
                    }

                    if (user.BusinessPhones.Count() > 0)
                    {
                        newContact.BusinessPhone = user.BusinessPhones.First().ToString();
                        if (newContact.Number == "")
                        {
                            doExistNumber = true;
                            newContact.Number = user.BusinessPhones.First().ToString();
                            newContact.PhoneNumber = user.BusinessPhones.First().ToString();
                        }

                    }
                    // microsoftCounter counts only the users actually added, so users without any
                    // phone do not raise the label's total.
                    if (doExistNumber)
                    {
                        DeleteNonNumericCharactersInMicrosoftPhones(newContact);
                        SpeedDialObserv.Add(newContact);
                        microsoftCounter++;
                    }
                }




                // Personal contacts are always added, even when no phone is found and Number stays
                // empty. Precedence for Number and PhoneNumber is mobile, then first business
                // phone, then first home phone; BusinessPhone and HomePhone are still kept
                // separately whenever present, so one contact can carry up to three numbers.
                foreach (Microsoft.Graph.Contact contact in defaultContacts)
                {
                    string number = "";
                    SpeedDialItem newContact = new SpeedDialItem { Name = contact.DisplayName, Number = number, Type = SPEED_CALL_TYPE.Microsoft, PhoneNumber = number, Image = "Resources/Icons/Personal_icon.png", ImageContact = "Resources/Icons/windows_icon_contact.png" };
                    if (contact.MobilePhone != null)
                    {
                        newContact.Number = contact.MobilePhone;
                        newContact.PhoneNumber = contact.MobilePhone;
                    }
                    if (contact.BusinessPhones.Count() > 0)
                    {

                        newContact.BusinessPhone = contact.BusinessPhones.First().ToString();
                        if (newContact.Number == "")
                        {
                            newContact.Number = contact.BusinessPhones.First().ToString();
                            newContact.PhoneNumber = contact.BusinessPhones.First().ToString();
                        }
                    }
                    if (contact.HomePhones.Count() > 0)
                    {

                        newContact.HomePhone = contact.HomePhones.First().ToString();
                        if (newContact.Number == "")
                        {
                            newContact.Number = contact.HomePhones.First().ToString();
                            newContact.PhoneNumber = contact.HomePhones.First().ToString();
                        }
                    }

                    DeleteNonNumericCharactersInMicrosoftPhones(newContact);
                    SpeedDialObserv.Add(newContact);

                }

                // The label adds the size of the contacts page to the users added; contacts are
                // never filtered out, so the page size equals the number added. Example: 40
                // contacts and 12 users with phones give "Microsoft(52)".
                MicrosoftCount.Value = "Microsoft(" + (defaultContacts.Count + microsoftCounter) + ")";
            }
            catch (Exception ex)
            {
                
                MilelixLogger.LOGGER.ErrorException("ProvideContact exception", ex);
            }
        }

        /// <summary>
        /// Removes every match of _RegexPatternDialInput from all four phone fields, so stored
        /// numbers take the same form as dialed input. Null or empty fields are skipped, since
        /// Regex.Replace throws ArgumentNullException on a null input.
        /// </summary>
        private void DeleteNonNumericCharactersInMicrosoftPhones(SpeedDialItem newContact)
        {
            if (!String.IsNullOrEmpty(newContact.Number))
            {
                newContact.Number = Regex.Replace(newContact.Number, _RegexPatternDialInput, "");
            }
            if (!String.IsNullOrEmpty(newContact.PhoneNumber))
            {
                newContact.PhoneNumber = Regex.Replace(newContact.PhoneNumber, _RegexPatternDialInput, "");
            }
            if (!String.IsNullOrEmpty(newContact.BusinessPhone))
            {
                newContact.BusinessPhone = Regex.Replace(newContact.BusinessPhone, _RegexPatternDialInput, "");
            }
            if (!String.IsNullOrEmpty(newContact.HomePhone))
            {
                newContact.HomePhone = Regex.Replace(newContact.HomePhone, _RegexPatternDialInput, "");
            }
        }

        /// <summary>
        /// Signs the user out locally: marks the login status offline, blanks every stored login
        /// and SIP setting and saves them, then unregisters from the SIP server if connected;
        /// isSaml additionally runs the SAML logout. Because the settings are saved first, the
        /// credentials are already cleared even if the unregister call throws.
        /// </summary>
        private void Logout(bool isSaml=false)
        {
            MilelixLogger.LOGGER.Info("Logout programmatically because Token and RefreshToken is expired: TokenExpiry = " + MilelixLoginTokenInfo.TokenExpiry + ", RefreshTokenExpiry = " + MilelixLoginTokenInfo.RefreshTokenExpiry + "  ");

            MilelixLogin login = new MilelixLogin();
            login.SetLoginStatus((int)Common.Enums.LoginStatus.Offline, false);

            Settings.Default.MilelixLoginEmail = "";
            Settings.Default.MilelixUserName = "";
            Settings.Default.MilelixHashPassWord = "";
            Settings.Default.SipDomain = "";
            Settings.Default.SipPassword = "";
            Settings.Default.SipUserName = "";
            Settings.Default.SipServer = "";
            Settings.Default.MilelixUserID = "";
            Properties.Settings.Default.Save();
          
            if (sipController.Connected)
                sipController.SimpleUnRegister();
            if (isSaml)
            {
                SamlHelper.SamlLogout();
                
            }

        }

        #endregion

        // -------------------------------------------
        // General methods
        // -------------------------------------------

        #region General methods

        public void BringToFront()
        {
            // A minimized window is restored first so the activated window is actually visible;
            // then the taskbar button is flashed and the window is activated and given focus.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            TaskBarHelper.FlashWindow(this);
            MilelixLogger.LOGGER.Debug("BringToFront Focus");
            Activate();
            this.Focus();         // important
        }

        #endregion

        // -------------------------------------------
        // EVENTS: sipController
        // -------------------------------------------

        #region sipController

        private void sipController_IncomingCallEvent(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs both steps on the UI thread and makes the event's raiser wait
            // until they finish, so the window and the statistics view model are only touched
            // there.
            Dispatcher.Invoke(new Action(() =>
            {

                BringToFront();
                TeamStaticticsViewModel.UpdateSipInfo();
            }));
        }
        #endregion

        /// <summary>
        /// Return dials when no line is in a call; otherwise, while any active call is talking or
        /// in conference, the key is forwarded as a DTMF tone. Keys in other states do nothing.
        /// </summary>
        private void OnKeyPressedOnDialInput(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Key names of the top-row digits are "D0" to "D9", so dropping the "D" leaves the
            // digit, e.g. Key.D7 gives "7". Other names such as "NumPad7" or "A" pass unchanged
            // and DialDigit ignores them.
            String c = e.Key.ToString();
            if (c.Length == 2 && c.Substring(0, 1) == "D") //on number in extension 'DIGIT0'(hotphones)
            {
                c = c.Substring(1, 1);
            }
            if (e.Key == Key.Return && sipController.CurrentLineInCall.Value == 0)
            {
                // The text is stripped of _RegexPatternDialInput matches before the blank check,
                // so text made only of removed characters counts as no number and nothing is
                // dialed.
                DialInput.Text = DialInput.Text = Regex.Replace(DialInput.Text, _RegexPatternDialInput, "");
                if (string.IsNullOrWhiteSpace(DialInput.Text)) return; // no number, as with the dial button
                sipController.Call(DialInput.Text, "", "");
                DialInput.Clear();
            }
            else if (sipController.activeCallsList.Where(x => x.State == CALL_STATES.talking || x.State == CALL_STATES.conf).Count() > 0)
            {
                DialDigit(c);
                Debug.WriteLine("OnKeyPressedOnDialInput" + e.Key.ToString());
            }
        }
        /// <summary>
        /// Keeps the current dial text and refocuses the dial box, then waits ttl milliseconds
        /// without blocking the UI thread; both UI accesses go through Dispatcher.Invoke. Callers
        /// do not await it, so control returns to them at the Task.Delay await.
        /// </summary>
        public async void DialInputTextAlert(String alertMsg, int ttl = 2500)
        {
            string OldDialInput = "";
            Dispatcher.Invoke(new Action(() =>
            {
                OldDialInput = DialInput.Text;
                MainFocus();
            }));

            await Task.Delay(ttl);

            Dispatcher.Invoke(new Action(() =>
            {
                if (DialInput.Text == alertMsg)
                {
                }
            }));
        }
        private void DialButton_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Copies the caller ID of the first outgoing entry in callHistoryList into the
                // dial box so it can be redialed with another click; with no outgoing entry the
                // text is left as it is.
                string callerId = CallHistoryController.Instance.callHistoryList.FirstOrDefault(c => c.CallType == Enums.CALL_HISTORY_TYPES.OUTGOING)?.CallerID;
                if (callerId != null) DialInput.Text = callerId;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("DialButton_MouseDoubleClick exception", ex);
                // Any exception while reading the history is logged and reported to the user as a
                // "No Calls" warning.
                DradaTra.HelpWindows.AlertBox.Show("Attention", "No Calls", HelpWindows.MessageBoxType.Warning, HelpWindows.MessageBoxImage.Warning);
            }
        }

        private void DialButton_Click(object sender, RoutedEventArgs e)
        {
            DialButtonClick();
        }
        /// <summary>
        /// Serves both the main dial button and the small interface, which passes its own text. The
        /// button does one of three things: answers every ringing call if any are listed, places a
        /// call when no line is in a call, or hangs up the current call otherwise.
        /// </summary>
        internal void DialButtonClick(String textBoxFromSmallInterface = null)
        {
            if (textBoxFromSmallInterface != null)
            {
                DialInput.Text = textBoxFromSmallInterface;
            }

            //Deleting non numeric chars in DialInput.Text
            DialInput.Text = Regex.Replace(DialInput.Text, _RegexPatternDialInput, "");
            // Pending incoming calls take priority: while any are listed, pressing the button
            // answers them all and the typed number is not dialed.
            if (IncomingCallsData.Items.Count > 0)
            {
                AnswerIncomingCallAll();
            }
            else
            {
                try
                {
                    if (CurrentLineInCall.Value == 0)
                    {
                        // An empty number plays the error sound and shows the alert instead of
                        // calling.
                        if (string.IsNullOrWhiteSpace(DialInput.Text))
                        {
                            PlayMp3("Multimedia-error");
                            DialInputTextAlert("Enter a number to dial", 2500);
                            return;
                        }
                        sipController.Call(DialInput.Text, "", "");
                        DialInput.Clear();
                        // Once a call is placed the new-line button is shown so another call can
                        // be opened next to it.
                        NewCallButton.Visibility = Visibility.Visible;
                        MainFocus();
                    }
                    else
                        sipController.HangUpCurrentCall();
                    MainFocus();
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got DialButton_Click exception.", ex);
                }
            }
        }
        private void SmallHangupPressed(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is the session ID; a DataContext that is not an int
                // makes the cast throw, which is logged, and no call is hung up.
                int id = (int)((Button)sender).DataContext;
                sipController.HangupCall(id);
                MainFocus();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got SmallHangupPressed exception.", ex);
            }
        }

        /// <summary>
        /// Public entry points acting on a given session; unlike the button handlers, they do not
        /// move focus back to the dial box.
        /// </summary>
        public void HoldLineById(int sessionId)
        {

            sipController.HoldToggle(sessionId);
        }


        public void HangUpCall(int sessionId)
        {
            sipController.HangupCall(sessionId);
        }
        private void SmallHoldPressed(object sender, RoutedEventArgs e)
        {
            Button sourceBtn = (Button)sender;
            // The hold button carries the session ID in Tag, while the hangup and answer buttons
            // use DataContext.
            int sessionID = (int)sourceBtn.Tag;
            ActiveCall call = ActiveCalls.Where(x => x.SessionID == sessionID).FirstOrDefault();
            // Only when the call is on hold, that is about to be resumed by the toggle below, are
            // the record indicators restored from the call's flags: recorded shows Record,
            // unrecorded shows UnRecord, neither hides both. Putting a call on hold, or an unknown
            // session ID, leaves the indicators unchanged.
            if (call != null && call.OnHold)
            {
                if (call.isRecorded)
                {
                    Record.Value = Visibility.Visible;
                    UnRecord.Value = Visibility.Collapsed;
                }
                else if (call.isUnRecorded)
                {
                    Record.Value = Visibility.Collapsed;
                    UnRecord.Value = Visibility.Visible;
                }
                else
                {
                    Record.Value = Visibility.Collapsed;
                    UnRecord.Value = Visibility.Collapsed;
                }
            }
            sipController.HoldToggle(sessionID);
            MainFocus();
        }
        private void CurrentLineHoldPressed(object sender, RoutedEventArgs e)
        {
            CurrentLineHoldPressedInternal();
        }
        internal void CurrentLineHoldPressedInternal()
        {
            // Acts on the controller's current call, the one chosen through SelectedCurrentCall,
            // rather than on a session passed in.
            sipController.HoldUpCurrentCall();
            MainFocus();
        }
        private void DNDPressed(object sender, RoutedEventArgs e)
        {
            DNDInternal();
        }
        internal void DNDInternal()
        {
            sipController.ToggleDND();
            MainFocus();
        }
        private void DialPadButton_Click(object sender, RoutedEventArgs e)
        {
            Button sourceBtn = (Button)sender;
            object param = sourceBtn.CommandParameter;

            // A keypad digit replaces the placeholder text instead of being appended to it, e.g.
            // the placeholder plus "5" becomes "5"; any other text gets the digit appended. The
            // same digit is also sent as DTMF, so the keypad serves both for composing a number
            // and during a call.
            DialInput.Text = ((DialInput.Text == Properties.Resources.DialInputDefaultValue) ? string.Empty : DialInput.Text) + Convert.ToString(param);
            DialDigit(Convert.ToString(param));
        }
        private void DialDigit(string digit)
        {
            // Maps a key string to a tone code: "0" to "9" to their values, "*" to 10 and "#" to
            // 11. Anything else leaves -1 and sends nothing, though focus still returns to the
            // dial box.
            int dtmf = -1;
            switch (digit)
            {
                case "0":
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                    dtmf = int.Parse(digit);
                    break;
                case "#":
                    dtmf = 11;
                    break;
                case "*":
                    dtmf = 10;
                    break;
            }
            if (dtmf >= 0)
            {
                sipController.sendDTMF(dtmf);
            }
            MainFocus();
        }
        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            ExitDialog();
        }
        public void CloseProgram()
        {
            try
            {
                // ExitDialogState is set first so the Close below passes through OnClosing instead
                // of reopening the exit dialog; Environment.Exit then ends the process whatever
                // other windows or threads are still running.
                ExitDialogState = true;
                sipController.Close();
                tray.Close();
                Close();
                Environment.Exit(0);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void ExitDialog()
        {
            ExitDialogForm Edg = new ExitDialogForm();
            // The dialog's result picks one of three outcomes: true shuts the program down the
            // same way CloseProgram does, false minimizes the window, and null, closed without a
            // choice, only refocuses the dial box.
            bool? dialogResult = Edg.ShowDialog();
            dialogResult = Edg.DialogResult;
            if (dialogResult == true)
            {
                MilelixLogger.LOGGER.Info("Close, We are going To die because you've asked me to - Hope I have served you well my master...");

                try
                {
                    ExitDialogState = true;
                    sipController.Close();
                    tray.Close();
                    Close();
                    Environment.Exit(0);
                }
                catch(Exception exception)
                {
                    // An InvalidOperationException during shutdown, matched by its full type name,
                    // still exits the process; any other exception is rethrown to the caller.
                    if(exception.GetType().FullName == "System.InvalidOperationException")
                    {
                        Environment.Exit(0);
                        Close();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else if(dialogResult == false)
            {
                WindowState = WindowState.Minimized;
            }
            else
            {
                MainFocus();
            }
        }
        private void Body_Click(object sender, RoutedEventArgs e)
        {
            MainFocus();
        }
      
        protected internal void MainFocus()
        {
            // When contacts are shown, focus moves to the dial box only if a tab other than team
            // statistics is selected or, with team statistics or no tab selected, if the selected
            // extension's selector is inactive; in every other case focus stays where it is.
            if (ContactsAreShown.Value) //contacts are shown
            {
                if (StatsTabs.SelectedItem != null && StatsTabs.SelectedItem != tabTeamStatistics)
                {
                    SetMainFocus();
                }
                else if (TeamStaticticsViewModel?.SelectedExtension?.IsSelectorInactive == true)
                {
                    SetMainFocus();
                }
            }
            else
            {
                SetMainFocus();
            }
        }

        private void SetMainFocus()
        {
            MilelixLogger.LOGGER.Debug("MainFocus, DialInput Focus");
            DialInput.Focus();
            // An empty box gets the placeholder text, and the caret goes after the last character
            // so typed input is appended; DialInput_ContentChanged then gives the placeholder its
            // own style.
            if (DialInput.Text.Length == 0)
            {
                DialInput.Text = Properties.Resources.DialInputDefaultValue;
            }
            DialInput.Select(DialInput.Text.Length, 0);
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request, including the window's own close button, is cancelled and
            // turned into the exit dialog until ExitDialogState is true.
            if (!ExitDialogState)
            {
                ExitDialog();
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;  //need to close it
            }
        }
        internal void SettingsMenuTaskbarClick(object sender, EventArgs e)
        {
            LoadSettingWindow(false, "");
            MainFocus();
        }

        private void LoadSettingWindow(bool loggedOff = false, string username = "")
        {
            // Opening the settings is delegated to Settings_Button_Clicked with a null sender and
            // null arguments.
            Settings_Button_Clicked(null,null);
        }
        private void DialInput_ContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                TextBox sourceTextBox = (TextBox)sender;
                // Text of exactly the placeholder's length that matches it, with the placeholder
                // used as a regex pattern, is the placeholder itself; it gets the placeholder
                // style and nothing else.
                if (sourceTextBox.Text.Length == Properties.Resources.DialInputDefaultValue.Length && Regex.IsMatch(sourceTextBox.Text, Properties.Resources.DialInputDefaultValue))
                {
                    SetStyleForDefaultDialInput(sourceTextBox);
                    return;
                }

                SetStyleForDialInput(sourceTextBox);

                // Longer text that contains the placeholder means a key was typed into it, so the
                // placeholder is removed and the caret moved to the end. Assigning Text raises
                // this handler again, which then styles and sizes the remaining text.
                if (sourceTextBox.Text.Length > Properties.Resources.DialInputDefaultValue.Length && Regex.IsMatch(sourceTextBox.Text, Properties.Resources.DialInputDefaultValue))
                {
                    sourceTextBox.Text = sourceTextBox.Text.Replace(Properties.Resources.DialInputDefaultValue, string.Empty);
                    sourceTextBox.CaretIndex = sourceTextBox.Text.Length; //Mark that the cursor to after the textbox
                }

                sourceTextBox.FontSize = 30;

                // Font size shrinks with length: up to 10 characters stay at 30, 11 to 29 use 30
                // minus length/1.7, and 30 or more use 12. Example: 17 characters give 30 - 10 =
                // 20.
                if (sourceTextBox.Text.Length > 10 && sourceTextBox.Text.Length < 30)
                    sourceTextBox.FontSize = sourceTextBox.FontSize - (sourceTextBox.Text.Length / 1.7);
                else if (sourceTextBox.Text.Length >= 30)
                    sourceTextBox.FontSize = 12;
                else
                    sourceTextBox.FontSize = 30;

            }
            catch(Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("DialInput_ContentChanged exception .", ex);
            }
        }




        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            DialInput.Clear();
            MainFocus();
        }
        protected internal void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            sipController.muteMicrophone();
            MainFocus();
        }
        protected internal void UnMuteMicrophone()
        {
            sipController.unMuteMicrophone();
            MainFocus();
        }
        private void MuteSpeakerButton_Click(object sender, RoutedEventArgs e)
        {
            // When muteSpeaker returns true the slider drops to 0 with the muted width; otherwise
            // it goes back to the controller's volume, or DefaultSpeakersVolume when that reads 0.
            // Changing Value also runs SliderSpeaker_ValueChanged, which passes the new value to
            // SetVolSpeaker.
            if (sipController.muteSpeaker())
            {
                sliderSpeaker.Value = 0;
                SpeakerSliderMute();
            }
            else
            {
                int volume = sipController.GetVolSpeaker();
                if (volume == 0) volume = DefaultSpeakersVolume;
                sliderSpeaker.Value = volume;
                SpeakerSliderUnMute();
            }
            MainFocus();
        }
        private void SpeakerSliderMute()
        {
            // The muted and unmuted looks share the same transparent-background style and differ
            // only by width, 100 against 105; each call replaces the slider's whole Style.
            var thumb = new Style() { TargetType = typeof(Slider) };
            thumb.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            sliderSpeaker.Style = thumb;
            sliderSpeaker.Width = 100;
        }
        private void SpeakerSliderUnMute()
        {
            var thumb = new Style() { TargetType = typeof(Slider) };
            thumb.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            sliderSpeaker.Style = thumb;
            sliderSpeaker.Width = 105;
        }
        protected internal void LoadSliderSpeaker()
        {
            int volume = sipController.GetVolSpeaker();
            // A zero volume is raised to the default; the slider shows the volume in use.
            if (volume == 0) sipController.SetVolSpeaker(DefaultSpeakersVolume);
            sliderSpeaker.Value = volume == 0 ? DefaultSpeakersVolume : volume;
        }
        private void SliderSpeaker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The look follows the value: a muted slider moved above 0 takes the unmuted width,
            // and an unmuted one moved below 5 takes the muted width.
            if (MuteSpeakerState.Value && e.NewValue > 0) SpeakerSliderUnMute();
            if (!MuteSpeakerState.Value && e.NewValue < 5) SpeakerSliderMute();
            // The value is parsed from its string form, so it has to be a whole number: 42 gives
            // "42" and parses, while 42.5 gives "42.5" and int.Parse throws FormatException.
            sipController.SetVolSpeaker(int.Parse(e.NewValue.ToString()));
            sliderSpeaker.SelectionEnd = e.NewValue;
            MainFocus();
        }
        public void AnswerCallById(int sessionId)
        {
            sipController.AnswerCall(sessionId, false, true);
        }
        private void AnswerIncomingCall_Click(object sender, RoutedEventArgs e)
        {
            Button sourceBtn = (Button)sender;
            // Incoming-call buttons carry the session ID as DataContext; the taskbar flashing
            // started when the call rang is stopped before answering.
            int sessionID = (int)sourceBtn.DataContext;
            TaskBarHelper.StopFlashingWindow();
            sipController.AnswerCall(sessionID, false, true);
            MainFocus();
        }
        private void AnswerIncomingCallAll()
        {
            // Each ringing call is answered in its own try, so a failing session is logged and the
            // remaining calls are still answered.
            foreach (var IncomingCall in IncomingCalls)
            {
                try
                {
                    sipController.AnswerCall(IncomingCall.SessionID, false, true);
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got AnswerIncomingCallAll exception .", ex);
                }
            }
        }
        public void DeclineCallById(int sessionID)
        {
            sipController.DeclineCall(sessionID);
        }
        private void DeclineIncomingCall_Click(object sender, RoutedEventArgs e)
        {
            Button sourceBtn = (Button)sender;
            int sessionID = (int)sourceBtn.DataContext;
            TaskBarHelper.StopFlashingWindow();
            sipController.DeclineCall(sessionID);
            MainFocus();
        }
        public void OpenNewLine()
        {
            sipController.OpenNewLine();
        }

        private void NewCallButton_Click(object sender, RoutedEventArgs e)
        {
            // The button hides itself while the new line is opened; SelectedCurrentCall shows it
            // again once the call list has items.
            NewCallButton.Visibility = Visibility.Hidden;
            sipController.OpenNewLine();
            MainFocus();
        }
        private void TranDialInput_KeyEnterUpdate(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendTransfer();
            }
        }
        private void TransferButton_Click(object sender, RoutedEventArgs e)
        {
            SendTransfer();
        }

        /// <summary>
        /// True only means BlindTransfer returned without throwing; a thrown exception is logged
        /// and yields false.
        /// </summary>
        public bool SendTransferBySessionId(int sessionId, String DialToNumber)
        {
            bool transferred = false;
            try
            {
                sipController.BlindTransfer(DialToNumber, sessionId);

                transferred = true;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got tranferFailed  exception.", ex);

            }
            return transferred;

        }
        public void SendTransfer()
        {
            // The call transferred is the one whose session ID is held in MainTranBtn.DataContext.
            // A blank number shows a warning and puts focus on the transfer box instead of
            // transferring.
            if (String.IsNullOrWhiteSpace(TranDialInput.Text))
            {
                PopUpMessage("Please enter a number to transfer");
                MilelixLogger.LOGGER.Debug("SendTransfer, TranDialInput Focus");
                TranDialInput.Focus();
            }
            else
            {
                bool transferFailed = false;
                try
                {
                    sipController.BlindTransfer(TranDialInput.Text, (int)MainTranBtn.DataContext);
                    
                }
                catch (Exception ex)
                {
                    transferFailed = true;
                    MilelixLogger.LOGGER.ErrorException("Got tranferFailed  exception.", ex);
                }

                // On success the transfer panel closes and the stored session ID resets to 0; on
                // failure the panel stays open with the number still typed, ready for another try.
                if (!transferFailed)
                {
                    TranGrid.Visibility = Visibility.Collapsed;
                    TranDialInput.Text = "";
                    MainTranBtn.DataContext = 0;
                }
                MainFocus();
            }
        }
        private void TransferCancelButton_Click(object sender, RoutedEventArgs e)
        {
            TranGrid.Visibility = Visibility.Collapsed;
            TranDialInput.Text = "";
            MainTranBtn.DataContext = 0;
            // Clears the same transfer state as a successful transfer and additionally calls
            // SmallTranPressedStyleChange with -1.
            SmallTranPressedStyleChange(-1);
            MainFocus();
        }
        public Visibility MergeClick(object elementToShow)
        {
            // Lets the mini view trigger a merge: passing null as the event arguments makes
            // MergeButton_Click report a failure through _IsVisibleMergeInMiniView rather than
            // MergeAlertImg. The field is reset to Hidden first so an earlier failure is not
            // reported again.
            _IsVisibleMergeInMiniView = Visibility.Hidden;

            MergeButton_Click(elementToShow, null);

            return _IsVisibleMergeInMiniView;
        }
        private void MergeButton_Click(object sender, RoutedEventArgs e)
        {
            MergeAlertImg.Visibility = Visibility.Hidden;
            try
            {
                // A negative line from attendedRefer means the merge failed; that case plays the
                // error sound, clears other alerts and shows the failure marker for whichever view
                // asked.
                int tmpConfLine = sipController.attendedRefer();
                if (tmpConfLine < 0)
                {
                    PlayMp3("Multimedia-error");

                    ClearAllAlert();

                    if (e != null) MergeAlertImg.Visibility = Visibility.Visible; else
                    {
                        _IsVisibleMergeInMiniView = Visibility.Visible;
                    }

                    MainFocus();
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got MergeButton_Click exception.", ex);
            }

            MainFocus();
        }
        private void SelectedCurrentCall(object sender, SelectionChangedEventArgs args)
        {
            ListBox sourceListBox = sender as ListBox;
            if (sourceListBox != null)
            {
                //Start the user on the first calling
                ActiveCall selectedCall = sourceListBox.SelectedItem as ActiveCall;
                // The controller's current call follows the list selection, including null when
                // the selection is cleared.
                sipController.SetCurrentCall(selectedCall);
                if(selectedCall != null)
                {
                    // The record indicators mirror the selected call's flags with the same three
                    // cases as SmallHoldPressed.
                    if (selectedCall.isRecorded)
                    {
                        Record.Value = Visibility.Visible;
                        UnRecord.Value = Visibility.Collapsed;
                    }
                    else if (selectedCall.isUnRecorded)
                    {
                        Record.Value = Visibility.Collapsed;
                        UnRecord.Value = Visibility.Visible;
                    }
                    else
                    {
                        Record.Value = Visibility.Collapsed;
                        UnRecord.Value = Visibility.Collapsed;
                    }
                }
                if (sourceListBox.Items.Count > 0)
                {
                    NewCallButton.Visibility = Visibility.Visible;
                }
                else
                {
                    NewCallButton.Visibility = Visibility.Hidden;
                }
                // Changing the selected call closes an open transfer panel and forgets its target
                // session, so a transfer cannot go to a call other than the one it was opened for.
                if (TranGrid.Visibility == Visibility.Visible)
                {
                    MainTranBtn.DataContext = 0;
                    TranGrid.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void CallsData_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainFocus();
        }

        private void PopUpMessage(String message)
        {

            MilelixLogger.LOGGER.Error("Why We Are Using PopUpMessage ?: " + message);
            // The message is logged before the blank check, so even an empty request leaves a log
            // entry, while blank messages show no box.
            if (string.IsNullOrWhiteSpace(message)) return;
            DradaTra.HelpWindows.AlertBox.Show("Attention", message, HelpWindows.MessageBoxType.Warning, HelpWindows.MessageBoxImage.Warning);
        }
    }
}
