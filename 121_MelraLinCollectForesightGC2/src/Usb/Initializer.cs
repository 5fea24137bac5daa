/*
 * Loads the native USB SDK library from the dependencies path and initializes it, turning the
 * returned status code into success or failure. A code of 0 logs the library version and succeeds,
 * -9 logs a warning that another instance is running and fails, and any other code fails without
 * logging.
 */
using MelraLin.Collect.Core;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.ForesightGC2.Usb;

public sealed class Initializer : HardwareSystemInitializerBase
{
    protected override bool InitializeInternal()
    {
        NativeLibLoader.LoadFromStandardPath("Foresight\\ForesightAccessDLL.dll", "dependencies");
        var result = ForesightUsbDeviceSdk.Initialize(null, 0u);
        switch (result)
        {
            case -9:
                Log.Collect.Warn("An instance of foresight.dll is already running");
                return false;

            case 0:
                // Print out the version (convenient for future support).
                ForesightUsbDeviceSdk.GetVersionString(out var versionString);
                Log.Collect.Debug($"Foresight device successfully initialized, library version {versionString}");
                return true;
        }
        return false;
    }
}
