/*
 * Holds one break type's ID, name and time text together with the two labels that display them.
 */
using System.Windows.Controls;

namespace DradaTra.Models
{
    class RepresentativeBreak
    {
        public int TypeID { get; set; }
        public string Name { get; set; }
        public string Time { get; set; }
        public Label NameLabel { get; set; }
        public Label DurationLabel { get; set; }
    }
}
