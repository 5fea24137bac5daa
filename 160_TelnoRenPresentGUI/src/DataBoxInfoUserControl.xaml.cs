/*
 * Code-behind for a user control that only loads its XAML-defined layout and holds no state or
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.GUI
{
    /// <summary>
    /// Interaction logic for DataBoxInfoUserControl.xaml
    /// </summary>
    public partial class DataBoxInfoUserControl : UserControl
    {
        public DataBoxInfoUserControl()
        {
            InitializeComponent();
        }
    }
}
