/*
 * Builds, on the first read of Instance, one shared TorbetroSdkWrapper around a TorbetroDevice
 * with AutoZeroing off, or null when the SDK is unavailable.
 */
using System;

using TelroDex;

using MelraLin.Collect.Torbetro.Wrappers;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.Torbetro
{
    public static class TorbetroSdkSingleInstanceProvider
    {
        public static Lazy<TorbetroSdkWrapper> Instance { get; } = new Lazy<TorbetroSdkWrapper>(CreateTorbetroDevice);

        private static TorbetroSdkWrapper CreateTorbetroDevice()
        {
            // Lazy caches a null result too, so callers must null-check Instance.Value, and the
            // SDK is not checked again later.
            if (!TorbetroSdk.IsSdkAvailable(warnAndMayCrashOnFailure: false))
            {
                Log.Collect.Warn("TorbetroDeviceFactory.CreateTorbetroDevice(): Can't create device, SDK not available.");
                return null;
            }
            var torbetroDeviceWrapper = new TorbetroDevice() { AutoZeroing = false };
            return new TorbetroSdkWrapper(torbetroDeviceWrapper);
        }
    }
}
