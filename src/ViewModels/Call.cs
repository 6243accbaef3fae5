/*
 * Holds one caller row of a queue for data binding. Each property stores its value and raises a
 * change notification under its own name through the base class, so a bound view refreshes
 * whenever a field is set. The constructor fills the fields from optional arguments. It then
 * derives the call button and action selector flags from them: a row whose caller ID, name,
 * position or waiting time equals the matching resource string gets both controls hidden. Color,
 * selection and the assign panel and action selection fields stay at their defaults until other
 * code sets them.
 */
using DradaTra.Helpers;
using System.Windows.Media;
using System.Windows;
using MilelixRealtimeAPI;

namespace DradaTra.ViewModels
{
    public class Call : ViewModelBase
    {
        #region Binding Properties

        private string _CallerID;
        private string _CallerName;
        private string _Position;
        private string _SecondsWaiting;
        /// <summary>
        /// Joining time kept as an int, unlike the other caller fields, which are strings; the
        /// constructor defaults it to 0.
        /// </summary>
        private int _JoinTimeStamp;
        private string _IvrUniqueID;
        private bool _IsVisibleCallButton;
        private Color _Color;
        private string _Actions;
        /// <summary>
        /// Starts hidden through the field initializer, so no change notification is raised for
        /// this initial value.
        /// </summary>
        private bool _IsVisibleAssignToPanel = false;
        /// <summary>
        /// This initial true is always replaced in the constructor by the value derived from the
        /// resource-string comparison.
        /// </summary>
        private bool _IsVisibleActionCombobox = true;
        private int _ActionSelectedIndex;
        private string _ActionSelectedItem;
        private bool _IsSelected;
        public string CallerName
        {
            get => _CallerName;
            set
            {
                _CallerName = value;
                OnPropertyChanged("CallerName");
            }
        }

        public string CallerID
        {
            get => _CallerID;
            set
            {
                _CallerID = value;
                OnPropertyChanged("CallerID");
            }
        }

        public string Position
        {
            get => _Position;
            set
            {
                _Position = value;
                OnPropertyChanged("Position");
            }
        }
        public string SecondsWaiting
        {
            get => _SecondsWaiting;
            set
            {
                _SecondsWaiting = value;
                OnPropertyChanged("SecondsWaiting");
            }
        }

        public int JoinTimeStamp
        {
            get => _JoinTimeStamp;
            set
            {
                _JoinTimeStamp = value;
                OnPropertyChanged("JoinTimeStamp");
            }
        }

        public string IvrUniqueID
        {
            get => _IvrUniqueID;
            set
            {
                _IvrUniqueID = value;
                OnPropertyChanged("IvrUniqueID");
            }
        }
        public bool IsVisibleCallButton
        {
            get => _IsVisibleCallButton;
            set
            {
                _IsVisibleCallButton = value;
                OnPropertyChanged("IsVisibleCallButton");
            }
        }

        public Color Color
        {
            get => _Color;
            set
            {
                _Color = value;
                OnPropertyChanged("Color");
            }
        }

        public string Actions
        {
            get => _Actions;
            set
            {
                _Actions = value;
                OnPropertyChanged("Actions");
            }
        }

        public bool IsVisibleAssignToPanel
        {
            get
            {
                return _IsVisibleAssignToPanel;
            }
            set
            {
                _IsVisibleAssignToPanel = value;
                OnPropertyChanged("IsVisibleAssignToPanel");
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
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion Binding Properties

        /// <summary>
        /// Every argument is optional and defaults to an empty string or 0, so new Call() gives a
        /// row with empty text whose button and selector stay visible, as long as none of the
        /// resource strings is empty.
        /// </summary>
        public Call(string callerID = "", string callerName = "", string position = "", string secondsWaiting = "", int joinTimeStamp = 0, string ivrUniqueID = "", string actions = "")
        {
            CallerID = callerID;
            CallerName = callerName;
            Position = position;
            SecondsWaiting = secondsWaiting;
            JoinTimeStamp = joinTimeStamp;
            IvrUniqueID = ivrUniqueID;
            // The row is callable only when no field matches its resource string. For example, a
            // callerName equal to Properties.Resources.CallerName makes this false, even if the
            // ID, position and waiting time are ordinary values.
            IsVisibleCallButton = !(callerID == Properties.Resources.CallerID ||
                                callerName == Properties.Resources.CallerName ||
                                position == Properties.Resources.Position ||
                                secondsWaiting == Properties.Resources.SecondsWaiting);

            // Uses the same four comparisons as the call button flag, so both controls are shown
            // or hidden together; change both expressions if the rule changes.
            IsVisibleActionCombobox = !(callerID == Properties.Resources.CallerID ||
                    callerName == Properties.Resources.CallerName ||
                    position == Properties.Resources.Position ||
                    secondsWaiting == Properties.Resources.SecondsWaiting);

            // Here Actions is a single string, whereas Extension keeps its actions as a collection
            // of choices.
            Actions = actions;
        }


    }
}
