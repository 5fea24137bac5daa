/*
 * Registers an assembly resolver once, mapping NI assembly names to files under a National
 * Instruments folder. It also probes availability by querying the local DAQ system's device count.
 */
using System;
using MelraLin.Win32;
using NationalInstruments.DAQmx;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.NI;

public static class NISDK
{
    public static void InitializeSDK()
    {
        // The lock and flag make registration happen only once, even when several callers
        // initialize at the same time.
        lock (SyncRoot)
        {
            if (_initialized)
                return;

            ManagedLibLoader.Instance.RegisterLoader(CustomResolve, true);
            _initialized = true;
        }
    }

    public static bool IsAvailable()
    {
        try
        {
            var deviceCount = DaqSystem.Local.Devices.Length;
            Log.Collect.Debug("Successfully queried device count: " + deviceCount);
            return true;
        }
        catch
        {
            // Any exception from the query counts as unavailable.
            return false;
        }
    }

    private static string CustomResolve(PlatformTypeEnum platform, ResolveEventArgs args)
    {
        // Matching uses Contains, so any requested name that includes this text, whatever its
        // version or culture parts, maps to the same path.
        if (args.Name.Contains("NationalInstruments.Common.Native"))
            return "National Instruments\\NationalInstruments.Common.Native.dll";
        if (args.Name.Contains("NationalInstruments.DAQmx"))
            return "National Instruments\\NationalInstruments.DAQmx.dll";
        return null;
    }

    #region Private Members

    private static readonly object SyncRoot = new object();
    private static bool _initialized;

    #endregion
}
