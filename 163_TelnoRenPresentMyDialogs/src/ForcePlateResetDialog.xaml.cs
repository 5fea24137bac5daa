/*
 * Dialog that swallows Alt+F4. When its deactivate handler runs, it sets Deactivate to true and
 * closes, so the caller can read that choice afterwards.
 */
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.Present.MyDialogs
{
    /// <summary>
    /// Interaction logic for ForcePlateResetDialog.xaml
    /// </summary>
    public partial class ForcePlateResetDialog
    {
        public bool Deactivate { get; set; }

        public ForcePlateResetDialog()
        {
            InitializeComponent();
            ShowInTaskbar = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Marking the event handled before the base call keeps Alt+F4 from closing the window.
            if(e.KeyboardDevice.Modifiers == ModifierKeys.Alt &&
               Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void DeactivateForcePlate(object sender, RoutedEventArgs e)
        {
            Deactivate = true;
            this.Close();
        }
    }
}
