/*
 * Holds one contact's name, family name and phone number for data binding. Each setter stores the
 * value and then raises PropertyChanged with that property's name, even when the new value equals
 * the old one.
 */
using System.ComponentModel;

namespace DradaTra.Helpers
{
    public class Contact : INotifyPropertyChanged
    {
        private string name;
        private string familyname;
        private string phonenumber;

        public string Name { get { return name; } set { name = value; Notify("Name"); } }
        public string FamilyName { get { return familyname; } set { familyname = value; Notify("FamilyName"); } }
        public string PhoneNumber { get { return phonenumber; } set { phonenumber = value; Notify("PhoneNumber"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            
        }
    }
}
