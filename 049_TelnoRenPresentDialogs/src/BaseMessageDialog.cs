/*
 * Gives derived WPF dialog windows opt-in keyboard and mouse behaviour, switched by four bool
 * dependency properties that start false because no default metadata is registered. The
 * constructor hooks MouseDown so that a left-button press drags the window when AllowDragMove is
 * set. OnKeyDown checks the other three flags, then always passes the event on to the base Window
 * handling.
 */
using System.Windows;
using System.Windows.Input;

namespace TelnoRen.Present.Dialogs
{

    public abstract class BaseMessageDialog : Window
    {
        protected BaseMessageDialog()
        {
            MouseDown += MessageDialog_MouseDown;
        }

        public static readonly DependencyProperty AllowDragMoveProperty =
            DependencyProperty.Register("AllowDragMoveProperty", typeof(bool), typeof(BaseMessageDialog));

        public bool OverrideAltF4 
        {
            get { return (bool)GetValue(OverrideAltF4Property); }
            set { SetValue(OverrideAltF4Property, value); }
        }
        
        public bool CloseOnEscape
        {
            get { return (bool) GetValue(CloseOnEscapeProperty); }
            set { SetValue(CloseOnEscapeProperty, value); }
        }
       
        public bool CloseOnEnter
        {
            get { return (bool)GetValue(CloseOnEnterProperty); }
            set { SetValue(CloseOnEnterProperty, value); }
        }

        public bool AllowDragMove
        {
            get { return (bool)GetValue(AllowDragMoveProperty); }
            set { SetValue(AllowDragMoveProperty, value); }
        }

        private void MessageDialog_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both the button and its pressed state are checked because DragMove throws unless the
            // left mouse button is currently down.
            if (AllowDragMove && e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key state is read from Keyboard rather than e.Key because, while Alt is held,
            // WPF reports the key as Key.System; marking the event handled stops Alt+F4 from being
            // processed further.
            if (OverrideAltF4 && e.KeyboardDevice.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.F4))
            {
                e.Handled = true;
            }

            // Each check runs on its own, so Enter and Escape are still tested after Alt+F4 was
            // handled; closing this way sets no DialogResult.
            if (CloseOnEnter && Keyboard.IsKeyDown(Key.Return))
            {
                e.Handled = true;
                Close();
            }

            if (CloseOnEscape && Keyboard.IsKeyDown(Key.Escape))
            {
                e.Handled = true;
                Close();
            }

            // Runs even when the event is already marked handled, so base key processing always
            // sees the event.
            base.OnKeyDown(e);
        }

        public static readonly DependencyProperty OverrideAltF4Property =
            DependencyProperty.Register("OverrideAltF4Property", typeof(bool), typeof(BaseMessageDialog));

        public static readonly DependencyProperty CloseOnEscapeProperty =
            DependencyProperty.Register("CloseOnEscapeProperty", typeof(bool), typeof(BaseMessageDialog));

        public static readonly DependencyProperty CloseOnEnterProperty =
            DependencyProperty.Register("CloseOnEnterProperty", typeof(bool), typeof(BaseMessageDialog));
    }
}
