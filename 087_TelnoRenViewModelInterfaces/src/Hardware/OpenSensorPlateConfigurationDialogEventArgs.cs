/*
 * Carries the sensor-plate configuration dialog view model; unlike most dialog args it is a
 * writable public field, not a get-only property.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.Hardware;

public sealed class OpenSensorPlateConfigurationDialogEventArgs : EventArgs
{
    public ISensorPlateConfigurationDialogVM ViewModel;

    public OpenSensorPlateConfigurationDialogEventArgs(ISensorPlateConfigurationDialogVM viewModel)
    {
        ViewModel = viewModel;
    }
}
