/*
 * Limits text boxes in this WPF control to unsigned decimal numbers read in invariant culture,
 * with a dot as the separator. Typed input is checked before it reaches the box, and the whole
 * text is checked after each change.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotionCatalyst.Present.UserControls.DataBoxes.ShaftFitting
{
    public sealed partial class DataBoxShaftFittingControl : UserControl
    {
        public DataBoxShaftFittingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the text as it would read with the typed characters inserted at the caret, then
        /// blocks the keystroke if that fails to parse. For example, "1.5" plus "." gives "1.5.",
        /// so Handled is set.
        /// </summary>
        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            var textbox = sender as TextBox;
            string text = textbox.Text.Insert(textbox.SelectionStart, e.Text);
            e.Handled = !double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var _);
        }

        private void TextChangeValidation(object sender, TextChangedEventArgs e)
        {
            if (sender is not TextBox textbox)
                return;

            // Empty text also fails to parse. Handled only stops later routed handlers and leaves
            // the text unchanged.
            e.Handled = !double.TryParse(textbox.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
        }
    }
}
