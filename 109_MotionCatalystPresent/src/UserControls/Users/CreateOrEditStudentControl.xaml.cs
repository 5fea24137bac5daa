/*
 * Code-behind for the student form; the generated Connect method attaches these two handlers to
 * one of the form's text boxes. NumberValidation blocks any keystroke that would make the text
 * stop parsing as an unsigned decimal number.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace MotionCatalyst.Present.UserControls.Users
{
    public partial class CreateOrEditStudentControl
    {
        public CreateOrEditStudentControl()
        {
            InitializeComponent();
        }

        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            // This builds the text as it would read after the keystroke, with the typed text
            // inserted at the caret.
            string newText = textBox.Text.Insert(textBox.SelectionStart, e.Text);
            // The number may contain only digits and a '.' point, because the culture is invariant
            // and the flags allow no sign or spaces. For example, typing "5" after "1." gives
            // "1.5", which is accepted. Typing "a" after "1" gives "1a", and typing "-" gives a
            // minus sign, so both are rejected.
            e.Handled = !double.TryParse(newText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
        }

        private void TextChangeValidation(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            e.Handled = !double.TryParse(textBox.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
        }
    }
}
