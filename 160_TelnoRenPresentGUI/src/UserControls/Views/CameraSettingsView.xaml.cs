/*
 * Opens the advanced camera settings dialog when the bound view model raises its request. The
 * control follows its DataContext: each change unsubscribes from the old view model and subscribes
 * to the new one, so at most one subscription exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TelnoRen.Common.CameraConfiguration;
using TelnoRen.Common.Helpers;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.Views
{
    public partial class CameraSettingsView
    {
        private ICameraSettingsVM _vm;

        public CameraSettingsView()
        {
            InitializeComponent();
            DataContextChanged += HandleDataContextChanged;
            Bind(DataContext);
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unbind(e.OldValue);
            Bind(e.NewValue);
        }

        /// <summary>
        /// Requires that nothing is bound yet; a DataContext that is not an ICameraSettingsVM
        /// leaves _vm null.
        /// </summary>
        private void Bind(object newVM)
        {
            if(_vm != null)
            {
                throw new ArgumentException("_vm is not null");
            }

            _vm = newVM as ICameraSettingsVM;
            if(_vm != null)
            {
                _vm.ShowAdvancedConfigDialog += HandleShowAdvancedConfigDialog;
            }
        }

        /// <summary>
        /// Throws when the outgoing value is not the view model bound earlier, so Bind and Unbind
        /// must stay paired.
        /// </summary>
        private void Unbind(object oldVM)
        {
            var vm = oldVM as ICameraSettingsVM;
            if(_vm != vm)
            {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            if(vm != null)
            {
                vm.ShowAdvancedConfigDialog -= HandleShowAdvancedConfigDialog;    
            }

            _vm = null;
        }

        private void HandleShowAdvancedConfigDialog(ICameraSettingsEntryVM cameraSettingsEntryVM, FrameworkElement image)
        {
            using ( AdvancedCameraSettingsDialog d = new AdvancedCameraSettingsDialog(image) { Owner = Window.GetWindow( this), WindowStartupLocation = WindowStartupLocation.CenterOwner, DataContext = cameraSettingsEntryVM } )
            {
                // The flag is set on the control's view model, not on the entry view model, and it
                // is true only between the modal dialog's Loaded and Unloaded events.
                d.Loaded += ( (a,b) => { _vm.AdvancedDialogLoaded = true; } );
                d.Unloaded += ( (a, b) => { _vm.AdvancedDialogLoaded = false; });
                d.ShowDialog();
            }
        }
    }
}
