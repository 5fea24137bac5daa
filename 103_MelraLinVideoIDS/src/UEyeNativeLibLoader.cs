/*
 * Loads the uEye driver DLL that matches the process bitness, creates the native API binding and
 * checks the driver version against the minimum, exposing the outcome through static state.
 * Initialize returns the cached result once it has succeeded, or once the DLL failed to load. Any
 * other failure leaves both flags false, so a later call retries.
 */
using MelraLin.Utils.Rx;

using MelraLin.Win32;
using MelraLin.Win32.ApiFactory;
using MelraLin.Video.IDS.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.IDS
{

    public static class UEyeNativeLibLoader
    {
        private static readonly ObservablePropertyNotNull<string> _error = new(string.Empty);
        private static readonly ObservablePropertyNotNull<string> _warning = new(string.Empty);
        private static bool _initialized;
        private static bool _failed;

        public static IObservablePropertyNotNull<string> Error => _error;

        public static IObservablePropertyNotNull<string> Warning => _warning;

        public static IuEye? API { get; private set; }

        public static bool Initialize()
        {
            if (_initialized || _failed)
                return _initialized;

            try
            {
                // load native dlls into process
                try
                {
                    NativeLibLoader.LoadFromSystemPath(NativeLibLoader.Is64
                        ? UEyeHelpers.DRIVER_DLL_NAME_X64
                        : UEyeHelpers.DRIVER_DLL_NAME_X86);
                }
                catch (Exception ex)
                {
                    _failed = true;
                    throw new NativeLibLoaderException("Failed to load native dlls", ex);
                }

                // get uEye API
                API = ApiFactory.CreateNativeApi<IuEye>();

                // The version word packs major in bits 24–31, minor in bits 16–23 and build in the
                // low byte; bits 8–15 are not used. For 0x043D0001 that gives 4.61.1, which is
                // logged as 4.61.0001.
                var versionFunc = API.is_GetDLLVersion();

                var major = (versionFunc >> 24) & 0xff;
                var minor = (versionFunc >> 16) & 0xff;
                var build = versionFunc & 0xff;
                var version = $"{major}.{minor:00}.{build:0000}";

                Log.Video.Info($"Initialized uEye SDK, Version: {version}");

                // An outdated driver sets Error, logs and reports the loader as not initialized.
                if (new Version(major, minor, build) < UEyeHelpers.MinimumSupportedVersion)
                {
                    // API stays assigned even though the version is too old, and _failed is not
                    // set, so the check runs again on the next call.
                    _initialized = false;
                    _error.Value = "Please install a newer version of the IDS uEye driver, download the latest version from https://vendor.example/drivers";
                    Log.Video.Warn(_error.Value);
                    return false;
                }

                _initialized = true;
            }
            catch (Exception ex)
            {
                // Load failures were rewrapped as NativeLibLoaderException above, so they get the
                // missing-driver message; any other exception is logged with its details.
                if (ex is NativeLibLoaderException)
                    Log.Video.Warn("Failed to initialize, please check that the IDS drivers are installed");
                else
                    Log.Video.Warn(ex, "Failed");
            }

            return _initialized;
        }
    }
}
