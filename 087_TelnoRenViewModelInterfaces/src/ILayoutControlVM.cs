/*
 * Groups a composite device layout with a component detection object and a flag for showing that
 * detection.
 */
using System;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILayoutControlVM : IDisposable
    {
        ICompositeHardwareDeviceVM Layout { get; }
        IDeviceLayoutComponentDetectionVM ComponentDetection { get; }
        bool ShowComponentDetection { get; }

    }
}
