/*
 * Modal message window with a progress bar: ShowProgressDialog fills in the header, the message
 * and the icon, sets the owner and blocks in ShowDialog. UpdateDialogContent replaces the message
 * while the window is open. The custom button closes the window; with MessageBoxButton.OK, Space
 * or Return also close it, and Alt+F4 is marked handled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media;

namespace TelnoRen.Present.Dialogs {
    public partial class ProgressDialog {
        private MessageBoxButton options;
        /// <summary>
        /// Static, so this flag is shared by every ProgressDialog instance rather than held per
        /// window.
        /// </summary>
        private static bool _canClose = false;
        public ProgressBar ProgressBar { get; set; }
        public ProgressDialog() {
            InitializeComponent();
            CustomButton.Click += YesButton_Click;

            KeyDown += MessageDialog_KeyDown;

            Window.Topmost = true;
            // Exposes the named XAML progress bar so callers can set its value from outside.
            ProgressBar = Progressbar;
            ShowInTaskbar = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        static void MessageDialog_Closing(object sender,
                System.ComponentModel.CancelEventArgs e)
        {
            //If not allowing to close
            if (!_canClose)
            {
                e.Cancel = true;
            }
            else
            {
                _canClose = false;
            }
        }

        public MessageBoxResult result { get; private set; }

        private void MessageDialog_KeyDown(object sender, KeyEventArgs e) {
            // Only the OK option lets Space or Return close the window; any other button set
            // ignores these keys here.
            if (e.IsDown) {
                if (options == MessageBoxButton.OK) {
                    switch (e.Key) {
                        case Key.Space:
                        case Key.Return:
                            Close();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets up and shows this instance, and blocks until it closes.
        /// </summary>
        public void ShowProgressDialog(Window ownerWindow,string header, 
                string content, MessageBoxButton messageBoxButton,
                MessageBoxImage messageBoxImage) {
            // Configures this same instance; options must be set before ShowDialog because the key
            // handler reads it.
            ProgressDialog newMessageBox = this;
            newMessageBox.options = messageBoxButton;
            newMessageBox.CollapseUnusedButtons(messageBoxButton);
            newMessageBox.ShowDescriptionImage(messageBoxImage);
            
            newMessageBox.HeaderLabel.Content = header;
            newMessageBox.MessageTextBox.Text = content;
            newMessageBox.Owner = ownerWindow;

            // ShowDialog runs a nested message loop and returns only after the window closes.
            newMessageBox.ShowDialog();
        }

        private void ShowDescriptionImage(MessageBoxImage imageType) {
            // Hand, Exclamation and Asterisk are the same enum values as Error, Warning and
            // Information; None and any other value leave Fill unchanged, and a missing resource
            // throws into the catch, which also leaves the image unchanged.
            try {
                switch (imageType) {
                    case MessageBoxImage.Hand:
                        ImageRectangle.Fill = (DrawingBrush)FindResource("Error2");
                        break;
                    case MessageBoxImage.Exclamation:
                        ImageRectangle.Fill = (DrawingBrush)FindResource("Warning2");
                        break;
                    case MessageBoxImage.Asterisk:
                        ImageRectangle.Fill = (DrawingBrush)FindResource("Info2");
                        break;
                    case MessageBoxImage.Question:
                        ImageRectangle.Fill = (DrawingBrush)FindResource("Question2");
                        break;
                }
            }
            catch {
                // ignore errors
            }
        }

        private void CollapseUnusedButtons(MessageBoxButton type) {
            
        }
        
        private void YesButton_Click(object sender, RoutedEventArgs e) {
            // The flag is set before Close so that a Closing check on _canClose sees the button's
            // close as allowed.
            _canClose = true;
            Close();
        }

        public void UpdateDialogContent(string content){
            // Writes the control directly, so this must run on the window's UI thread, since WPF
            // controls throw when accessed from another thread.
            MessageTextBox.Text = content;
        }
    }
}
