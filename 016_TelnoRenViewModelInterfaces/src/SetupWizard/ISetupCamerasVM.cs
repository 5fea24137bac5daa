/*
 * Camera setup step: a settable list of video device view models and the one currently selected.
 */
using MelraLin.Collect.Core.Video;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Collections.Generic;

namespace TelnoRen.ViewModel.Interfaces.SetupWizard;

public interface ISetupCamerasVM
{
    List<IVideoDeviceVM> Cameras { get; set; }

    IVideoDeviceVM SelectedDevice { get; set; }
}
