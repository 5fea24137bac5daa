/*
 * A WPF TextBox that selects all of its text when it gains keyboard focus or is double-clicked,
 * and cuts its text to the MaxTextLength dependency property (default 40) after every change. A
 * left click on a box without focus is marked handled and turned into a Focus call, so the click
 * does not place a caret that would undo the select-all run by the focus handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.MyControls
{
    public class CustomTextBox : TextBox
    {
        public static readonly DependencyProperty MaxTextLengthProperty = DependencyProperty.Register("MaxTextLength",
                                                                                                    typeof(int),
                                                                                                    typeof(CustomTextBox),
                                                                                                    new PropertyMetadata
                                                                                                        (40));

        public CustomTextBox()
        {
            GotKeyboardFocus += SelectAll;
            PreviewMouseLeftButtonDown += TextBox_IgnoreMouseButton;
            MouseDoubleClick += SelectAll;
            TextChanged += ProperTextBox_TextChanged;
        }

        private void ProperTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text here raises TextChanged again; on that pass the length is within the
            // limit, so the handler stops there.
            if (Text.Length > MaxTextLength)
            {
                Text = Text.Substring(0, MaxTextLength);
                // After the cut, the caret is put at the end so that typing carries on after the
                // kept text.
                CaretIndex = Text.Length;
            }
        }

        public int MaxTextLength
        {
            get { return (int)GetValue(MaxTextLengthProperty); }
            set { SetValue(MaxTextLengthProperty, value); }
        }

        private static void TextBox_IgnoreMouseButton(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            // Only clicks that arrive while focus is outside the box are swallowed; once it has
            // focus, clicks behave as usual.
            if (textbox == null || textbox.IsKeyboardFocusWithin)
            {
                return;
            }
            e.Handled = true;
            textbox.Focus();
        }

        private static void SelectAll(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null) textbox.SelectAll();
        }
    }
}
