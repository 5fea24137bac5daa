namespace TelnoRen.Present.GUI.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MailUserControl.xaml
    /// </summary>
    public partial class MailUserControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MailUserControl"/> class.
        /// </summary>
        public MailUserControl()
        {
            // Builds the named elements and visual states. No code here switches states; the close
            // button's trigger moves to CloseMail from the markup.
            this.InitializeComponent();
        }
    }
}
