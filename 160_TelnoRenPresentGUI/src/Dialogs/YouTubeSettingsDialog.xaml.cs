namespace TelnoRen.Present.GUI.Dialogs
{
    using System;
    using TelnoRen.Present.Common;

    /// <summary>
    /// Interaction logic for YouTubeSettingsDialog.xaml
    /// </summary>
    public partial class YouTubeSettingsDialog : DialogWindow, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="YouTubeSettingsDialog"/> class.
        /// </summary>
        public YouTubeSettingsDialog()
        {
            // Builds the header label and Close button declared in the XAML; the Close button's
            // Click handler is wired there to CloseDialog.
            this.InitializeComponent();
        }

        /// <summary>
        /// Releases resources held by the dialog.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Handles the Close button's Click event and closes the dialog window.
        /// </summary>
        private void CloseDialog(object sender, System.Windows.RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
