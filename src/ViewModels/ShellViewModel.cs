/*
 * An empty view model deriving from Caliburn.Micro's PropertyChangedBase and implementing IShell,
 * with no state or behavior of its own.
 */
using Caliburn.Micro;
using DradaTra.Interfaces;

namespace DradaTra.ViewModels
{
    public class ShellViewModel : PropertyChangedBase, IShell
    {
        public ShellViewModel()
        { }
    }
}
