/*
 * Keeps a list of team extensions for display and runs per-extension call actions that the user
 * picks in a combobox. ParseExtensionsFromJson builds the list from a full server message, and
 * ParseExtensionFromJson and ParseExtensionStatusUpdateFromJson update single entries from later
 * messages. UpdateTimeInfo advances each entry's status duration from a per-entry counter. UI
 * commands resolve the selected extension from SelectedIndex over the collection view and mostly
 * end in ActionClick, which dials, hangs up, forwards or dials a permission code. A session ID
 * links each extension to one of the main window's active or incoming softphone calls, with -1
 * meaning no linked call.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DradaTra.Commands;
using DradaTra.HelpWindows;
using DradaTra.Helpers;
using DradaTra.Properties;
using DradaTra.SpeedDialsResources;
using MessageBoxImage = DradaTra.HelpWindows.MessageBoxImage;

namespace DradaTra.ViewModels
{
    public class TeamStaticticsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor. It supplies the active and incoming call lists, the
        /// speed-dial list, call creation, transfer, focus and the tab-height calculation.
        /// </summary>
        private MainWindowView _MainWindowView;
        private ObservableCollection<Extension> _ListTeamExtensions;
        /// <summary>
        /// Default view over the current list. SelectedIndex counts positions in this view, not in
        /// the list.
        /// </summary>
        private ICollectionView _ListTeamExtensionsView;

        private QueueExtensionCommand _SpeedDialCallCommand;
        private QueueExtensionCommand _SizeChangedCommand;
        private QueueExtensionCommand _ExitForwardCommand;
        private QueueExtensionCommand _GoForwardCommand;
        private QueueExtensionCommand _EnterForwardCommand;
        private QueueExtensionCommand _LostFocusCommand;
        private QueueExtensionCommand _DropDownOpenedCommand;

        /// <summary>
        /// Plain index into ListTeamExtensionsView. It has no range check, and an index outside the
        /// view makes SelectedExtension null.
        /// </summary>
        private int _SelectedIndex;

        /// <summary>
        /// Starting and fallback height passed to the window's height calculation.
        /// </summary>
        private static readonly double _HeightTabByDefault = 490;
        private double _HeightTab = _HeightTabByDefault;

        /// <summary>
        /// Prefix shared by the warning messages in ActionClick that report a missing speed dial or
        /// permission.
        /// </summary>
        private static readonly string firstPartWarningMessage = "Current extension does not have ";

        /// <summary>
        /// Shared controller instance. GoForward checks its active call list, and the Hangup action
        /// passes it a session ID.
        /// </summary>
        private SipController sipController = SipController.Instance;

        /// <summary>
        /// The cast throws if the application's main window is not a MainWindowView. The list is
        /// created before the view model stores itself on the window, so the window never sees this
        /// object with a null list.
        /// </summary>
        public TeamStaticticsViewModel()
        {
            _MainWindowView = (MainWindowView)(Application.Current.MainWindow);
            ListTeamExtensions = new ObservableCollection<Extension>();
            _MainWindowView.TeamStaticticsViewModel = this;
        }

        /// <summary>
        /// Replacing the list also rebinds ListTeamExtensionsView to the default view of the new
        /// collection, so the selection and the view always follow the current list.
        /// </summary>
        public ObservableCollection<Extension> ListTeamExtensions
        {
            get => _ListTeamExtensions;
            set
            {
                _ListTeamExtensions = value;

                ListTeamExtensionsView = CollectionViewSource.GetDefaultView(ListTeamExtensions);

                OnPropertyChanged("ListTeamExtensions");
            }
        }
        public ICollectionView ListTeamExtensionsView
        {
            get => _ListTeamExtensionsView;
            set
            {
                // Notifies both properties, because bindings on either one depend on this view.
                _ListTeamExtensionsView = value;
                OnPropertyChanged("ListTeamExtensionsView");
                OnPropertyChanged("ListTeamExtensions");
            }
        }

        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                _SelectedIndex = value;

                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Reads return the stored height. Writes store whatever the window's calculation returns
        /// from the requested, current and default heights, so the stored value may differ from the
        /// value assigned.
        /// </summary>
        public double HeightTab {
            get
            {
                return _HeightTab;
            }
            set
            {
                _HeightTab = _MainWindowView.CalculateHeightOfUIElement(value, _HeightTab, _HeightTabByDefault);
                OnPropertyChanged("HeightTab");
            }
        }

        /// <summary>
        /// Walks the view on every read and counts items until the count equals SelectedIndex. For
        /// example, index 2 returns the third item in view order. A negative or too-large index
        /// returns null. Each read repeats the walk, and many actions read this several times.
        /// </summary>
        public Extension SelectedExtension
        {
            get
            {
                int i = 0;
                foreach (var item in ListTeamExtensionsView)
                {
                    if (SelectedIndex == i)
                    {
                        return item as Extension;
                    }
                    i++;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a new command on every read. Running it calls ActionClick for whatever is
        /// selected at that moment.
        /// </summary>
        public QueueExtensionCommand SpeedDialCallCommand
        {
            get
            {
                return new QueueExtensionCommand(obj =>
                {
                    ActionClick();
                });
            }
        }

        /// <summary>
        /// Like the other command properties except SpeedDialCallCommand, this creates the command
        /// on first read and then returns the same instance.
        /// </summary>
        public QueueExtensionCommand SizeChangedCommand
        {
            get
            {
                if (_SizeChangedCommand == null) _SizeChangedCommand = new QueueExtensionCommand(sender => SizeChanged(sender));
                return _SizeChangedCommand;
            }
        }

        /// <summary>
        /// Runs the selected action only when the sender is a Border whose Width is exactly 101 and
        /// whose Tag text is "1". Any other sender is ignored.
        /// </summary>
        private void SizeChanged(object sender)
        {
            Border border = sender as Border;
            if (border != null && border.Width == 101 && border.Tag.ToString() == "1")
            {
                ActionClick();
            }
        }
        public QueueExtensionCommand ExitForwardCommand
        {
            get
            {
                // Hide Forward Panel
                if (_ExitForwardCommand == null) _ExitForwardCommand = new QueueExtensionCommand(sender => ExitForward());
                return _ExitForwardCommand;
            }
        }

        /// <summary>
        /// Undoes the first step of the Forward action: the forward panel is hidden and the action
        /// combobox is shown again for the selected extension.
        /// </summary>
        private void ExitForward()
        {
            try
            {
                if (SelectedExtension != null)
                {
                    SelectedExtension.IsVisibleForwardPanel = false;
                    SelectedExtension.IsVisibleActionCombobox = true;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ExitForward ", e);
            }
        }

        public QueueExtensionCommand GoForwardCommand
        {
            get
            {
                if (_GoForwardCommand == null) _GoForwardCommand = new QueueExtensionCommand(sender => GoForward(sender));
                return _GoForwardCommand;
            }
        }

        /// <summary>
        /// Transfers the selected extension's linked session to the number typed into its
        /// TransferTo field. The sender argument is not read.
        /// </summary>
        private void GoForward(object sender)
        {
            try
            {
                if (SelectedExtension != null)
                {
                    // Spaces are removed before the empty check, so " 12 3 " counts as a number.
                    // "Success" and "Failed" are the result markers this method writes back into
                    // the same field, so after one attempt a second press shows the type-number
                    // warning until a new number is typed.
                    if (!string.IsNullOrEmpty(SelectedExtension.TransferTo.Trim().Replace(" ", "")) && (SelectedExtension.TransferTo != "Success" && SelectedExtension.TransferTo != "Failed"))
                    {
                        // Only checks that the softphone has some active call. The transfer itself
                        // uses the selected extension's SessionID, which can still be -1.
                        if (sipController.activeCallsList.Any())
                        {
                            bool result = _MainWindowView.SendTransferBySessionId(SelectedExtension.SessionID, SelectedExtension.TransferTo);
                            // The outcome replaces the typed number in TransferTo, so the field
                            // shows the result instead of the number.
                            if (result)
                            {
                                SelectedExtension.TransferTo = "Success";
                            }
                            else
                            {
                                SelectedExtension.TransferTo = "Failed";
                            }
                        }
                        else
                        {
                            AlertBox.Show("Attention", "Please forward active call in your extension", MessageBoxType.Warning, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        AlertBox.Show("Attention", "Please type number to forward", MessageBoxType.Warning, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: GoForward ", e);
            }
        }

        public QueueExtensionCommand EnterForwardCommand
        {
            get
            {
                if (_EnterForwardCommand == null) _EnterForwardCommand = new QueueExtensionCommand(sender => EnterKeyOnForwardAction(sender));
                return _EnterForwardCommand;
            }
        }

        /// <summary>
        /// Reruns ActionClick with the current action. When the forward panel is open the selected
        /// action is normally "Forward", so pressing Enter reaches GoForward.
        /// </summary>
        private void EnterKeyOnForwardAction(object sender)
        {
            ActionClick();
        }

        public QueueExtensionCommand LostFocusCommand
        {
            get
            {
                if (_LostFocusCommand == null) _LostFocusCommand = new QueueExtensionCommand(sender => LostFocusCommandAction());
                return _LostFocusCommand;
            }
        }

        /// <summary>
        /// Returns focus to the main window only when the selected extension reports
        /// IsSelectorInactive. Nothing happens when nothing is selected.
        /// </summary>
        private void LostFocusCommandAction()
        {
            if (SelectedExtension != null)
            {
                if (SelectedExtension.IsSelectorInactive)
                {
                    _MainWindowView.MainFocus();
                }
            }
        }

        public QueueExtensionCommand DropDownOpenedCommand
        {
            get {
                if (_DropDownOpenedCommand == null) _DropDownOpenedCommand = new QueueExtensionCommand(sender => DropDownOpenedAction());
                return _DropDownOpenedCommand;
            }
        }

        /// <summary>
        /// Rebuilds the action list from the extension itself when it has a calls list with no
        /// calls. A null Calls gives a null count, so the list is kept. With no selection the
        /// property access throws, and the catch logs it.
        /// </summary>
        private void DropDownOpenedAction()
        {
            try
            {
                if (SelectedExtension.Calls?.Count == 0)
                {
                    SelectedExtension.Actions = SelectedExtension.SetActions();
                }
            } catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: DropDownOpenedAction ", e);
            }
        }

        /// <summary>
        /// Dispatches on the selected extension's ActionSelectedItem text. A value that matches no
        /// case does nothing. Errors outside the inner try blocks are logged by the outer catch.
        /// </summary>
        private void ActionClick()
        {
            try
            {
                // Team speed-dial settings, searched below for the entry whose extension_user
                // matches the selected extension. A null setting list makes that search throw, and
                // the outer catch logs it.
                var SettingsSpeedDial = Settings.Default.SpeedDialsTeamExtensions;
                if (SelectedExtension != null)
                {
                    // This holds null when no speed-dial setting has this extension user; the
                    // permission cases below then show the missing-permission warning.
                    SpeedDialsJsonMapper SettingsSpeedDialItem = SettingsSpeedDial.Where(c => c.extension_user == SelectedExtension.ExtenUser)?.FirstOrDefault();

                    switch (SelectedExtension.ActionSelectedItem)
                    {
                        case "Dial":
                            // The speed-dial key was found in ParseExtensionsFromJson by matching
                            // the extension's user name to a speed-dial phone number. An empty key
                            // shows a warning instead of dialing.
                            if (!string.IsNullOrEmpty(SelectedExtension.SpeedDial))
                            {
                                try
                                {
                                    ((MainWindowView)(Application.Current.MainWindow)).CreateCall(SelectedExtension.SpeedDial, "", "");

                                }
                                catch (Exception e)
                                {
                                    MilelixLogger.LOGGER.ErrorException("ERROR: ActionClick: " + SelectedExtension.ActionSelectedItem + " ", e);

                                } finally
                                {
                                    // Runs whether or not CreateCall threw. Every extension is
                                    // relinked to the first active call whose caller name or
                                    // caller ID equals its speed-dial key, or set to -1, so the
                                    // new call gets attached to the extension that was dialed.
                                    foreach (Extension elementExtension in ListTeamExtensions)
                                    {
                                        var activeCallBySpeedDial = _MainWindowView.ActiveCalls.Where(c => c.callerName == elementExtension.SpeedDial || c.CallerID == elementExtension.SpeedDial)?.FirstOrDefault();
                                        elementExtension.SessionID = activeCallBySpeedDial?.SessionID ?? -1;
                                    }
                                    if (!SelectedExtension.Actions.Contains("Hangup")) AddActions(SelectedExtension);
                                    // Selects position 1. For example, with Actions
                                    // ["Dial","Hangup","Forward"] this picks "Hangup". If
                                    // AddActions rebuilt the list without "Hangup", index 1 is set
                                    // together with the first action's text.
                                    SetActionItem(SelectedExtension, 1, SelectedExtension.Actions.Contains("Hangup")? SelectedExtension.Actions[1]: SelectedExtension.Actions[0]);


                                }
                            }
                            else
                            {
                                AlertBox.Show("Attention", firstPartWarningMessage + "a" + Environment.NewLine + "speed dial number", MessageBoxType.Warning, MessageBoxImage.Warning);
                            }
                            break;
                        case "Hangup":
                            try
                            {
                                // When the extension has no linked session and incoming calls
                                // exist, the first incoming call whose caller name or caller ID
                                // equals the extension's CallerNumber supplies the ID.
                                TaskBarHelper.StopFlashingWindow();

                                if (SelectedExtension.SessionID == -1 && _MainWindowView.IncomingCalls.Count > 0)
                                {
                                    var activeCallBySpeedDial = _MainWindowView.IncomingCalls.Where(c => c.callerName == SelectedExtension.CallerNumber || c.CallerID == SelectedExtension.CallerNumber)?.FirstOrDefault();
                                    SelectedExtension.SessionID = activeCallBySpeedDial?.SessionID ?? -1;
                                }

                                int _SessionID = SelectedExtension.SessionID;

                                // Both calls receive the same ID, including -1 when nothing was
                                // matched.
                                sipController.HangupCall(_SessionID);
                                sipController.DeclineCall(_SessionID);

                            } catch (Exception e)
                            {
                                MilelixLogger.LOGGER.ErrorException("ERROR: ActionClick: " + SelectedExtension.ActionSelectedItem + " ", e);
                            } finally
                            {
                                // Resets the selection to the first action at index 0 even when
                                // the hangup threw.
                                SetActionItem(SelectedExtension, 0, SelectedExtension.Actions[0]);
                            }
                            break;
                        case "Forward":
                            // A first press only swaps the combobox for the forward panel. A
                            // second press while the panel is visible performs the transfer.
                            if (!SelectedExtension.IsVisibleForwardPanel)
                            {
                                SelectedExtension.IsVisibleForwardPanel = true;
                                SelectedExtension.IsVisibleActionCombobox = false;
                            }
                            else
                            {
                                GoForward(null);
                            }
                            break;
                        // Whisper, Pull, Eavesdrop and Conference share one pattern. Each dials
                        // the code stored in the matching field of the extension's speed-dial
                        // setting and warns when the setting or that field is null.
                        case "Whisper":
                            if (SettingsSpeedDialItem?.whisper != null)
                            {
                                ((MainWindowView)(Application.Current.MainWindow)).CreateCall(SettingsSpeedDialItem.whisper, "", "");
                            }
                            else
                            {
                                AlertBox.Show("Attention", firstPartWarningMessage + " permission to whisper call", MessageBoxType.Warning, MessageBoxImage.Warning);
                            }
                            break;
                        case "Pull":
                            if (SettingsSpeedDialItem?.pickup != null)
                            {
                                ((MainWindowView)(Application.Current.MainWindow)).CreateCall(SettingsSpeedDialItem.pickup, "", "");
                            }
                            else
                            {
                                AlertBox.Show("Attention", firstPartWarningMessage + " permission to pull call", MessageBoxType.Warning, MessageBoxImage.Warning);
                            }
                            break;
                        case "Eavesdrop":
                            if (SettingsSpeedDialItem?.spy != null)
                            {
                                ((MainWindowView)(Application.Current.MainWindow)).CreateCall(SettingsSpeedDialItem.spy, "", "");
                            }
                            else
                            {
                                AlertBox.Show("Attention", firstPartWarningMessage + " permission to eavesdrop call", MessageBoxType.Warning, MessageBoxImage.Warning);
                            }
                            break;
                        case "Conference":
                            if (SettingsSpeedDialItem?.conference != null)
                            {
                                ((MainWindowView)(Application.Current.MainWindow)).CreateCall(SettingsSpeedDialItem.conference, "", "");
                            }
                            else
                            {
                                AlertBox.Show("Attention", firstPartWarningMessage + " permission to conference call", MessageBoxType.Warning, MessageBoxImage.Warning);
                            }
                            break;
                    }
                }
            } catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ActionClick ", e);
            }
        }

        /// <summary>
        /// With null data nothing changes. Otherwise the list is cleared and rebuilt, so any
        /// session link or action state on the old Extension objects is dropped. The catch sits
        /// outside the loop, so a failure on one entry leaves only the entries added before it.
        /// </summary>
        public void ParseExtensionsFromJson(object data, string fileName = "")
        {//התקבלה רשימת כל השלוחות
            try
            {
                if (data != null)
                {
                    // If the message has no extensions array, the foreach below throws after the
                    // list has already been cleared, and the list stays empty.
                    TeamStatisticsAllExtensionsJsonMapper.RootObject rootObject = JsonConvert.DeserializeObject<TeamStatisticsAllExtensionsJsonMapper.RootObject>(data.ToString());


                    List<TeamStatisticsAllExtensionsJsonMapper.Extension> li = rootObject.extensions;

                    if (ListTeamExtensions.Count != 0)
                    {
                        ListTeamExtensions.Clear();
                    }

                    foreach (var element in li)
                    {

                        // The status-update time is divided by 1000 and rounded to an int:
                        // 12345678 becomes 12345.678 and then 12346. The returned array is read by
                        // position: [0] is the time-span text, [1] is the period text and [2] is
                        // the interval in seconds as text.
                        string[] _calculate = QueueMonitoringViewModel.CalculateDifferenceTimeStamps(Convert.ToInt32(Convert.ToDouble(element.representativeUpdated) / 1000), rootObject.servertime, this, string.Empty, element.lastAnsweredCallEventEpoch, element.lastCallEventEpoch, element.representativeStatus);

                        string _ExtensionDisplayName = element.userName;
                        string _TextStatusPeriod = _calculate[1];
                        string _TextStatusPeriodTimeSpanFormat = _calculate[0];
                        // An empty interval text counts as 0. Non-numeric text throws and ends the
                        // rebuild.
                        var _Interval = Convert.ToInt32(string.IsNullOrEmpty(_calculate[2]) ? "0" : _calculate[2]);
                        // Direction and call status start empty until a per-extension call message
                        // fills them.
                        string _Direction = string.Empty;
                        string _CallStatus = string.Empty;
                        int _CurrentRepresentativeStatusID = element.representativeStatus;
                        string _CurrentRepresentativeStatus = GetExtensionStatusByCallType(string.Empty, element.representativeStatus);
                        string _ExtenUser = element.extenUser;
                        // Null when the window has no speed-dial list or no entry whose phone
                        // number equals the user name. Dial then shows its missing-speed-dial
                        // warning.
                        string _SpeedDial = _MainWindowView.SpeedDialObserv?.Where(c => c.PhoneNumber == element.userName)?.FirstOrDefault()?.SpeedDialKey;
                        int _UserID = Convert.ToInt32(element.userID);

                        Extension model = new Extension(_TextStatusPeriod, _TextStatusPeriodTimeSpanFormat, _Interval, _Direction, _CallStatus, _CurrentRepresentativeStatusID, _CurrentRepresentativeStatus, _ExtenUser, element.lastCallEventEpoch, element.lastAnsweredCallEventEpoch, rootObject.servertime, _ExtensionDisplayName, _SpeedDial, _UserID);
                        ListTeamExtensions.Add(model);
                        // Raised once per added entry, not once after the loop.
                        OnPropertyChanged("ListTeamExtensions");
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ParseExtensionsFromJson ", e);
            }
        }

        /// <summary>
        /// Applies a call update to the extension with the same ExtenUser. A message for an unknown
        /// extension is ignored. The extension's Calls is replaced first, so AddActions later reads
        /// the new calls.
        /// </summary>
        public void ParseExtensionFromJson(object data)
        {
            try
            {
                TeamStatisticsExtensionJsonMapper.RootObject rootObject = JsonConvert.DeserializeObject<TeamStatisticsExtensionJsonMapper.RootObject>(data.ToString());
                TeamStatisticsExtensionJsonMapper.Data _Data = rootObject.data;

                Extension model = ListTeamExtensions.Where(c => c.ExtenUser == _Data.extenUser).FirstOrDefault();
                if (model != null)
                {
                    model.Calls = _Data.calls;

                    // Compared exactly as sent, so case matters, unlike the uppercase check in
                    // ParseExtensionStatusUpdateFromJson.
                    if (rootObject.reason != "HANGUP")
                    {
                        // The loop with break applies only the call with the highest ivrid. For
                        // example, calls with ivrid 7 and 9 update the extension from 9. With no
                        // calls nothing is applied.
                        foreach (var item in _Data.calls.OrderByDescending(c => c.ivrid))
                        {
                            SetExtensionByCallData(model, item, rootObject.servertime, false);
                            break;
                        }

                    }
                    else
                    {
                        if (_Data.calls.Count == 0)//במידה והיה הנתק והשיחה ממנו הושלמה
                        {
                            // The server time is passed as both the start and the current time,
                            // with zero epochs and status, so the duration restarts from the
                            // moment of the hangup.
                            string[] _calculate = QueueMonitoringViewModel.CalculateDifferenceTimeStamps(rootObject.servertime, rootObject.servertime, this, "", 0, 0, 0);

                            model.CallStatus = string.Empty;
                            model.CurrentStatusDuration = _calculate[1];
                            model.CurrentStatusDurationTimeSpanFormat = _calculate[0];
                            model.Interval = Convert.ToInt32(string.IsNullOrEmpty(_calculate[2]) ? "0" : _calculate[2]);
                            // Servertime becomes the per-second counter that UpdateTimeInfo
                            // advances.
                            model.Servertime = model.Interval;
                            model.CallerNumber = string.Empty;
                            model.RepresentativeStatusFullName = GetExtensionStatusByCallType(string.Empty, model.RepresentativeStatus);
                            model.IsVisibleSpeedDial = false;
                            model.Direction = string.Empty;

                            var activeCallBySpeedDial = _MainWindowView.ActiveCalls.Where(c => c.callerName == model.SpeedDial || c.CallerID == model.SpeedDial)?.FirstOrDefault();
                            // A softphone call to this extension's speed-dial key may still be
                            // active after the team-side hangup, so the link is looked up again.
                            model.SessionID = activeCallBySpeedDial?.SessionID ?? -1;

                            // The selection is set before the action list is rebuilt on the next
                            // line: Dial at 0 when unlinked, Hangup at 1 when linked.
                            SetActionItem(model, model.SessionID == -1 ? 0 : 1, model.SessionID == -1 ? "Dial" : "Hangup");

                            model.Actions = model.SetActions();
                        }
                        else
                        {
                            // A hangup that leaves other calls on the extension is handled like
                            // any other update, using the newest remaining call.
                            foreach (var item in _Data.calls.OrderByDescending(c => c.ivrid))
                            {
                                SetExtensionByCallData(model, item, rootObject.servertime, false);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ParseExtensionFromJson ", e);
            }
        }

        /// <summary>
        /// Fallback link through speed-dial settings. The user part of each channel is the text
        /// between "SIP/" and the first "-": "SIP/201-0a" gives "201". A channel without "-" makes
        /// Substring throw.
        /// </summary>
        private int SetSessionIDByExtensionUser(Extension extension, TeamStatisticsExtensionJsonMapper.Call call, bool isIncomingCall = false)
        {
            int ExtensionSessionID = extension.SessionID;
            string extensionUserFromChannel1 = call.channel.Replace("SIP/", "").Substring(0, call.channel.Replace("SIP/", "").IndexOf("-"));
            string extensionUserFromChannel2 = call.channel2.Replace("SIP/", "").Substring(0, call.channel2.Replace("SIP/", "").IndexOf("-"));

            // Union drops a setting that matches both channel users, so each setting is tried
            // once.
            var setting = Settings.Default.SpeedDialsTeamExtensions.Where(_s => _s.extension_user == extensionUserFromChannel1)
                                     .Union(Settings.Default.SpeedDialsTeamExtensions.Where(_s => _s.extension_user == extensionUserFromChannel2));


            foreach (SpeedDialsJsonMapper settingResult in setting)
            {
                // This takes the two characters starting at index 3 of the conference code, for
                // example "*88123" gives "12". It is then compared with the caller name of the
                // softphone's calls, and a code shorter than 5 characters throws. A setting
                // without a conference code (no permission) cannot link a call.
                if (settingResult?.conference == null)
                    continue;
                // A conference code is always present here, because settings without one were
                // skipped above.
                var speedDialNumber = settingResult?.conference.Substring(3, 2);

                // Both branches return the first call found with an ID of 0 or more and otherwise
                // go on to the next setting. If no setting has a conference code, the extension's
                // current SessionID is returned unchanged. Otherwise, when nothing matches, the
                // result is -1.
                if (!isIncomingCall)
                {
                    ExtensionSessionID = _MainWindowView.ActiveCalls.Where(c => c.callerName == speedDialNumber)?.FirstOrDefault()?.SessionID ?? -1;
                    if (ExtensionSessionID >= 0)
                    {
                        return ExtensionSessionID;
                    }
                } else
                {
                    ExtensionSessionID = _MainWindowView.IncomingCalls.Where(c => c.callerName == speedDialNumber)?.FirstOrDefault()?.SessionID ?? -1;
                    if (ExtensionSessionID < 0)
                    {
                        continue;
                    } else
                    {
                        return ExtensionSessionID;
                    }
                }

            }
            return ExtensionSessionID;
        }

        /// <summary>
        /// With isSipInfo false, the call's fields are copied onto the extension and its duration
        /// is recomputed. In every case the session link and the action selection are then
        /// recomputed from the softphone's calls.
        /// </summary>
        private void SetExtensionByCallData(Extension extension, TeamStatisticsExtensionJsonMapper.Call call, int serverTimeStamp, bool isSipInfo = false)
        {
            if (!isSipInfo)
            {



                string[] _calculate = QueueMonitoringViewModel.CalculateDifferenceTimeStamps(call.callStarted, serverTimeStamp, this,
                    call.callstatus, call.callAnswered, call.callStarted, extension.RepresentativeStatus);

                extension.CallStatus = call.callstatus;
                extension.CurrentStatusDuration = _calculate[1];
                extension.CurrentStatusDurationTimeSpanFormat = _calculate[0];
                extension.Interval = Convert.ToInt32(string.IsNullOrEmpty(_calculate[2]) ? "0" : _calculate[2]);
                extension.Servertime = extension.Interval;
                extension.CallerNumber = call.callerphone;
                extension.RepresentativeStatusFullName = GetExtensionStatusByCallType(call.callstatus, extension.RepresentativeStatus);
                // The speed dial stays visible except while the status is "DIALING", in any letter
                // case.
                extension.IsVisibleSpeedDial = extension.CallStatus.ToUpper() != "DIALING";
                extension.LastAnsweredCallEventEpoch = call.callAnswered;
                extension.LastCallEventEpoch = call.callStarted;
                extension.Direction = call.direction;

            }

            // Incoming calls are consulted only when there are no active calls at all. With both
            // lists empty, SessionID keeps its previous value.
            if (_MainWindowView.ActiveCalls.Count != 0)
            {
                // Tries three matches in order: the same ivrid, then the same caller name and
                // direction ignoring case, then a caller name equal to the extension's user name.
                // -1 is used when none matches. A null name or direction throws here, and the
                // calling method's catch logs it.
                extension.SessionID = _MainWindowView.ActiveCalls.Where(c => c.ivrid == call.ivrid)
                    ?.FirstOrDefault()?.SessionID
                    ?? _MainWindowView.ActiveCalls.Where(c => c.CallerName.ToUpper() == call.callername.ToUpper() && c.Direction.ToString().ToUpper() == call.direction.ToUpper())
                    ?.FirstOrDefault()?.SessionID
                    ?? _MainWindowView.ActiveCalls.Where(c => c.CallerName.ToUpper() == extension.UserName.ToUpper()).FirstOrDefault()?.SessionID ?? -1;


                if (extension.SessionID == -1)
                {
                    extension.SessionID = SetSessionIDByExtensionUser(extension, call);
                }

            }
            else if (_MainWindowView.IncomingCalls.Count != 0)
            {
                extension.SessionID = _MainWindowView.IncomingCalls.Where(c => c.ivrid == call.ivrid)
                    ?.FirstOrDefault()?.SessionID
                    ?? _MainWindowView.IncomingCalls.Where(c => c.CallerName.ToUpper() == call.callername.ToUpper() && c.Direction.ToString().ToUpper() == call.direction.ToUpper())
                    ?.FirstOrDefault()?.SessionID
                    ?? _MainWindowView.IncomingCalls.Where(c => c.CallerName.ToUpper() == extension.UserName.ToUpper()).FirstOrDefault()?.SessionID ?? -1;


                if (extension.SessionID == -1)
                {
                    extension.SessionID = SetSessionIDByExtensionUser(extension, call, true);
                }

            }

            // May add Hangup and Forward, or rebuild the list, depending on the newest call's
            // channels.
            AddActions(extension);


            // When linked, index 1 is chosen with the first action containing "Hangup". For
            // example, SessionID 5 with ["Dial","Hangup","Forward"] selects "Hangup". When
            // unlinked, the current index and item are set again unchanged.
            SetActionItem(extension, extension.SessionID >= 0 ? 1 : extension.ActionSelectedIndex, extension.SessionID < 0 ? extension.ActionSelectedItem : (extension.Actions.Where(c => c.Contains("Hangup"))?.FirstOrDefault() ?? extension.ActionSelectedItem));
        }

        /// <summary>
        /// Insertions use fixed positions 1 and 2, so a one-item list ["Dial"] becomes
        /// ["Dial","Hangup","Forward"]. An empty list makes Insert(1) throw, and a null list leaves
        /// everything unchanged.
        /// </summary>
        private void AddActions(Extension extension)
        {
            // Newest call by highest ivrid. A null Calls list throws here.
            var firstCall = extension.Calls.OrderByDescending(c => c.ivrid)?.FirstOrDefault();
            // Hangup and Forward are offered when there is no call, or when this softphone's SIP
            // user appears on either channel of the newest call. Otherwise the action list is
            // rebuilt from this extension.
            if (!(firstCall != null && !firstCall.channel.ToUpper().Contains(Settings.Default.SipUserName.ToUpper())) || firstCall.channel2.ToUpper().Contains(Settings.Default.SipUserName.ToUpper()))
            {
                if (extension.Actions != null)
                {
                    if (!extension.Actions.Any(name => name == "Hangup"))
                        extension.Actions.Insert(1, "Hangup");

                    if (!extension.Actions.Any(name => name == "Forward"))
                        extension.Actions.Insert(2, "Forward");

                    // Raised on this view model under the name "Actions", not on the extension.
                    OnPropertyChanged("Actions");
                }

            }
            else
            {
                extension.Actions = extension.SetActions();
            }

        }

        /// <summary>
        /// Handles only messages whose reason is "USERSTATUSUPDATE" in any case. The extension is
        /// matched by UserID, and updates for unknown users are ignored.
        /// </summary>
        public void ParseExtensionStatusUpdateFromJson(object data)
        {//קבלת עדכון לגבי מצב נציג ספציפי
            try
            {
                TeamStatisticsExtensionJsonMapper.RootObject rootObject = JsonConvert.DeserializeObject<TeamStatisticsExtensionJsonMapper.RootObject>(data.ToString());
                if (rootObject.reason.ToUpper() == "USERSTATUSUPDATE")
                {
                    TeamStatisticsExtensionJsonMapper.Data _Data = rootObject.data;

                    Extension model = ListTeamExtensions.Where(c => c.UserID == _Data.userID).FirstOrDefault();
                    if (model != null)
                    {
                        // The update time is given in milliseconds and divided by 1000 before the
                        // duration is computed. The Servertime counter is left as it is.
                        string[] _calculate = QueueMonitoringViewModel.CalculateDifferenceTimeStamps(Convert.ToInt32((_Data.representativeUpdated / 1000)), rootObject.servertime, this, "", 0, 0, 0);

                        model.CurrentStatusDuration = _calculate[1];
                        model.CurrentStatusDurationTimeSpanFormat = _calculate[0];
                        model.Interval = Convert.ToInt32(string.IsNullOrEmpty(_calculate[2]) ? "0" : _calculate[2]);
                        model.RepresentativeStatus = _Data.representativeStatus;
                        model.RepresentativeStatusFullName = GetExtensionStatusByCallType(string.Empty, _Data.representativeStatus);
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ParseExtensionStatusUpdateFromJson ", e);
            }
        }

        /// <summary>
        /// Returns an empty string when no login status has this ID or when several do. The null
        /// access or the SingleOrDefault exception is caught and logged.
        /// </summary>
        private string GetStatusByID(int statusID)
        {
            string StatusName = string.Empty;
            try
            {
                StatusName = MilelixLogin.LoginStatusList.Where(c => c.LoginStatusId == statusID).SingleOrDefault().LoginStatusName;

            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("LoadUserStatusComboErrorException exception", e);
            }

            return StatusName;
        }

        /// <summary>
        /// Each call advances every extension's Servertime by one, even when it has no duration
        /// text. Only extensions with duration text have that text recomputed from the stored
        /// time-span text, their Interval and the new counter value. For example, a counter at 30
        /// is passed as 31.
        /// </summary>
        public void UpdateTimeInfo()
        {
            try
            {
                if (ListTeamExtensions != null && ListTeamExtensions.Count != 0)
                {
                    foreach (var item in ListTeamExtensions)
                    {
                        var serverTime = ++item.Servertime;

                        if (!string.IsNullOrEmpty(item.CurrentStatusDuration))
                        {
                            //parse timespan time and then convert to secs and then calculate to display
                            string TextStatusPeriodTimeSpanFormat = item.CurrentStatusDurationTimeSpanFormat;
                            int stateOfTime = serverTime;
                            string[] _timeStampCalculateSeconds = QueueMonitoringViewModel.CalculateSecondsWaitingEverySecond(TextStatusPeriodTimeSpanFormat, item.Interval, stateOfTime);

                            item.CurrentStatusDuration = _timeStampCalculateSeconds[1];
                            item.CurrentStatusDurationTimeSpanFormat = _timeStampCalculateSeconds[0];
                            item.Servertime = serverTime;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: UpdateTeamExtensions ", e);
            }

        }

        /// <summary>
        /// The result comes only from the status ID through GetStatusByID.
        /// </summary>
        public string GetExtensionStatusByCallType(string callType, int representativeStatus)
        {
            string ExtensionStatus = string.Empty;

            ExtensionStatus = GetStatusByID(representativeStatus);

            return ExtensionStatus;
        }

        /// <summary>
        /// Sets the index before the item.
        /// </summary>
        protected internal void SetActionItem(Extension extension, int index, string value)
        {
            extension.ActionSelectedIndex = index;
            extension.ActionSelectedItem = value;

        }

        /// <summary>
        /// Every extension linked to the removed session is unlinked and reset to Dial at index 0.
        /// The walk goes over the view, which contains the same items as the list.
        /// </summary>
        protected internal void SetSessionIDafterRemoveCall(int sessionId)
        {
            foreach (var item in ListTeamExtensionsView)
            {
                var extension = item as Extension;
                if (extension.SessionID == sessionId)
                {
                    extension.SessionID = -1;

                    SetActionItem(extension, 0, "Dial");
                }

            }

        }

        /// <summary>
        /// Relinks sessions and actions for every call without changing call fields, since
        /// isSipInfo is true and the zero server time is then unused. Each call overwrites the
        /// previous link, so the last call in list order decides it. An exception stops the
        /// remaining extensions.
        /// </summary>
        protected internal void UpdateSipInfo()
        {
            try
            {
                foreach (var extension in ListTeamExtensions)
                {
                    foreach (var call in extension.Calls)
                    {
                        SetExtensionByCallData(extension, call, 0, true);
                    }

                }
            } catch(Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("UpdateSipInfo exception", e);
            }
        }
    }
}
