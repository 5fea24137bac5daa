/*
 * Keeps one analysis view model attached to the activity list box menu control, following the
 * control's DataContext, and uses it to reset help state when the activity drop-down window
 * closes. The constructor binds any view model already in the DataContext, then listens for
 * DataContext changes, unbinding the old model before binding the new one. Bind refuses a second
 * model until Unbind clears the first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelraLin.DomainModel;
using System.Linq;

using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.Licensing.Core;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Windows;
using Xceed.Wpf.ListBox;

namespace MotionCatalyst.Present.UserControls
{
    /// <summary>
    /// Interaction logic for ActivityListBoxAnalysisMenuUserControl.xaml
    /// </summary>
    public sealed partial class ActivityListBoxAnalysisMenuUserControl : UserControl ,
        IBindUserControl<IAnalysisVM>
    {

        /// <summary>
        /// Null while unbound; the close handler then does nothing.
        /// </summary>
        private IAnalysisVM _vm = null;

        public ActivityListBoxAnalysisMenuUserControl()
        {
            InitializeComponent();

            if (this.DataContext is IAnalysisVM viewModel)
            {
                Bind(viewModel);
            }

            // Subscribed after the initial Bind, so a model already present is bound once.
            this.DataContextChanged += OnDataContextChanged;
        }


        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbinding must come first, because Bind throws while _vm is still set.
            if (e.OldValue is IAnalysisVM oldVm)
            {
                Unbind(oldVm);
            }

            if (e.NewValue is IAnalysisVM newVm)
            {
                Bind(newVm);
            }
        }

        /// <summary>
        /// Bind our ViewModel to this usercontrol. MUST be called before first use.
        /// If called when we've already been called, will throw an error.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <exception cref="ArgumentException"></exception>
        public void Bind(IAnalysisVM viewModel)
        {

            if (this._vm is not null)
            {
                throw new ArgumentException("_vm is not null");
            }

            this._vm = viewModel;
        }

        /// <summary>
        /// Unbind ourself from the ViewModel.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <exception cref="ArgumentException"></exception>
        public void Unbind(IAnalysisVM viewModel)
        {
            // With nothing bound, any argument succeeds; otherwise only the bound instance is
            // accepted.
            if (this._vm is not null && this._vm != viewModel)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            this._vm = null;
        }

        private void ActivityDropDown_OnClosingWindow(object sender, RoutedEventArgs e)
        {
            if (_vm == null)
                return;

            // Clears the shared help flag, then, if a help activity is toggled, clears its flag
            // and tells its capture description the window closed.
            _vm.SelectActivity.HelpButtonCheckedStatus = false;
            
            if (_vm.SelectActivity.HelpActivityToggled != null)
            {
                _vm.SelectActivity.HelpActivityToggled.IsHelpButtonChecked = false;
                _vm.SelectActivity.HelpActivityToggled.ActivityCaptureDescriptionVM.IsWindowClosed();
            }
        }
    }
}
