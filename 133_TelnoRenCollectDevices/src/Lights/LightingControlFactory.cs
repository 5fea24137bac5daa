using System;
using EltaZa.LightingControl;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.Devices.Lights
{
  /// <summary>
  /// Maps a configured device type to a lighting controller. Any type other than Flare or FlareFake throws
  /// NotImplementedException.
  /// </summary>
  public class LightingControlFactory
  {
    public ILightingControl Create(LightingControlDeviceType deviceType)
    {
      Log.General.Info("LightingControlFactory.Create(): Creating lighting control of type " + deviceType);
      ILightingControl lc;
      switch (deviceType)
      {
        case LightingControlDeviceType.Flare:
          lc = new LightingControl();
          break;
        case LightingControlDeviceType.FlareFake:
          lc = new LightingControlDeviceFake();
          break;
        default:
          throw new NotImplementedException();
      }
      return lc;
    }
  }
}
