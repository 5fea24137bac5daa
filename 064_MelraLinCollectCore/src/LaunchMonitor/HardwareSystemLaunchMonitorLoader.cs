/*
 * Creates a launch monitor through a caller's factory, and turns an SDK that fails to load into an
 * UnavailableHardwareSystemLaunchMonitor that holds the name, the exception and the supported
 * types. IsSdkLoadFailure decides which exceptions count, and any other exception escapes the
 * catch filter unchanged.
 */
using System.IO;

using global::MotionCatalyst.Logging;

using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace MelraLin.Collect.Core.LaunchMonitor;

public static class HardwareSystemLaunchMonitorLoader
{
    public static IHardwareSystemLaunchMonitor TryCreate<T>(
        string integrationName,
        Func<T> factory,
        params LaunchMonitorTypeEnum[] supportedTypes) where T : IHardwareSystemLaunchMonitor
    {
        ArgumentNullException.ThrowIfNull(integrationName);
        ArgumentNullException.ThrowIfNull(factory);

        try
        {
            return factory();
        }
        catch (Exception ex) when (IsSdkLoadFailure(ex))
        {
            LogLoadFailure(integrationName, ex);
            return new UnavailableHardwareSystemLaunchMonitor(
                integrationName,
                ex,
                supportedTypes);
        }
    }

    private static void LogLoadFailure(string integrationName, Exception ex)
    {
        try
        {
            Log.Collect.Error(
                ex,
                $"{integrationName} launch monitor SDK failed to load; disabling {integrationName}");
        }
        catch (Exception)
        {
            // Logging must never block the monitor from being disabled.
        }
    }

    /// <summary>
    /// Missing native DLLs and bad images always count. A type initializer failure is judged by its
    /// inner exception, recursively, and is false when it has none.
    /// </summary>
    private static bool IsSdkLoadFailure(Exception ex)
    {
        return ex switch
        {
            FileNotFoundException e => LooksLikeSdkAssemblyName(e.FileName),
            FileLoadException e => LooksLikeSdkAssemblyName(e.FileName),
            BadImageFormatException => true,
            DllNotFoundException => true,
            TypeInitializationException { InnerException: { } inner } => IsSdkLoadFailure(inner),
            _ => false
        };
    }

    /// <summary>
    /// The name must end in .dll in any case or contain an assembly display name's ", Version="
    /// part; null or "settings.json" fails, so those missing files still propagate.
    /// </summary>
    private static bool LooksLikeSdkAssemblyName(string? fileName)
    {
        return fileName is not null &&
               (fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                fileName.Contains(", Version=", StringComparison.Ordinal));
    }
}
