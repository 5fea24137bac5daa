/*
 * Loads the native PvAPI library, initializes the API and checks the version it reports against
 * two thresholds. Advice text is published through the observable Error and Warning properties,
 * which start as empty strings and are only set, never cleared, in this code. After one success or
 * one library-load failure, Initialize returns the cached result without doing any work.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public static class ProsilicaGigENativeLibLoader
{
    private static readonly Version MinimumRecommendedVersion = new Version(1, 26);

    private static readonly Version MinimumRequiredVersion = new Version(1, 24);

    /// <summary>
    /// _gigeInitialized is set only after Pv.Initialize succeeds, and _failed only when the DLL
    /// load throws. If API initialization fails, both stay false, so a later call tries again.
    /// </summary>
    private static bool _gigeInitialized;
    private static bool _failed;

    private static readonly ObservablePropertyNotNull<string> _error = new(string.Empty);

    private static readonly ObservablePropertyNotNull<string> _warning = new(string.Empty);


    public static bool Initialize()
    {
        if (_gigeInitialized || _failed)
            return _gigeInitialized;

        try
        {
            try
            {
                NativeLibLoader.LoadFromStandardPath(@"PvAPI\PvAPI.dll", "dependencies");
            }
            catch (Exception ex)
            {
                _failed = true;
                // The outer catch logs this exception, so a load failure makes Initialize return
                // false rather than propagate the exception.
                throw new VideoException("Failed to load native dlls", ex);
            }

            try
            {
                var errorCode = Pv.Initialize();
                ProsilicaGigEError.ThrowExceptionForError(errorCode, "Failed to initialize API");
                Pv.Version(out var major, out var minor);
                var version = new Version((int)major, (int)minor);
                Log.Video.Info($"Initialized PvAPI, Version {major}.{minor}");
                // The two checks are independent and neither blocks success: version 1.25 sets
                // only the warning, 1.20 sets both, and _gigeInitialized still becomes true in
                // both cases.
                if (version < MinimumRecommendedVersion)
                    _warning.Value =
                        "Please install a newer version of the AVT GigE driver, download the latest version from http://downloads.vendor.example";
                if (version < MinimumRequiredVersion)
                    _error.Value =
                        "Please install a newer version of the AVT GigE driver, download the latest version from http://downloads.vendor.example";

                _gigeInitialized = true;
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed");
            }
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to initialize");
        }

        return _gigeInitialized;
    }

    public static IObservablePropertyNotNull<string> Error => _error;

    public static IObservablePropertyNotNull<string> Warning => _warning;
}
