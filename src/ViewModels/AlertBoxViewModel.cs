/*
 * Bindable state for an alert box: a color string, four visibility flags for footers and
 * rectangles, and an integer icon selector. Each setter stores its value and raises a change
 * notification, via ViewModelBase's OnPropertyChanged, under the property's own name.
 */
namespace DradaTra.ViewModels
{
    public class AlertBoxViewModel : ViewModelBase
    {
        private string _Color;
        private bool _IsVisibleFirstFooter;
        private bool _IsVisibleSecondFooter;
        private bool _IsVisibleFirstRectangle;
        private bool _IsVisibleSecondRectangle;
        private int _ErrorIcon;
        public string Color
        {
            get { return _Color; }
            // There is no equality check, so assigning the same value still raises a notification
            // and bound views re-read it.
            set
            {
                this._Color = value;
                OnPropertyChanged("Color");
            }
        }
        /// <summary>
        /// The property names passed to OnPropertyChanged must match the properties exactly,
        /// or bindings will not update.
        /// </summary>
        public bool IsVisibleFirstFooter
        {
            get { return _IsVisibleFirstFooter; }
            set
            {

                this._IsVisibleFirstFooter = value;
                OnPropertyChanged("IsVisibleFirstFooter");
            }
        }

        public bool IsVisibleSecondFooter
        {
            get { return _IsVisibleSecondFooter; }
            set
            {
                this._IsVisibleSecondFooter = value;
                OnPropertyChanged("IsVisibleSecondFooter");
            }
        }

        public bool IsVisibleFirstRectangle
        {
            get { return _IsVisibleFirstRectangle; }
            set
            {
                this._IsVisibleFirstRectangle = value;
                OnPropertyChanged("IsVisibleFirstRectangle");
            }
        }

        /// <summary>
        /// Each visibility flag is an independent bool, and nothing here keeps the first and second
        /// variants mutually exclusive.
        /// </summary>
        public bool IsVisibleSecondRectangle
        {
            get { return _IsVisibleSecondRectangle; }
            set
            {
                this._IsVisibleSecondRectangle = value;
                OnPropertyChanged("IsVisibleSecondRectangle");
            }
        }

        /// <summary>
        /// This class gives no meaning to particular icon numbers; it only stores the value and
        /// announces the change.
        /// </summary>
        public int ErrorIcon
        {
            get { return _ErrorIcon; }
            set
            {
                this._ErrorIcon = value;
                OnPropertyChanged("ErrorIcon");
            }
        }
    }
}
