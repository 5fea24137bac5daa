/*
 * Carries the lighting configuration dialog view model; unlike most dialog args it is a writable
 * public field, not a get-only property.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces.LightingControlSettings.ConfigurationDialog;

public sealed class OpenLightingControlConfigurationDialogEventArgs : EventArgs
{
    public ILightingConfigureDialogVM ViewModel;

    public OpenLightingControlConfigurationDialogEventArgs(ILightingConfigureDialogVM viewModel)
    {
        ViewModel = viewModel;
    }
}
