/*
 * Code-behind for a user control that has no logic of its own; the constructor only loads the
 * content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG
{
    /// <summary>
    /// Interaction logic for DataBoxNormalSizedCogControl.xaml
    /// </summary>
    public partial class DataBoxNormalSizedCogControl : UserControl
    {
        public DataBoxNormalSizedCogControl()
        {
            InitializeComponent();
        }
    }
}
