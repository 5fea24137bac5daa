using System;
using System.Threading;
using MelraLin.Collect.Core;
using MelraLin.Win32;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Foresight;

/// <summary>
/// Represents a Foresight launch monitor initializer.
/// </summary>
public sealed class Initializer : HardwareSystemInitializerBase
{
    /// <summary>
    /// A error message for the licence that couldn't be validated.
    /// </summary>
    private const string LicenceCheckFailed = "Failed to validate SDK";

    private readonly bool _enableLogging;

    private readonly Lock _syncRoot = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="Initializer"/> class.
    /// </summary>
    /// <param name="enableLogging">If set to <c>true</c> the system level logging is enabled.</param>
    public Initializer(bool enableLogging)
    {
        _enableLogging = enableLogging;
    }

    // Test seam: lets tests stub out the native SDK initialization.
    internal Func<bool>? StartSdkOverride { get; set; }

    /// <inheritdoc />
    protected override bool InitializeInternal()
    {
        try
        {
            // Serializes SDK start so concurrent initializations never load the native library or
            // set its global flags at the same time.
            using (_syncRoot.EnterScope())
            {
                return (StartSdkOverride ?? StartSdk)();
            }
        }
        catch (Exception e) when (IsLicenceServerUnreachable(e))
        {
            Log.Collect.Warn(e, "Could not start the GCQuad SDK because its online licence check got no answer. A Foresight launch monitor cannot be used until the check passes; a device search retries it");
            return false;
        }
        catch (Exception e) when (e.Message.Contains(LicenceCheckFailed))
        {
            throw new ForesightLicensingException("Could not initialize GCQuad SDK, its licence was refused", e);
        }
    }

    /// <summary>
    /// Tells whether a failed SDK start is just an unreachable licence server, which is retryable. A refused licence throws <see cref="ForesightLicensingException"/> and is left alone; so is anything that is not a licence check failure.
    /// </summary>
    /// <param name="e">The exception thrown starting the SDK.</param>
    internal static bool IsLicenceServerUnreachable(Exception e)
    {
        var message = e.Message;
        var at = message.IndexOf(LicenceCheckFailed, StringComparison.Ordinal);
        if (at < 0)
        {
            return false;
        }

        // Takes the text after the marker, drops an optional dash separator and spaces, so "Failed
        // to validate SDK - BadConnection" yields "BadConnection".
        var reason = message[(at + LicenceCheckFailed.Length)..].Trim().TrimStart('-').Trim();
        // A bare marker with no reason also counts as unreachable; any other reason is treated as
        // a refusal.
        return reason.Length == 0 || reason == "BadConnection";
    }

    private bool StartSdk()
    {
        NativeLibLoader.LoadFromStandardPath(@"ForesightQuad\ForesightSportsx64.dll", "dependencies");
        // Set before DeviceAPI.Initialize so the licence mode is in place when the device API
        // starts.
        FSS.LicenseAPI.ManagedLicensing = true;

        var result = FSS.DeviceAPI.Initialize("YOUR_SDK_KEY", 0, false);
        // Applied after Initialize, whether or not it succeeded.
        FSS.DeviceAPI.LoggingEnabled = _enableLogging;
        FSS.FlightEquationAPI.Initialize("YOUR_SDK_KEY");

        return result;
    }
}
