/*
 * Shows a supplied visual element in a dialog and marks a camera settings entry view model as
 * having its advanced dialog open while that model is the data context. Bind sets
 * AdvancedDialogOpen to true and Unbind clears it. Unbind runs on a data context change, on Closed
 * and on Dispose, and a new model is bound only after the old one is unbound. The delay text box
 * accepts only text input that parses as an integer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelnoRen.Present.Common;
using TelnoRen.Present.MyDialogs;
using TelnoRen.ViewModel.Interfaces;

using Microsoft.Windows.Controls;

namespace TelnoRen.Present.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for AdvancedCameraSettingsDialog.xaml
    /// </summary>
    public partial class AdvancedCameraSettingsDialog : DialogWindow, IDisposable
    {
        ICameraSettingsEntryVM _vm;

        public AdvancedCameraSettingsDialog(FrameworkElement image)
        {
            InitializeComponent();
            DelayTextbox.PreviewTextInput += TextBoxPreviewTextInput;
            DataContextChanged += HandleDataContextChanged;
            Closed += (o, args) => Unbind(_vm);
            // Binds the data context present at construction; later changes arrive through
            // HandleDataContextChanged.
            Bind(DataContext);

            contentPresenter.Content = image;
        }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        void Bind(object newValue)
        {
            // Bind requires Unbind to have cleared _vm first, so binding twice in a row throws.
            if (_vm != null)
                throw new ArgumentException("_vm is not null");

            // A data context of any other type leaves _vm null, so nothing is flagged.
            _vm = newValue as ICameraSettingsEntryVM;

            if (_vm != null)
            {
                _vm.AdvancedDialogOpen = true;
            }
        }

        void Unbind(object oldValue)
        {
            var oldVM = (oldValue as ICameraSettingsEntryVM);
            // Passing _vm itself always matches, so Closed and Dispose can both run; the second
            // call finds null and does nothing.
            if (_vm != oldVM)
                throw new ArgumentException("vm argument is not same as already bound vm");

            if (_vm != null)
            {
                _vm.AdvancedDialogOpen = false;
            }

            _vm = null;
        }

        public void Dispose()
        {
            Unbind(_vm);
            contentPresenter.Content = null;
        }

        private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var number = 0;
       
            // Each input chunk is parsed: "7" passes through, while "a" or "-" is marked handled
            // and dropped.
            if (!int.TryParse(e.Text, out number))
            {
                e.Handled = true;
            }
        }

        
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();    
        }

    }
}
