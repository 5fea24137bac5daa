/*
 * Provides a layout control that shows component detection through a design detection view model.
 * Its layout is a composite device built from SensorPlateVersion18_Baseball. Layout can be
 * replaced after construction, and Dispose releases nothing, Layout included.
 */
using System;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
  public class LayoutControlDesignVM : ILayoutControlVM, IDisposable
  {
    public IDeviceLayoutComponentDetectionVM ComponentDetection { get; } = new DeviceLayoutComponentDetectionDesignVM();
    public bool ShowComponentDetection { get; } = true;

    public LayoutControlDesignVM()
    {
      Layout = new CompositeHardwareDeviceDesignVM(new SensorPlateVersion18_Baseball());
    }

    public void Dispose()
    {
    }

    public ICompositeHardwareDeviceVM Layout { get; set; }
  }
}
