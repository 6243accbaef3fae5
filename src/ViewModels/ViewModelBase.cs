/*
 * Gives view models a PropertyChanged event that derived setters raise by property name; with no
 * subscriber, raising does nothing.
 */
using System.ComponentModel;

namespace DradaTra.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
