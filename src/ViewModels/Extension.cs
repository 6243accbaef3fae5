/*
 * Holds one extension (user line) row of team statistics for data binding. Each property writes
 * its backing field and raises a change notification with its own name. The constructor passes the
 * supplied status, caller, timing and user values through those setters. It also starts an empty
 * call list, hides the speed dial panel, preselects "Dial" as the action and fills the action list
 * from SetActions. Setting RepresentativeStatusFullName to "Log out" overwrites
 * RepresentativeStatus. CallStatus is read back upper-cased.
 */
using System;
using System.Collections.Generic;
using DradaTra.Helpers;
using System.Collections.ObjectModel;

namespace DradaTra.ViewModels
{
    public class Extension : ViewModelBase
    {
        #region Binding Properties

        /// <summary>
        /// The list elements are TeamStatisticsExtensionJsonMapper.Call objects, not the Call view
        /// model from this namespace.
        /// </summary>
        private List<TeamStatisticsExtensionJsonMapper.Call> _Calls;

        /// <summary>
        /// Many backing fields are public. Assigning them directly skips the setter, so no change
        /// notification reaches bound views; use the properties to keep the display in step.
        /// </summary>
        public int _UserID;
        public string _UserName;
        public int _Number;
        public string _ExtenUser;
        public Summery _Summery;
        public int _OnlineUserID;
        public int _Representative;
        public int _RepresentativeStatus;
        public int _LastCallEventEpoch;
        public int _LastAnsweredCallEventEpoch;
        public int _LastHangupCallEpoch;
        public object _RepresentativeUpdated;
        public string _PeerStatus;
        public string _CurrentStatusDuration;
        public string _CurrentStatusDurationTimeSpanFormat;
        public int _Interval;
        public string _CallStatus;
        public string _CallerNumber;
        private int _Servertime;
        private string _RepresentativeStatusFullName;
        private bool _IsVisibleSpeedDial;
        private string _SpeedDial;
        private int _ActionSelectedIndex;
        private string _ActionSelectedItem;
        private bool _IsVisibleForwardPanel;
        /// <summary>
        /// Starts as two spaces rather than an empty string, so a bound text element begins with
        /// non-empty content.
        /// </summary>
        private string _TransferTo = "  ";
        private string _Direction;
        private int _SessionID;
        private bool _IsSelectorInactive = false;
        /// <summary>
        /// The action selector starts visible; the constructor does not change this flag.
        /// </summary>
        private bool _IsVisibleActionCombobox = true;
        private ObservableCollection<string> _Actions;
        public string CurrentStatusDuration
        {
            get => _CurrentStatusDuration;
            set
            {
                _CurrentStatusDuration = value;
                OnPropertyChanged("CurrentStatusDuration");
            }
        }

        public string CurrentStatusDurationTimeSpanFormat
        {
            get => _CurrentStatusDurationTimeSpanFormat;
            set
            {
                _CurrentStatusDurationTimeSpanFormat = value;
                OnPropertyChanged("CurrentStatusDurationTimeSpanFormat");
            }
        }

        public int Interval
        {
            get => _Interval;
            set
            {
                _Interval = value;
                OnPropertyChanged("Interval");
            }
        }

        public string CallStatus
        {
            // The stored value is upper-cased on every read, e.g. a stored "ringing" reads as
            // "RINGING". ToUpper is called on the field itself, so a non-null value must be
            // assigned before the property is read.
            get => _CallStatus.ToUpper();
            set
            {
                _CallStatus = value;
                OnPropertyChanged("CallStatus");
            }
        }

        public string CallerNumber
        {
            get => _CallerNumber;
            set
            {
                _CallerNumber = value;
                OnPropertyChanged("CallerNumber");
            }
        }

        public List<TeamStatisticsExtensionJsonMapper.Call> Calls
        {
            get => _Calls;
            set
            {
                _Calls = value;
                OnPropertyChanged("Calls");
            }
        }

        public int UserID
        {
            get => _UserID;
            set
            {
                _UserID = value;
                OnPropertyChanged("UserID");
            }
        }

        public string UserName
        {
            get => _UserName;
            set
            {
                _UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        public int Number
        {
            get => _Number;
            set
            {
                _Number = value;
                OnPropertyChanged("Number");
            }
        }

        public string ExtenUser
        {
            get => _ExtenUser;
            set
            {
                _ExtenUser = value;
                OnPropertyChanged("ExtenUser");
            }
        }

        public Summery Summery
        {
            get => _Summery;
            set
            {
                _Summery = value;
                OnPropertyChanged("Summery");
            }
        }

        public int OnlineUserID
        {
            get => _OnlineUserID;
            set
            {
                _OnlineUserID = value;
                OnPropertyChanged("OnlineUserID");
            }
        }

        public int RepresentativeStatus
        {
            get => _RepresentativeStatus;
            set
            {
                _RepresentativeStatus = value;
                OnPropertyChanged("RepresentativeStatus");
            }
        }

        public string RepresentativeStatusFullName
        {
            get => _RepresentativeStatusFullName;
            set
            {
                _RepresentativeStatusFullName = value;
                // Exact, case-sensitive match. Only "Log out" sets RepresentativeStatus to
                // Int32.MaxValue; that change raises its own notification before the one for this
                // property. Any other text leaves RepresentativeStatus as it was.
                if (value == "Log out")
                {
                    RepresentativeStatus = Int32.MaxValue;
                }
                OnPropertyChanged("RepresentativeStatusFullName");
            }
        }

        public int Representative
        {
            get => _Representative;
            set
            {
                _Representative = value;
                OnPropertyChanged("Representative");
            }
        }

        public int LastCallEventEpoch
        {
            get => _LastCallEventEpoch;
            set
            {
                _LastCallEventEpoch = value;
                OnPropertyChanged("LastCallEventEpoch");
            }
        }

        public int LastAnsweredCallEventEpoch
        {
            get => _LastAnsweredCallEventEpoch;
            set
            {
                _LastAnsweredCallEventEpoch = value;
                OnPropertyChanged("LastAnsweredCallEventEpoch");
            }
        }

        public int LastHangupCallEpoch
        {
            get => _LastHangupCallEpoch;
            set
            {
                _LastHangupCallEpoch = value;
                OnPropertyChanged("LastHangupCallEpoch");
            }
        }

        public object RepresentativeUpdated
        {
            get => _RepresentativeUpdated;
            set
            {
                _RepresentativeUpdated = value;
                OnPropertyChanged("RepresentativeUpdated");
            }
        }

        public string PeerStatus
        {
            get => _PeerStatus;
            set
            {
                _PeerStatus = value;
                OnPropertyChanged("PeerStatus");
            }
        }
        public int Servertime
        {
            get => _Servertime;
            set
            {
                _Servertime = value;
                OnPropertyChanged("Servertime");
            }
        }
        public bool IsVisibleSpeedDial
        {
            get
            {
                return _IsVisibleSpeedDial;
            }
            set
            {
                _IsVisibleSpeedDial = value;
                OnPropertyChanged("IsVisibleSpeedDial");
            }
        }

        public string SpeedDial
        {
            get
            {
                return _SpeedDial;
            }
            set
            {
                _SpeedDial = value;
                OnPropertyChanged("SpeedDial");
            }
        }

        public int ActionSelectedIndex
        {
            get
            {
                return _ActionSelectedIndex;
            }
            set
            {
                _ActionSelectedIndex = value;
                OnPropertyChanged("ActionSelectedIndex");
            }
        }

        public string ActionSelectedItem
        {
            get
            {
                return _ActionSelectedItem;
            }
            set
            {
                _ActionSelectedItem = value;
                OnPropertyChanged("ActionSelectedItem");
            }
        }

        public bool IsVisibleForwardPanel
        {
            get
            {
                return _IsVisibleForwardPanel;
            }
            set
            {
                _IsVisibleForwardPanel = value;
                OnPropertyChanged("IsVisibleForwardPanel");
            }
        }
        public bool IsVisibleActionCombobox
        {
            get
            {
                return _IsVisibleActionCombobox;
            }
            set
            {
                _IsVisibleActionCombobox = value;
                OnPropertyChanged("IsVisibleActionCombobox");
            }
        }
        public string TransferTo
        {
            get
            {
                return _TransferTo;
            }
            set
            {
                _TransferTo = value;
                OnPropertyChanged("TransferTo");
            }
        }
        public string Direction
        {
            get
            {
                return _Direction;
            }
            set
            {
                _Direction = value;
                OnPropertyChanged("Direction");
            }
        }

        public int SessionID
        {
            get
            {
                return _SessionID;
            }
            set
            {
                _SessionID = value;
                OnPropertyChanged("SessionID");
            }
        }

        public bool IsSelectorInactive
        {
            get
            {
                return _IsSelectorInactive;
            }
            set
            {
                _IsSelectorInactive = value;
                OnPropertyChanged("IsSelectorInactive");
            }
        }
        public ObservableCollection<string> Actions
        {
            get => _Actions;
            set
            {
                _Actions = value;
                OnPropertyChanged("Actions");
            }
        }
        #endregion Binding Properties

        /// <summary>
        /// All values are required. The user ID is assigned last and the action list is built at
        /// the end.
        /// </summary>
        public Extension(string currentStatusDuration,
            string currentStatusDurationTimeSpanFormat,
            int interval,
            string callStatus,
            string callerNumber,
            int representativeStatus,
            string representativeStatusFullName,
            string extenUser,
            int lastCallEventEpoch,
            int lastAnsweredCallEventEpoch,
            int serverTime,
            string userName,
            string speedDial,
            int userID)
        {
            // Calls starts as an empty list, so readers can enumerate it without a null check.
            Calls = new List<TeamStatisticsExtensionJsonMapper.Call>();
            CurrentStatusDuration = currentStatusDuration;
            CurrentStatusDurationTimeSpanFormat = currentStatusDurationTimeSpanFormat;
            Interval = interval;
            // Whatever is passed here is what the CallStatus getter upper-cases, so a null
            // callStatus leaves the property unreadable until it is set again.
            CallStatus = callStatus;
            CallerNumber = callerNumber;
            // This order matters: the full-name setter on the next line may replace this value.
            // For example, (representativeStatus 3, "Log out") ends with RepresentativeStatus
            // equal to Int32.MaxValue, not 3.
            RepresentativeStatus = representativeStatus;
            RepresentativeStatusFullName = representativeStatusFullName;
            ExtenUser = extenUser;

            //For showing and hiding speed dial panel at the row
            IsVisibleSpeedDial = false;

            LastCallEventEpoch = lastCallEventEpoch;
            LastAnsweredCallEventEpoch = lastAnsweredCallEventEpoch;
            Servertime = serverTime;
            UserName = userName;
            SpeedDial = speedDial;
            // Index 0 and the text "Dial" both point at the first entry SetActions adds; keep them
            // in step if that list is reordered.
            ActionSelectedIndex = 0;
            ActionSelectedItem = "Dial";
            UserID = userID;
            // Each extension gets its own new collection, so changing one row's actions does not
            // affect other rows.
            Actions = SetActions();
        }
        /// <summary>
        /// Builds a new collection on every call with five entries in a fixed order: Dial, Whisper,
        /// Pull, Eavesdrop, Conference. ActionSelectedIndex refers to positions in this order.
        /// </summary>
        protected internal ObservableCollection<string> SetActions()
        {
            var actions = new ObservableCollection<string>();
            actions.Add("Dial");
            actions.Add("Whisper");
            actions.Add("Pull");
            actions.Add("Eavesdrop");
            actions.Add("Conference");

            return actions;
        }
    }
}
