/*
 * Declares the setup wizard's camera step as a settable list of video device view models and a
 * selected device.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

public interface ISetupCamerasVM
{
    List<IVideoDeviceVM> Cameras { get; set; }
    IVideoDeviceVM SelectedDevice { get; set; }
}
