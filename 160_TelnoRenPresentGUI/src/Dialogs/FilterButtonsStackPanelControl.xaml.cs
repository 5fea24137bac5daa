/*
 * Code-behind for a user control whose only work is to load its XAML-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for FilterButtonsStackPanelControl.xaml
    /// </summary>
    public partial class FilterButtonsStackPanelControl : UserControl
    {
        public FilterButtonsStackPanelControl()
        {
            InitializeComponent();
        }
    }
}
