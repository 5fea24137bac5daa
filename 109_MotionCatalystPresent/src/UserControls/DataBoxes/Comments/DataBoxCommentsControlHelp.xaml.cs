/*
 * Code-behind for a help view whose content is defined entirely in its XAML; the class adds no
 * behavior beyond loading that markup.
 */
namespace MotionCatalyst.Present.UserControls.DataBoxes.Comments
{
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Interaction logic for DataBoxCommentsControlHelp.xaml
    /// </summary>
    public sealed partial class DataBoxCommentsControlHelp : UserControl
    {
        public DataBoxCommentsControlHelp()
        {
            this.InitializeComponent();
        }
    }
}
