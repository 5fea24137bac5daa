/*
 * Records in Deactivate whether the deactivate action closed the window, so the caller can read it
 * after closing. Alt+F4 is marked handled to block the keyboard close gesture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TelnoRen.Present.Dialogs {
    public partial class ForcePlateResetDialog {

        public bool Deactivate { get; set; }

        public ForcePlateResetDialog() {
            InitializeComponent();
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

        private void DeactivateForcePlate(object sender, RoutedEventArgs e)
        {
            // Deactivate stays false if the window closes any other way.
            Deactivate = true;
            Close();
        }
    }
}
