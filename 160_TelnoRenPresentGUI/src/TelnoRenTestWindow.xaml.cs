/*
 * Code-behind that only loads the test window's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI
{
    public partial class TelnoRenTestWindow : Window
    {
        public TelnoRenTestWindow()
        {
            InitializeComponent();
        }
    }
}
