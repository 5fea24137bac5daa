/*
 * Code-behind that adds numeric checks to the panel's text boxes. Text is accepted only when it
 * parses as an invariant-culture decimal with no sign or group separator.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.UserControls.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Interaction logic for MotionCaptureCoMSettingsControl.xaml
/// </summary>
public sealed partial class MotionCaptureCoMSettingsControl : UserControl
{
    public MotionCaptureCoMSettingsControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds the text as it would read after the keystroke by inserting the input at the caret,
    /// then blocks the keystroke if that fails to parse. For example, typing "." at the end of
    /// "1.5" gives "1.5.", which is rejected.
    /// </summary>
    private void NumberValidation(object sender, TextCompositionEventArgs e)
    {
        var textBox = sender as TextBox;
        var newText = textBox!.Text.Insert(textBox.SelectionStart, e.Text);
        e.Handled = !double.TryParse(newText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
    }

    private void TextChangeValidation(object sender, TextChangedEventArgs e)
    {
        var textBox = sender as TextBox;

        if (textBox is null)
        {
            return;
        }

        // Marks the change handled when the whole text fails to parse, for example when it is
        // empty or "-2".
        e.Handled = !double.TryParse(textBox.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
    }
}
