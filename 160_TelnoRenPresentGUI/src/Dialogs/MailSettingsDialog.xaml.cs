/*
 * Code-behind for a mail settings dialog built on DialogWindow; it loads its markup and closes
 * itself on request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Present.Common;

namespace TelnoRen.Present.GUI.Dialogs
{
    public partial class MailSettingsDialog : DialogWindow
    {
        public MailSettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sender and event data are ignored; any routed event hooked here simply closes the
        /// dialog.
        /// </summary>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
