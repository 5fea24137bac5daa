/*
 * Dialog window whose Cancel and Upload handlers both only close it, so neither one starts an
 * upload or records which button was pressed.
 */
using System;
using System.Windows;

namespace TelnoRen.Present.GUI.Dialogs {
    
    
    /// <summary>
    /// UploadToYouTubeDialog
    /// </summary>
    public partial class UploadToYouTubeDialog : TelnoRen.Present.Common.DialogWindow, System.IDisposable {
        
        public UploadToYouTubeDialog() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Dispose releases nothing, so calling it any number of times has no effect.
        /// </summary>
        public void Dispose()
        {}

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UploadButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
