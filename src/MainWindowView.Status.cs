/*
 * Keeps the main window's user-status combo, connection indicators and microphone state in step
 * with the realtime status feed, the SIP call list and a periodic tick. Server status events
 * select the matching combo item on the UI thread and set loginStatusFromMonitorTrigger, so the
 * SelectionChanged run this causes does not send the status back. User selections send the chosen
 * status through a new MilelixLogin, and its completion refreshes the personal monitor.
 * ReLoadMilelixLogin re-subscribes to status events and, on success, reloads the combo, the
 * settings defaults and the realtime listeners. Call-count and connection changes drive unmuting,
 * the new-call button, tray balloons and the connected-user label, while DoStatusCheck counts
 * ticks down to a microphone check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Media;
using NAudio.CoreAudioApi;

using Newtonsoft.Json;

using MilelixRealtimeAPI;

using DradaTra.Helpers;

using DradaTra.ViewModels;
using DradaTra.Views;


namespace DradaTra
{
    public partial class MainWindowView : System.Windows.Window
    {
        /// <summary>
        /// Fires when the user's status is changed (available, break, etc) by the monitor SDK.
        /// </summary>
        public void LoginStatusChangeEventHandler(object sender, MilelixRealtimeResponseArgs e)
        {
            try
            {
                // Only EXTENSION events are handled; any other event name falls through with no
                // effect.
                if (e.Name == "EXTENSION")
                {
                    dynamic eventData = e.Data;
                    int jsonUserID = 0;

                    // The event applies only when it is a userStatusUpdate for the user stored in
                    // the MilelixUserID setting; if that setting does not parse as an int, every
                    // event is ignored.
                    if (eventData.reason == "userStatusUpdate" && int.TryParse(Properties.Settings.Default.MilelixUserID, out jsonUserID) && eventData.data.userID == jsonUserID)
                    {
                        int selectedStatusId = 0;
                        // The selection is read through Dispatcher.Invoke because this handler can
                        // run off the UI thread; Invoke is synchronous, so selectedStatusId is
                        // filled in before the comparison below.
                        Dispatcher.Invoke(() =>
                        {
                            selectedStatusId = Convert.ToInt32(((ComboBoxItem)UserStatusCombo.SelectedItem).DataContext);
                        });
                        // If the combo already shows the reported status, no SelectionChanged
                        // would follow, so the flag below must not be set or it would swallow the
                        // user's next real change.
                        if (selectedStatusId == (int)eventData.data.representativeStatus)
                        {
                            return;
                        }

                        // Set before the item is selected so the SelectionChanged that selection
                        // raises consumes the flag and returns without sending the same status
                        // back to the server.
                        loginStatusFromMonitorTrigger = true;
                        int newStatus = (int)eventData.data.representativeStatus;

                        //local workaround for getting combobox event "SelectionChanged" works as expected
                        bool isStatusInComboboxItemsList = false;
                        try
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // Each item's DataContext holds a status ID, and the first item
                                // whose ID equals the reported one is selected.
                                foreach (dynamic item in UserStatusCombo.Items)
                                {
                                    if (Convert.ToInt32(item.DataContext) == newStatus)
                                    {
                                        UserStatusCombo.SelectedItem = item;
                                        LastStatus = "";
                                        isStatusInComboboxItemsList = true;
                                        // This return leaves only the lambda, ending the search at
                                        // the first match.
                                        return;
                                    }
                                }
                            });
                        }
                        catch (Exception ex2)
                        {
                            MilelixLogger.LOGGER.ErrorException("LoginStatusChangeEventHandler exception", ex2);
                        }
                        finally
                        {
                            // Runs whether or not the search threw. If the combo now shows
                            // newStatus, the change is traced; otherwise a missing item is logged.
                            // For example, a reported status 7 with no item carrying 7 leaves the
                            // selection as it was and logs that ID.
                            Dispatcher.Invoke(() =>
                            {
                                if (Convert.ToInt32(((ComboBoxItem)UserStatusCombo.SelectedItem).DataContext) == newStatus) {
                                    MilelixLogger.LOGGER.Trace("LoginStatusChangeEventHandler Status was changed to ID " + newStatus);
                                    return; }
                                if (!isStatusInComboboxItemsList)
                                    MilelixLogger.LOGGER.ErrorException("LoginStatusChangeEventHandler exception", new Exception("UserStatusCombo.Items does not contain new Status ID " + newStatus));
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("LoginStatusChangeEventHandler exception", ex);
            }
        }

        /// <summary>
        /// When a new status is selected by the user.
        /// </summary>
        public void UserStatusCombo_SelectionChangedFromMini(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Here sender is the mini window's combo, so the handler takes the branch that moves
            // the main combo to the same index.
            UserStatusCombo_SelectionChanged(sender, e);
        }

        private void UserStatusCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender as System.Windows.Controls.ComboBox != null && ((System.Windows.Controls.ComboBox)sender).SelectedItem != null)
            {
                // The chosen index is shared through NotifySelectedIndex. When the change came
                // from another combo, such as the mini window's, the main combo is moved to the
                // same index, which raises this handler again for the main combo; that run sends
                // the status.
                NotifySelectedIndex.Value = ((System.Windows.Controls.ComboBox)sender).SelectedIndex;
                // Example: the mini combo moves to index 2 while the main combo is at 0; the main
                // combo is set to 2 and this run returns, and the main combo's own
                // SelectionChanged run then continues past this check.
                if (!Equals(this.UserStatusCombo, sender) && this.UserStatusCombo.SelectedIndex != NotifySelectedIndex.Value)
                {
                    this.UserStatusCombo.SelectedIndex = NotifySelectedIndex.Value;
                    return;
                }

                try
                {
                    // A change caused by a server status event is consumed once here and never
                    // sent back.
                    if (loginStatusFromMonitorTrigger)
                    {
                        loginStatusFromMonitorTrigger = false;
                        return;
                    }
                    // The item's DataContext is parsed as the status ID; a non-numeric value
                    // throws and is only logged.
                    int i = int.Parse(((System.Windows.Controls.ComboBoxItem)((System.Windows.Controls.ComboBox)sender).SelectedItem).DataContext.ToString());

                    // The -1 entry means sign out: the settings view is opened and signed out, and
                    // no status is sent.
                    if (i == -1)
                    {
                        Settings_Button_Clicked(null, null);
                        this.settings.SignOutClick();
                        return;
                    }

                    // The first status change after login is sent only when it equals
                    // DefaultUserLoginStatus; every later change sets loginStatusTriggered and is
                    // sent.
                    if (IsFirstUserStatusLoginChange)
                    {
                        IsFirstUserStatusLoginChange = false;
                        if (!(i == Properties.Settings.Default.DefaultUserLoginStatus))
                            return;
                    }
                    else
                    {
                        loginStatusTriggered = true;
                    }

                    // Each send uses a new MilelixLogin. Its completion handler refreshes the
                    // personal monitor.
                    MilelixLogin milelixLogin = new MilelixLogin();
                    milelixLogin.LoginStatusSendComplete += Login_LoginStatusSendComplete;
                    milelixLogin.SetLoginStatus(i, false);
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("UserStatusCombo_SelectionChanged ErrorException", ex);
                }
            }
        }

        void Login_LoginStatusSendComplete(object sender, EventArgs e) // SPONT-689
        {
            // Blocks the thread that raised the completion event for three seconds before the
            // personal monitor is refreshed; a failing refresh is logged and not rethrown.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
            try
            {
               
                UpdatePersonalMonitor(null, null);
             
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("UpdatePersonalMonitor ", ex);
            }
        }
        private void ReLoadMilelixLogin()
        {
            MilelixLogger.LOGGER.Trace("ReLoadMilelixLogin Start ");
            try
            {
                MilelixLogin milelixLogin = new MilelixLogin();
                milelixLogin.LoginStatusChangeEvent += LoginStatusChangeEventHandler;
                milelixLogin.StartRecButton += RecordButtonEvent;
                // A new MilelixLogin is subscribed to status events before re-login, so
                // server-side status changes reach LoginStatusChangeEventHandler.
                if (milelixLogin.SendReLogin(false,false) == 0)
                {
                    // Only a zero result from SendReLogin counts as success. On any other result
                    // the event subscriptions stay in place, but the combo, the defaults and the
                    // listeners are not reloaded.
                    LoadUserStatusCombo();
                    settings.SetDefaultValues();
                    StartRealtimeListeners();
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got ReLoadMilelixLogin exception.", ex);

            }
        }

        private void ActiveCalls_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The sender is the active call collection, and only its current count matters.
                var activeCallCount = ((IEnumerable<ActiveCall>)sender).Count();
                // When the last call ends, the microphone is unmuted and MuteState is reset so the
                // next call starts unmuted, and the new-call button is hidden.
                if (activeCallCount == 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        UnMuteMicrophone();
                    }));
                    MuteState.Value = false;

                    if (NewCallButton.Visibility == Visibility.Visible)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            NewCallButton.Visibility = Visibility.Hidden;
                        }));
                    }
                }
                else
                {
                    // Any active call makes the new-call button visible.
                    if (NewCallButton.Visibility == Visibility.Hidden)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            NewCallButton.Visibility = Visibility.Visible;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ActiveCalls_PropertyChanged ErrorException", ex);
            }
            finally
            {
                // Team statistics SIP info is refreshed after every change, even when the steps
                // above threw.
                Dispatcher.Invoke(new Action(() =>
                {
                    TeamStaticticsViewModel.UpdateSipInfo();
                }));
            }
        }

        private void Connected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                MilelixLogger.LOGGER.Info(string.Format("Connected_PropertyChanged Entry Connected.Value  = {0}, MicrophoneAlert = {1}", Connected.Value, MicrophoneAlert));

                Dispatcher.Invoke(new Action(() =>
                {
                    // The label is set on every change; a failure here is only logged and the
                    // connection handling below still runs.
                    this.ConnectedUserLabel.Content = Properties.Settings.Default.MilelixUserName;
                }));

            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got Default.MilelixUserName Load exception.", ex);
            }

            if (MicrophoneAlert)
                return;  // Ignore any connection state changes while the microphone alert is active.
            // trayConnectedAlert limits the disconnection balloon to once per outage. While the
            // SIP reconnect check is active, no balloon is shown and the flag stays false, so a
            // later change can still show it. A CurrentLineInCall of -1 marks the line as
            // disconnected.
            if (!Connected.Value && !MicrophoneAlert && !trayConnectedAlert)
            {

                if (!sipController.SipCheckStatusReconnectActive)
                {
                    tray.ShowBalloon("If you are logged in, sit tight, you will be reconnected", "You're not connected to Milelix", 5000, System.Windows.Forms.ToolTipIcon.Error); //SPONT-1001
                    trayConnectedAlert = true;
                }
                CurrentLineInCall.Value = -1;

            }
            else if (Connected.Value && !MicrophoneAlert && (trayConnectedAlert || CurrentLineInCall.Value == -1))
            {
                // Reconnection runs when a disconnection balloon was shown or the line is still
                // marked -1. The marker is reset to 0, and the "back online" balloon appears only
                // if the disconnection balloon did.
                CurrentLineInCall.Value = 0;
                if (trayConnectedAlert)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        tray.ShowBalloon("You are now connected to Milelix", "You're back online!", 5000, System.Windows.Forms.ToolTipIcon.Info);//SPONT-1001
                    }));
                    trayConnectedAlert = false;
                }
                // The label is refreshed once per request, and shows "Not Login" when no user name
                // is stored.
                if (this.ConnectedUserLabelNeedToUpdate == true)
                {
                    if (Properties.Settings.Default.MilelixUserName.Length > 0)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.ConnectedUserLabel.Content = Properties.Settings.Default.MilelixUserName;
                        }));
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            this.ConnectedUserLabel.Content = "Not Login";
                        }));

                    }
                    this.ConnectedUserLabelNeedToUpdate = false;
                }

            }
        }

        private void DoStatusCheck()
        {
            // This is called once per tick. The microphone is checked every StatusCheckFrequency
            // ticks. With frequency 30 the countdown runs 30 down to 0, so the check falls on
            // every 31st tick.
            if (StatusSecToCheck > 0)
            {
                StatusSecToCheck--;
            }
            else
            {
                // While calls are active the countdown stays at 0 and is not reset, so the check
                // runs on the first tick after the calls end.
                if (sipController.activeCallsList.Count > 0)
                    return;

                // The countdown is reset before the check, so a check that throws still waits a
                // full cycle before it runs again.
                StatusSecToCheck = StatusCheckFrequency;

                try
                {
                    MicrophoneCheckDevice();
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got MicrophoneCheckDevice exception.", ex);
                }
            }
        }
    }
}
