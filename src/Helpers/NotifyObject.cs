using System.ComponentModel;

namespace DradaTra.Helpers
{
    /// <summary>
    /// A single value that XAML binds as Value; setting it raises PropertyChanged for Value.
    /// </summary>
    public class NotifyObject<T> : INotifyPropertyChanged
    {
        private T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }
}
