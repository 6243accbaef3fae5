/*
 * Holds the live state of one phone call (session id, caller, hold flag, call state and start
 * time) and raises PropertyChanged so bound views can refresh. The change notice is raised by
 * SessionID, CallerID, CallerName, OnHold and State. HumanCallTime is recomputed from the start
 * time on every read. Assigning it only raises notices, so a caller can force a refresh. Static
 * dictionaries and LastPopupURL are shared by every instance.
 */
using static System.String;
using System.ComponentModel;
using System;
using System.Collections.Concurrent;
using System.Text;

namespace DradaTra.Helpers
{
    public class ActiveCall : INotifyPropertyChanged
    {
        public bool isRecorded = false;
        public bool isUnRecorded = false;
        public string ivrid;
        private int sessionID = 0;
        private string callerID = Empty;
        public string callerName = Empty;
        private bool selected = false;
        private bool selectedToTransfer = false;
        private bool onHold = false;
        private int line = 0;
        /// <summary>
        /// resetCallTime moves this value, while OriginalCallStartTime is left alone and keeps the
        /// construction time unless it is set directly.
        /// </summary>
        private DateTime callStartTime = DateTime.Now;
        public DateTime OriginalCallStartTime = DateTime.Now;
        public bool hasDuration = false;
        public bool isMissed = false;
        public string TransferredTo = Empty;
        private CALL_DIRECTION direction;
        private CALL_STATES state = CALL_STATES.unknown;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Being static, these dictionaries are shared across all calls and threads, and
        /// ConcurrentDictionary lets several threads add and read entries without extra locking.
        /// </summary>
        public static ConcurrentDictionary<int, StringBuilder> inviteHeaders
             = new ConcurrentDictionary<int, StringBuilder>();
        public static ConcurrentDictionary<int, StringBuilder> openedInviteHeaders
             = new ConcurrentDictionary<int, StringBuilder>();
        public static ConcurrentDictionary<int, string> popupButtonHeaders
            = new ConcurrentDictionary<int, string>();
        public static ConcurrentDictionary<string, int> popupStatus
            = new ConcurrentDictionary<string, int>();
        public static string LastPopupURL = "";


        public int SessionID
        {
            get { return sessionID; }
            set
            {
                sessionID = value;
                OnPropertyChanged("SessionID");
            }
        }

        public string CallerID
        {
            get
            {
                return callerID;
            }
            set
            {
                callerID = value;
                OnPropertyChanged("CallerID");
            }
        }
        public string CallerName
        {
            get
            {
                return callerName;
            }
            set
            {
               callerName = value;
               OnPropertyChanged("CallerName");
            }
        }
        /// <summary>
        /// Selected, SelectedToTransfer, Line and Direction raise no change notice, so bound views
        /// do not update when they are set.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
            }
        }
        public bool SelectedToTransfer
        {
            get
            {
                return selectedToTransfer;
            }
            set
            {
                selectedToTransfer = value;
            }
        }
        public bool OnHold
        {
            get
            {
                return onHold;
            }
            set
            {
                onHold = value;

                OnPropertyChanged("OnHold");
            }
        }

        public int Line
        {
            get { return line; }
            set
            {
                line = value;
            }
        }

        public CALL_DIRECTION Direction
        {
            get { return direction; }
            set
            {
                direction = value;
            }
        }

        public CALL_STATES State
        {
            get { return state; }
            set
            {
                state = value;
                OnPropertyChanged("State");
            }
        }

        /// <summary>
        /// Setting State raises a notice for "State" only, not "InCall", so a view bound to InCall
        /// is not told when it changes.
        /// </summary>
        public bool InCall { get { return state != CALL_STATES.unknown; } }

        public String HumanCallTime
        {
            // Gives the elapsed time since callStartTime, for example 00:01:15 for a call started
            // 75 seconds ago. The hh format shows only the hours part of the span, so 25 hours
            // reads as 01:00:00.
            get { return (DateTime.Now.Subtract(callStartTime)).ToString(@"hh\:mm\:ss"); }

            // The assigned value is ignored, and any assignment just raises notices for "CallTime"
            // and "HumanCallTime" so bound views read the elapsed time again, for example on a
            // timer tick.
            set
            {
               OnPropertyChanged("CallTime");
               OnPropertyChanged("HumanCallTime");
            }
        }

        public DateTime CallStart
        {
            get { return callStartTime; }
        }

        /// <summary>
        /// Restarts the elapsed-time clock without raising a notice, so a view shows 00:00:00 only
        /// after its next refresh.
        /// </summary>
        public void resetCallTime()
        {
            callStartTime = DateTime.Now;
        }


        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

}
