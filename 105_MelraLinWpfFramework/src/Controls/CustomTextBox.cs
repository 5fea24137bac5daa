/*
 * A TextBox that selects all its text on keyboard focus or double-click and cuts text that is
 * longer than MaxTextLength.
 */
using MelraLin.WpfFramework.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace MelraLin.WpfFramework.Controls;

public sealed class CustomTextBox : TextBox {
    public CustomTextBox() {
        GotKeyboardFocus += SelectAll;
        PreviewMouseLeftButtonDown += TextBox_IgnoreMouseButton;
        MouseDoubleClick += SelectAll;
        TextChanged += ProperTextBox_TextChanged;
    }

    private void ProperTextBox_TextChanged(object sender, TextChangedEventArgs e) {
        if (Text.Length > MaxTextLength) {
            Text = Text.Substring(0, MaxTextLength);
            // For example, with MaxTextLength 5 a pasted "abcdefg" becomes "abcde" with the caret
            // at 5. The reassignment raises TextChanged again, but the text then passes the length
            // check.
            CaretIndex = Text.Length;
        }
    }

    public static readonly DependencyProperty MaxTextLengthProperty = For<CustomTextBox>.Register(
        v => v.MaxTextLength,
        255
    );

    public int MaxTextLength {
        get => (int?)GetValue(MaxTextLengthProperty) ?? 0;
        set => SetValue(MaxTextLengthProperty, value);
    }

    private static void TextBox_IgnoreMouseButton(object sender, RoutedEventArgs e) {
        var tb = (TextBox)sender;
        // The first click into an unfocused box is swallowed and turned into a focus call, so
        // GotKeyboardFocus selects all without the click then placing the caret.
        if (tb is { IsKeyboardFocusWithin: false }) {
            e.Handled = true;
            tb.Focus();
        }
    }

    private static void SelectAll(object sender, RoutedEventArgs e) {
        (sender as TextBox)?.SelectAll();
    }
}
