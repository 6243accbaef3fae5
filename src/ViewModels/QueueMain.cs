/*
 * Represents one queue for data binding: its ID, name, longest waiting time, server time, expanded
 * and color state, the collection of waiting Call rows and a QueueHeaderAdditional with its
 * summary counters. The constructor starts both the call collection and the header fresh, so
 * neither is null afterwards. Every property setter raises a change notification under its own
 * name.
 */
using System.Collections.ObjectModel;
using DradaTra.Helpers;
using System.Windows.Media;
using System.Windows;

namespace DradaTra.ViewModels
{
    public class QueueMain : ViewModelBase
    {
        #region Binding Properties

        private QueueHeaderAdditional _QueueHeaderAdditional;
        /// <summary>
        /// An ObservableCollection, so adding or removing calls updates bound lists without
        /// replacing the property.
        /// </summary>
        private ObservableCollection<Call> _Calls;
        private int _QueueID;
        private string _QueueName;
        /// <summary>
        /// A separate value from QueueHeaderAdditional.MaxTimeWaiting: this one defaults to an
        /// empty string, while the header's defaults to "00:00".
        /// </summary>
        private string _MaxTimeWaiting;
        private int _ServerTime;
        private bool _IsExpanded;
        private Color _Color;
        private bool _IsVisibleGridBottom;

        #endregion Binding Properties

        /// <summary>
        /// Only the queue ID is required; the name and waiting time default to empty strings and
        /// the server time to 0.
        /// </summary>
        public QueueMain(int queueID, string queueName = "", string maxTimeWaiting = "", int servertime = 0)
        {
            QueueID = queueID;
            QueueName = queueName;
            MaxTimeWaiting = maxTimeWaiting;
            ServerTime = servertime;
            Calls = new ObservableCollection<Call>();
            // A header with all its constructor defaults: zero counts and "00:00"-style time
            // strings.
            QueueHeaderAdditional = new QueueHeaderAdditional();
        }

        #region Binding Properties

        public ObservableCollection<Call> Calls
        {
            get { return _Calls; }
            set
            {
                _Calls = value;
                OnPropertyChanged("Calls");
            }
        }

        public string QueueName
        {
            get => _QueueName;
            set
            {
                _QueueName = value;
                OnPropertyChanged("QueueName");
            }
        }


        public string MaxTimeWaiting
        {
            get => _MaxTimeWaiting;
            set
            {
                _MaxTimeWaiting = value;
                OnPropertyChanged("MaxTimeWaiting");
            }
        }

        public int ServerTime
        {
            get => _ServerTime;
            set
            {
                _ServerTime = value;
                OnPropertyChanged("ServerTime");
            }
        }

        /// <summary>
        /// Starts collapsed (false); binding code changes it through the setter.
        /// </summary>
        public bool IsExpanded
        {
            get => _IsExpanded;
            set
            {
                _IsExpanded = value;
                OnPropertyChanged("IsExpanded");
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

        public int QueueID
        {
            get => _QueueID;
            set
            {
                _QueueID = value;
                OnPropertyChanged("QueueID");
            }
        }

        public QueueHeaderAdditional QueueHeaderAdditional
        {
            get => _QueueHeaderAdditional;
            set
            {
                _QueueHeaderAdditional = value;
                OnPropertyChanged("QueueHeaderAdditional");
            }
        }

        public bool IsVisibleGridBottom
        {
            get => _IsVisibleGridBottom;
            set
            {
                _IsVisibleGridBottom = value;
                OnPropertyChanged("IsVisibleGridBottom");
            }
        }


        #endregion Binding Properties
    }
}
