/*
 * WPF user control whose look comes wholly from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes.Comments
{
    /// <summary>
    /// Interaction logic for DataBoxCommentsControlHelp.xaml
    /// </summary>
    public partial class DataBoxCommentsControlHelp : UserControl
    {
        public DataBoxCommentsControlHelp()
        {
            // Builds the element tree from the markup; without this call the control stays empty.
            this.InitializeComponent();
        }
    }
}
