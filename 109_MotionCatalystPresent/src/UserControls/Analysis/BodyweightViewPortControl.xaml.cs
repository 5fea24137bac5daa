/*
 * Code-behind for a viewport control that keeps a reference to its IBodyweightViewPortVM data
 * context and limits typed text in its text boxes to plain decimal numbers. The reference is set
 * in the constructor if a view model is already present, then swapped through DataContextChanged,
 * which unbinds the old one before binding the new.
 */
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Analysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace MotionCatalyst.Present.UserControls.Analysis
{
    /// <summary>
    /// Interaction logic for BodyweightViewPortControl.xaml
    /// </summary>
    public sealed partial class BodyweightViewPortControl : System.Windows.Controls.UserControl, IBindUserControl<IBodyweightViewPortVM>
    {
        private IBodyweightViewPortVM _vm;

        public BodyweightViewPortControl()
        {
            InitializeComponent();

            DataContextChanged += HandleDataContextChanged;

            if (DataContext is IBodyweightViewPortVM vm)
                Bind(vm);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IBodyweightViewPortVM oldVM)
                Unbind(oldVM);

            if (e.NewValue is IBodyweightViewPortVM newVM)
                Bind(newVM);
        }

        /// <summary>
        /// Binding holds one view model at a time: calling Bind again without Unbind in between
        /// throws, which is why the change handler unbinds the old value first.
        /// </summary>
        public void Bind(IBodyweightViewPortVM viewModel)
        {
            if (_vm is not null)
                throw new System.ArgumentException("_vm is not null");

            _vm = viewModel;
        }

        public void Unbind(IBodyweightViewPortVM viewModel)
        {
            // Check to make sure unbinding is what was bound...
            if (_vm is not null && _vm != viewModel)
                throw new System.ArgumentException("vm argument is not same as already bound vm");

            _vm = null;
        }

        private void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            TextBox box = sender as TextBox;
            // Tests the text as it would read after the keystroke; for "1.5" with the caret at the
            // end, typing "." gives "1.5.", which fails to parse, so the keystroke is swallowed.
            // Signs, spaces and commas fail as well, since only a decimal point is allowed in
            // invariant culture.
            string newText = box.Text.Insert(box.SelectionStart, e.Text);
            e.Handled = !(Double.TryParse(newText, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _));
        }

        private void TextChangeValidation(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;

            // Marks the event handled, which stops it routing further, when the whole text is not
            // a plain decimal number.
            e.Handled = !(Double.TryParse(textBox.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _));
        }
    }
}
