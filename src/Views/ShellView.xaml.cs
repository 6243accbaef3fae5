/*
 * A window whose code-behind only loads its XAML-defined layout.
 */
using System.Windows;

namespace DradaTra.Views
{
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
