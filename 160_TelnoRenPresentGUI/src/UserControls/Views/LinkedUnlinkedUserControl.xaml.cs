/*
 * WPF user control; constructing it calls InitializeComponent to create the elements its XAML
 * declares.
 */
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class LinkedUnlinkedUserControl : UserControl
    {
        public LinkedUnlinkedUserControl()
        {
            InitializeComponent();
        }
    }
}
