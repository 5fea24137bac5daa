/*
 * Reports low free storage, in bytes, on one mobile device, following the same flow as the battery
 * check. A fresh reading below the warning or critical threshold raises the problem. Once raised,
 * it stays until the remaining space reaches that severity's threshold plus StorageHysteresis.
 * While it is active, the user-facing texts are rebuilt from each reading, with Humanizer
 * formatting the byte counts.
 */
using Humanizer;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Low-storage problem heuristic for a connected <see cref="IMobileDeviceHealth" /> device. Like
///     <see cref="LowBatteryHeuristic" />, it reports warning and critical levels with hysteresis.
/// </summary>
public sealed class LowStorageHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    private readonly IMobileDeviceHealth _device;
    private readonly DeviceHealthThresholds _thresholds;

    /// <inheritdoc />
    public LowStorageHeuristic(ICaptureModelSource captureModelSource, IMobileDeviceHealth device,
        DeviceHealthThresholds thresholds) : base(captureModelSource)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _thresholds = thresholds ?? throw new ArgumentNullException(nameof(thresholds));
        Description = $"Low storage on {device.DeviceName}";
        ShortDescription = "Low storage";
        Severity = SeverityEnum.Warning;
    }

    /// <inheritdoc />
    public override string HeuristicId => $"mobile-low-storage-{_device.DeviceName}";

    /// <inheritdoc />
    public override string IconName => "Harddisk";

    /// <inheritdoc />
    public override string TooltipText => Description;

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Free up space on the device by removing unused apps or media
        2. Transfer captured videos off the device
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        // Negative values are clamped to zero, and zero is taken to mean no reading rather than a
        // full device.
        var remaining = Math.Max(_device.StorageRemaining, 0L);
        if (remaining == 0L) // no storage reading from the device — don't report a problem
        {
            SetProblemDetected(false, triggerTime);
            return;
        }

        var isCritical = remaining < _thresholds.StorageCritical;
        var isWarning = remaining < _thresholds.StorageWarning;

        bool isProblemActive;
        if (IsProblemDetected)
        {
            // The release threshold depends on the current severity; for example, with critical
            // 500 MB and hysteresis 100 MB, a Critical problem clears only once 600 MB or more
            // remain.
            var releaseThreshold = Severity == SeverityEnum.Critical
                ? _thresholds.StorageCritical + _thresholds.StorageHysteresis
                : _thresholds.StorageWarning + _thresholds.StorageHysteresis;
            if (remaining < releaseThreshold)
            {
                if (isCritical)
                {
                    // Severity is set before UpdateDescriptions, because that method reads it to
                    // decide on the critical suffix.
                    Severity = SeverityEnum.Critical;
                }

                UpdateDescriptions(remaining);
                isProblemActive = true;
            }
            else
            {
                // This branch never lowers a Critical problem to Warning; the problem is either
                // kept as it is or released.
                isProblemActive = false;
            }
        }
        else
        {
            isProblemActive = isCritical || isWarning;
            if (isProblemActive)
            {
                // Set before UpdateDescriptions runs, since the description text depends on the
                // severity.
                Severity = isCritical ? SeverityEnum.Critical : SeverityEnum.Warning;
                UpdateDescriptions(remaining);
            }
        }

        SetProblemDetected(isProblemActive, triggerTime);
    }

    private void UpdateDescriptions(long remaining)
    {
        // Uses Humanizer's byte formatting with at most one decimal; for example, 1,572,864 bytes
        // gives "1.5 MB".
        var remainingText = remaining.Bytes().Humanize("0.#");
        // Only Critical severity adds the ring-buffer note to the description.
        var criticalMessage = Severity == SeverityEnum.Critical ? " — ring buffer disabled" : "";
        Description = $"Low storage on {_device.DeviceName} ({remainingText} remaining{criticalMessage})";
        ShortDescription = $"Storage {remainingText}";
        TechnicalDetails = $"Storage remaining: {remainingText}, Warning: {_thresholds.StorageWarning.Bytes().Humanize("0.#")}, Critical: {_thresholds.StorageCritical.Bytes().Humanize("0.#")}";
    }
}
