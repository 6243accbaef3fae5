/*
 * Holds one representative string for data binding, and raises a change notification on every
 * assignment, including the one made in the constructor.
 */
namespace DradaTra.ViewModels

{
    public class Summery : ViewModelBase
    {
        private string _Representative;

        public string Representative
        {
            get { return _Representative; }
            set { _Representative = value; OnPropertyChanged("Representative"); }
        }

        public Summery(string representative)
        {
            Representative = representative;

        }



    }

}
