/*
 * Contract for disposable layout settings that combine a sensor plate device, component detection
 * and a flag that controls whether detection is shown.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateLayoutSettingsVM : IDisposable
    {
        ISensorPlateDeviceVM Layout { get; }

        IDeviceLayoutComponentDetectionVM ComponentDetection { get; }

        bool ShowComponentDetection { get; }
    }
}
