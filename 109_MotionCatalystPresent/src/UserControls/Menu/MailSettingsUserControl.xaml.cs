/*
 * Code-behind for a XAML user control; the constructor only loads its markup through
 * InitializeComponent and adds no logic.
 */
namespace MotionCatalyst.Present.UserControls.Menu
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for MailSettingsUserControl.xaml
    /// </summary>
    public sealed partial class MailSettingsUserControl
    {
        public MailSettingsUserControl()
        {
            this.InitializeComponent();
        }
    }
}
