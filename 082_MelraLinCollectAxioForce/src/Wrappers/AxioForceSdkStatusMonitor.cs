using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.AxioForce.PInvoke;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.AxioForce.Wrappers;

/// <summary>
///     The SDK's licence status: the tier it runs in and its explanation.
/// </summary>
/// <param name="Tier">The licence tier the SDK runs in.</param>
/// <param name="Message">The SDK's free-form explanation of the decision.</param>
public readonly record struct AxioForceLicenseStatus(AxioForceLicenseTier Tier, string Message);

/// <summary>
///     Turns raw AxioForce SDK error events into clean logs and UI warnings.
/// </summary>
/// <remarks>
///     Three kinds of SDK event are handled:
///     <list type="bullet">
///         <item>
///             Warning codes 1010 to 1012 -- the licence status is read again, and a drop to the Free tier
///             (60 Hz block averages) raises a warning.
///         </item>
///         <item>
///             Code 1020 -- no calibration model for a plate. The SDK sends no data for it; an
///             instruction is logged and a warning raised once per plate.
///         </item>
///         <item>
///             Code 1003 -- a plate stopped sending data and the SDK could not recover it; this is logged.
///         </item>
///     </list>
/// </remarks>
internal sealed class AxioForceSdkStatusMonitor : IDisposable
{
    private const int PlateUnresponsiveCode = 1003;
    private const int LicenseWarningFirstCode = 1010;
    private const int LicenseWarningLastCode = 1012;
    private const int ModelDownloadFailedCode = 1020;

    /// <summary>
    /// A replay subject gives late subscribers every warning raised so far, including the one-off
    /// licence and model warnings.
    /// </summary>
    private readonly ReplaySubject<AxioForceUserWarning> _warnings = new();
    private readonly Lock _gate = new();
    private readonly HashSet<string> _devicesWithoutModel = new(StringComparer.Ordinal);
    private readonly Func<AxioForceLicenseStatus?> _readLicenseStatus;
    private readonly IDisposable _errorSubscription;
    private AxioForceLicenseTier? _tier;
    private bool _statusReadFailureLogged;

    /// <param name="errors">Error events raised by the SDK, in native order.</param>
    /// <param name="readLicenseStatus">Reads the SDK's current license status; may return <see langword="null" />.</param>
    public AxioForceSdkStatusMonitor(
        IObservable<ErrorEvent> errors,
        Func<AxioForceLicenseStatus?> readLicenseStatus)
    {
        ArgumentNullException.ThrowIfNull(errors);
        _readLicenseStatus = readLicenseStatus ?? throw new ArgumentNullException(nameof(readLicenseStatus));

        _errorSubscription = errors.Subscribe(OnError);
    }

    /// <summary>Advisories and transient warnings. Completes with <see cref="Dispose" />.</summary>
    public IObservable<AxioForceUserWarning> Warnings
        => _warnings.Where(w => w != AxioForceUserWarning.LicenseInactive || LicenseTier != AxioForceLicenseTier.Licensed);

    /// <summary>
    ///     The SDK's current tier, or <see langword="null" /> if it is not currently known.
    /// </summary>
    public AxioForceLicenseTier? LicenseTier
    {
        get
        {
            using var scope = _gate.EnterScope();
            return _tier;
        }
    }

    /// <summary>
    ///     Reads the SDK's license status and reports any tier change.
    /// </summary>
    /// <param name="trigger">Why the check is happening now, for the log line.</param>
    public void CheckLicense(string trigger)
    {
        var raiseWarning = false;
        // Tier read, compare and update happen under the lock so concurrent checks report a tier
        // change only once.
        using (_gate.EnterScope())
        {
            AxioForceLicenseStatus status;
            try
            {
                var read = _readLicenseStatus();
                if (read is null)
                {
                    // A missing status is logged only once per monitor, and the known tier is left
                    // unchanged.
                    if (!_statusReadFailureLogged)
                    {
                        _statusReadFailureLogged = true;
                        Log.Collect.Error(
                            $"The AxioForce SDK did not report its licence status ({trigger}). The SDK may be limiting force data to 60 Hz.");
                    }

                    return;
                }

                status = read.Value;
            }
            catch (Exception ex) when (ex is EntryPointNotFoundException or DllNotFoundException)
            {
                // The SDK cannot be asked for its licence status; the known tier stays as it was.
                Log.Collect.Error(ex,
                    $"Could not read the AxioForce SDK licence status ({trigger}). The SDK may be limiting force data to 60 Hz.");
                return;
            }

            // Repeated licence events with an unchanged tier stay silent.
            if (_tier == status.Tier)
            {
                return;
            }

            _tier = status.Tier;
            // Any tier other than Licensed, including an unknown value, counts as limited and
            // warns.
            raiseWarning = status.Tier != AxioForceLicenseTier.Licensed;

            if (raiseWarning)
            {
                var reason = string.IsNullOrWhiteSpace(status.Message) ? "no key accepted" : status.Message;
                Log.Collect.Warn(
                    $"The AxioForce SDK runs in the Free tier ({trigger}): every plate is limited " +
                    $"to 60 Hz block averages instead of its native rate. SDK reason: {reason}.");
            }
            else
            {
                Log.Collect.Info(
                    $"AxioForce SDK licence active ({trigger}): plates stream at their native rate.");
            }
        }

        // The warning is pushed outside the lock so subscribers that read LicenseTier cannot
        // deadlock or run while it is held.
        if (raiseWarning)
        {
            _warnings.OnNext(AxioForceUserWarning.LicenseInactive);
        }
    }

    private void OnError(ErrorEvent error)
    {
        // Must never throw into the SDK's event-callback thread.
        try
        {
            // Other codes are ignored on purpose; only these three have handling.
            switch (error.ErrorCode)
            {
                case >= LicenseWarningFirstCode and <= LicenseWarningLastCode:
                    CheckLicense($"after SDK event {error.ErrorCode}");
                    break;

                case ModelDownloadFailedCode:
                    OnModelUnavailable(error);
                    break;

                case PlateUnresponsiveCode:
                    Log.Collect.Warn(
                        $"AxioForce plate '{error.DeviceName ?? "unknown"}' stopped sending data and the SDK could not recover it; the plate needs to be reconnected. SDK message: {error.Message}");
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Error handling AxioForce SDK event {error.ErrorCode}.");
        }
    }

    private void OnModelUnavailable(ErrorEvent error)
    {
        // Events without a device name all share "unknown", so only the first of them warns.
        var deviceName = error.DeviceName ?? "unknown";

        using (_gate.EnterScope())
        {
            // HashSet.Add returns false for a plate already reported, giving one warning per plate
            // for the monitor's lifetime.
            if (!_devicesWithoutModel.Add(deviceName))
            {
                return;
            }
        }

        Log.Collect.Error(
            $"AxioForce plate '{deviceName}' has no usable calibration model, so the SDK sends no data for it. Connect the computer to the internet, then reconnect the plate so the SDK can download its model. SDK message: {error.Message}");

        _warnings.OnNext(AxioForceUserWarning.ModelUnavailable);
    }

    public void Dispose()
    {
        // Unsubscribing first keeps SDK events from pushing into the subject after it is completed
        // and disposed.
        _errorSubscription.Dispose();
        _warnings.OnCompleted();
        _warnings.Dispose();
    }
}
