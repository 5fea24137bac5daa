using System;
using System.IO;
using MelraLin.DomainModel.Video;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Wraps hardware-system factory construction with a safety net that converts
/// "the SDK dll is missing or unloadable" into <see cref="UnavailableHardwareSystemVideo"/>.
/// </summary>
public static class HardwareSystemVideoLoader
{
    /// <summary>
    /// Attempts to run <paramref name="factory"/>. Returns its result on success.
    /// On a SDK-failure exception, logs the cause and returns a new
    /// <see cref="UnavailableHardwareSystemVideo"/> with the supplied
    /// <paramref name="integrationName"/> and <paramref name="supportedTypes"/>.
    /// Non-SDK exceptions are propagated unchanged so genuine bugs continue to surface.
    /// </summary>
    public static IHardwareSystemVideo TryCreate<T>(
        string integrationName,
        Func<T> factory,
        params VideoSourceTypeEnum[] supportedTypes)
        where T : IHardwareSystemVideo
    {
        // Checked before calling the factory so a null argument surfaces as an argument error
        // rather than a load failure.
        ArgumentNullException.ThrowIfNull(integrationName);
        ArgumentNullException.ThrowIfNull(factory);

        try
        {
            return factory();
        }
        catch (Exception ex) when (IsSdkLoadFailure(ex))
        {
            LogLoadFailure(integrationName, ex);
            return new UnavailableHardwareSystemVideo(integrationName, ex, supportedTypes);
        }
    }

    /// <summary>
    /// Logging is best effort: any exception from the logger is swallowed so the caller still
    /// receives the placeholder.
    /// </summary>
    private static void LogLoadFailure(string integrationName, Exception ex)
    {
        try
        {
            Log.Video.Error(
                ex,
                $"{integrationName} camera SDK failed to load; disabling {integrationName} cameras");
        }
        catch (Exception)
        {
            // Never let logging failures mask the original load failure.
        }
    }

    /// <summary>
    /// SDK-failure classifier.
    /// <list type="bullet">
    ///   <item><description><see cref="FileNotFoundException"/> / <see cref="FileLoadException"/>
    ///   whose file name looks like an SDK assembly.</description></item>
    ///   <item><description>Any <see cref="BadImageFormatException"/> or <see cref="DllNotFoundException"/>.</description></item>
    ///   <item><description><see cref="TypeInitializationException"/> whose
    ///   <see cref="Exception.InnerException"/> is itself an SDK failure.</description></item>
    /// </list>
    /// </summary>
    private static bool IsSdkLoadFailure(Exception ex) =>
        ex switch
        {
            FileNotFoundException fnf => LooksLikeSdkAssemblyName(fnf.FileName),
            FileLoadException fl => LooksLikeSdkAssemblyName(fl.FileName),
            BadImageFormatException => true,
            DllNotFoundException => true,
            TypeInitializationException tie when tie.InnerException is { } inner =>
                IsSdkLoadFailure(inner),
            _ => false,
        };

    /// <summary>
    /// Recognises assembly identifiers: either a bare file name ending in <c>.dll</c>,
    /// or an assembly display name containing <c>", Version="</c>.
    /// </summary>
    private static bool LooksLikeSdkAssemblyName(string? fileName) =>
        fileName is not null &&
        (fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
         fileName.Contains(", Version=", StringComparison.Ordinal));
}
