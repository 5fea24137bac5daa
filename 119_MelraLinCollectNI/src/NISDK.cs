/*
 * Sets up access to the NI DAQmx SDK. InitializeSDK registers an assembly resolver once per
 * process under a lock. IsAvailable then probes the SDK by reading the local device count and
 * returns false on any exception.
 */
using System.Diagnostics.CodeAnalysis;

using MelraLin.Win32;

using MotionCatalyst.Logging;

using NationalInstruments.DAQmx;

namespace MelraLin.Collect.NI;

public static class NISDK
{
    private static readonly object SyncRoot = new();
    private static bool _initialized;

    public static void InitializeSDK()
    {
        lock (SyncRoot)
        {
            if (_initialized)
            {
                return;
            }

            ManagedLibLoader.Instance.RegisterLoader(CustomResolve, true);
            _initialized = true;
        }
    }

    public static bool IsAvailable()
    {
        try
        {
            int result = DaqSystem.Local.Devices.Length;
            Log.Collect.Debug("Successfully queried device count: " + result);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Maps the two DAQmx assembly names to paths under a National Instruments folder and returns
    /// null for every other name.
    /// </summary>
    private static string? CustomResolve(PlatformTypeEnum platform, ResolveEventArgs args)
    {
        if (args.Name.Contains("NationalInstruments.Common.Native"))
        {
            return "National Instruments\\NationalInstruments.Common.Native.dll";
        }

        if (args.Name.Contains("NationalInstruments.DAQmx"))
        {
            return "National Instruments\\NationalInstruments.DAQmx.dll";
        }

        return null;
    }
}
