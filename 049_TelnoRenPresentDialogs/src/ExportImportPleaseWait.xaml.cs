/*
 * Shows export/import progress as a message, a progress bar and a Cancel button, and reports a
 * Cancel click through the Cancelled event. The caller drives the window through the public
 * methods: it updates the text and progress, may disable cancelling, and closes the window with
 * DClose. DClose queues the close on the window's dispatcher, so it can be requested from a worker
 * thread. Alt+F4 is swallowed, so that shortcut does not dismiss the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TelnoRen.Present.Dialogs
{
    /// <summary>
    /// Signature of the Cancelled event; the sender passed is the dialog itself.
    /// </summary>
    public delegate void CancelEvent(object sender);
    /// <summary>
    /// Interaction logic for ExportImportPleaseWait.xaml
    /// </summary>
    public partial class ExportImportPleaseWait
    {
        #region Events
        public event CancelEvent Cancelled;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportImportPleaseWait"/> class.
        /// </summary>
        public ExportImportPleaseWait()
        {
            InitializeComponent();
            CancelButton.Click += CancelButton_Click;
            ShowInTaskbar = false;
        }

        #region Method overrides
        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.KeyDown"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.KeyEventArgs"/> that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 is marked handled before the base call, so the window does not close through
            // that shortcut.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        #endregion

        #region Events implementation

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled before the event is raised, so a second click cannot raise
            // Cancelled again while the first is being handled.
            CancelButton.IsEnabled = false;
            if(Cancelled != null)
            {
                Cancelled(this);
            }
        }
        #endregion

        #region Public methods

        public void UpdateMessageTextBox( string text )
        {
            MessageTextBox.Content = text;
        }
        public void SetProgressIndeterminate( bool indet )
        {
            ImportProgressBar.IsIndeterminate = indet;
            // The bar is disabled whatever indet is, in both the indeterminate and the determinate
            // case.
            ImportProgressBar.IsEnabled = false;
        }
        public void SetProgress( double value )
        {
            // The fraction is dropped by the cast; for example, 42.7 shows as 42.
            ImportProgressBar.Value = (int)value;
        }

        public void DisableCancel()
        {
            CancelButton.IsEnabled = false;
        }
        public void DClose()
        {
            // BeginInvoke queues Close on the window's own thread and returns at once, so a caller
            // on another thread does not wait for the window to close.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action( this.Close ) );
        }
        #endregion
    }
}
