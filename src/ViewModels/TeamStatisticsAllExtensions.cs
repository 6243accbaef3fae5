/*
 * Holds a team statistics snapshot for data binding: the server time, an error code with its
 * description, and the collection of Extension rows. Each property raises a change notification
 * when replaced, and the constructor starts Extensions as an empty collection.
 */
using System.Collections.ObjectModel;

namespace DradaTra.ViewModels
{
    public class TeamStatisticsAllExtensions : ViewModelBase
    {


        #region Binding Properties

        private ObservableCollection<Call> _Calls;

        private int _Servertime;
        private ObservableCollection<Extension> _Extensions;
        private int _ErrorCode;
        private string _ErrorDesc;


        #endregion Binding Properties

        /// <summary>
        /// The error code and description are stored as given; this class does not act on them.
        /// </summary>
        public TeamStatisticsAllExtensions(int servertime, int errorCode, string errorDesc)
        {
            Servertime = servertime;
            ErrorCode = errorCode;
            ErrorDesc = errorDesc;
            Extensions = new ObservableCollection<Extension>();
        }


        #region Binding Properties


        public int Servertime
        {
            get
            {
                return _Servertime;
            }
            set
            {
                _Servertime = value;
                OnPropertyChanged("Servertime");
            }
        }

        /// <summary>
        /// Adding or removing extensions raises collection notifications; assigning a new
        /// collection raises "Extensions" instead.
        /// </summary>
        public ObservableCollection<Extension> Extensions
        {
            get
            {
                return _Extensions;
            }

            set
            {
                _Extensions = value;
                OnPropertyChanged("Extensions");
            }
        }

        public int ErrorCode
        {
            get
            {
                return _ErrorCode;
            }
            set
            {
                _ErrorCode = value;
                OnPropertyChanged("ErrorCode");
            }
        }

        public string ErrorDesc
        {
            get
            {
                return _ErrorDesc;
            }
            set
            {
                _ErrorDesc = value;
                OnPropertyChanged("ErrorDesc");
            }
        }

        #endregion Binding Properties



    }
}
