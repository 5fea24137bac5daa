using System;
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.Collect.Torbetro
{
    using TelroDex;
    using global::MotionCatalyst.Logging;

    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Resources will be automatically reclaimed.")]
    public static class TorbetroSdk
    {
        private static bool _failed;
        private static bool _initialized;

        /// <summary>
        /// Runs once unless force is true; a forced call retries even after an earlier failure, but
        /// the loader keeps its own cached result.
        /// </summary>
        public static void InitializeSdk(bool force = false)
        {
            if ((_initialized || _failed) && !force)
                return;

            try
            {
                // A false result from the loader (such as no AVX2) marks failure, as does a
                // thrown exception.
                if (!TorbetroDllLoader.Instance.Initialize())
                    throw new InvalidOperationException("Torbetro SDK DLLs could not be loaded.");
                // Touching a type from TelroDex makes the managed assembly resolve here,
                // inside the try, rather than later.
                var e = default(StatusErrors);
                Log.Collect.Debug($"Torbetro enum type: {e}");

                Log.Collect.Info("Successfully loaded Torbetro SDK DLLs.");
                _initialized = true;
                _failed = false;
            }
            catch (Exception e)
            {
                _initialized = false;
                _failed = true;
                Log.Collect.Warn(e, "Failed to initialize Torbetro SDK.");
            }
        }

        /// <summary>
        /// Verifies that the Torbetro SDK is present on the current system.
        /// </summary>
        public static bool IsSdkAvailable(bool force = false)
        {
            try
            {
                // Skips the attempt once initialized; after a cached failure, InitializeSdk
                // returns without retrying unless force is true.
                if (!_initialized || force)
                {
                    InitializeSdk(force);
                }
            }
            catch (Exception e)
            {
                Log.Collect.Error(e, "Torbetro SDK initialization failed");
                throw;
            }

            return _initialized;
        }
    }
}
