/*
 * Holds a named status entry with a time string. OnPropertyChanged raises the event only when
 * something has subscribed, and Name and Time are plain auto-properties.
 */
using System.ComponentModel;

namespace DradaTra.Helpers
{
    public class StatusLogItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string Name { get; set; }

        public string Time { get; set; }
    }
}
