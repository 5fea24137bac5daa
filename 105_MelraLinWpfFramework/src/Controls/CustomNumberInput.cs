/*
 * A DoubleUpDown that filters typed characters and the Paste command. It admits digits, and also
 * decimal separators and minus signs when AllowDecimal and AllowNegative are set.
 */
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Windows;
using MelraLin.WpfFramework.Helpers;
using System.Text.RegularExpressions;

namespace MelraLin.WpfFramework.Controls;

public sealed partial class CustomNumberInput : DoubleUpDown {
    public CustomNumberInput() {
        // Hooks the CanExecute preview route so that OnPreviewCanExecute can enable or disable
        // Paste on this control.
        CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecute);
    }

    public static readonly DependencyProperty AllowDecimalProperty = For<CustomNumberInput>.Register(
        v => v.AllowDecimal,
        true
    );
    public static readonly DependencyProperty AllowNegativeProperty = For<CustomNumberInput>.Register(
        v => v.AllowNegative,
        true
    );
    public static readonly DependencyProperty AllowPastingProperty = For<CustomNumberInput>.Register(
        v => v.AllowPasting,
        false
    );

    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
        // Space is marked handled at key-down, and the base OnPreviewKeyDown is not called for any
        // key.
        if (e.Key == Key.Space) e.Handled = true;
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
        //used for touchpad input of '.'
        if (e.Text.Equals(".") || e.Text.Equals(",")) {
            if (AllowDecimal) return;
        }

        if (e.Text.Equals("-") || e.Text.Equals("−")) {
            if (AllowNegative) return;
        }

        // Match succeeds if the input contains at least one ASCII digit anywhere.
        if (!RegexSingleNumber().Match(e.Text).Success) e.Handled = true;
    }


    private void OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e) {
        if (e.Command == ApplicationCommands.Paste) {
            // Marking the event handled stops other handlers from changing the answer, so Paste is
            // enabled exactly when AllowPasting is true, which is false by default.
            e.CanExecute = AllowPasting;
            e.Handled = true;
        }
    }

    public bool AllowPasting {
        get => (bool?)GetValue(AllowPastingProperty) ?? false;
        set => SetValue(AllowPastingProperty, value);
    }

    public bool AllowDecimal {
        get => (bool?)GetValue(AllowDecimalProperty) ?? false;
        set => SetValue(AllowDecimalProperty, value);
    }

    public bool AllowNegative {
        get => (bool?)GetValue(AllowNegativeProperty) ?? false;
        set => SetValue(AllowNegativeProperty, value);
    }

    [GeneratedRegex("[0-9]")]
    private static partial Regex RegexSingleNumber();
}
