/*
 * A configuration window that holds the bound view model between Bind and Unbind. When the window
 * closes, it executes that view model's StopPreviewCommand and logs any failure instead of
 * throwing.
 */
using System;
using MelraLin.WpfFramework.Controls;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Hardware;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MotionCatalyst.Logging;

namespace MotionCatalyst.Present.Dialogs
{
    public sealed partial class SensorPlateConfigurationDialog : CustomWindow, IBindWindow<ISensorPlateConfigurationDialogVM>
    {
        ISensorPlateConfigurationDialogVM? _vm;

        public SensorPlateConfigurationDialog()
        {
            InitializeComponent();

            // Subscribing in the constructor means the stop runs however the window closes,
            // whether through the OK button or any other way.
            Closed += OnClosed;
        }

        private void OnClosed(object? sender, EventArgs eventArgs)
        {
            try
            {
                Log.Present.Debug("Stopping preview on dialog closed.");
                // If Unbind has already cleared the view model, nothing is executed.
                _vm?.StopPreviewCommand.Execute(null);
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so a failing stop does not propagate out
                // of the Closed event.
                Log.Present.Error(exception, "Error stopping preview of sensor plate data.");
            }
        }

        public void Bind(ISensorPlateConfigurationDialogVM newVM)
        {
            _vm = newVM;
        }

        public void Unbind(ISensorPlateConfigurationDialogVM oldVM)
        {
            _vm = null;
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
