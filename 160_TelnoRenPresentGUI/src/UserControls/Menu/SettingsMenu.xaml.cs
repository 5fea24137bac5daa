/*
 * Code-behind for a menu control that only loads its XAML markup and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.Menu
{
    /// <summary>
    /// Interaction logic for SettingsMenu.xaml
    /// </summary>
    public partial class SettingsMenu : UserControl
    {
        public SettingsMenu()
        {
            InitializeComponent();
        }
    }
}
