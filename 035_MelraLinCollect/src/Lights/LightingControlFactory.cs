/*
 * Chooses the ILightingControl for a configured device type: Flare yields LightingControl and
 * FlareFake yields LightingControlDeviceFake. Any other value is logged and then throws
 * NotImplementedException.
 */
namespace MelraLin.Collect.Lights;

using System;
using EltaZa.LightingControl;
using global::MotionCatalyst.Logging;
using global::MotionCatalyst.Settings.Hardware.Lights;

public static class LightingControlFactory
{
    public static ILightingControl Create(LightingControlDeviceType deviceType)
    {
        Log.General.Info("Creating lighting control of type " + deviceType);

        ILightingControl control;

        switch (deviceType)
        {
            case LightingControlDeviceType.Flare:
                control = new LightingControl();
                break;
            case LightingControlDeviceType.FlareFake:
                control = new LightingControlDeviceFake();
                break;
            default:
                throw new NotImplementedException();
        }

        return control;
    }
}
