/*
 * Raises a warning or critical low-battery problem for one mobile device by reading BatteryLevel
 * on each Update and comparing it with DeviceHealthThresholds. Once raised, the problem clears
 * only after the level climbs past the threshold for its current severity plus the hysteresis
 * margin. While it lasts, its texts are rewritten from the latest reading.
 */
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
///     Low-battery problem heuristic for a connected <see cref="IMobileDeviceHealth" /> device.
/// </summary>
public sealed class LowBatteryHeuristic : CaptureSourceProblemHeuristicBase, ICaptureModelProblemHeuristic,
    IDisposable
{
    private readonly IMobileDeviceHealth _device;
    private readonly DeviceHealthThresholds _thresholds;

    /// <inheritdoc />
    public LowBatteryHeuristic(ICaptureModelSource captureModelSource, IMobileDeviceHealth device,
        DeviceHealthThresholds thresholds) : base(captureModelSource)
    {
        // Both dependencies are required; DeviceName also feeds HeuristicId, so each device gets
        // its own identifier.
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _thresholds = thresholds ?? throw new ArgumentNullException(nameof(thresholds));
        Description = $"Low battery on {device.DeviceName}";
        ShortDescription = "Low battery";
        Severity = SeverityEnum.Warning;
    }

    /// <inheritdoc />
    public override string HeuristicId => $"mobile-low-battery-{_device.DeviceName}";

    /// <inheritdoc />
    public override string IconName => "BatteryAlert";

    /// <inheritdoc />
    public override string TooltipText => Description;

    /// <inheritdoc />
    public override string RepairGuidance =>
        """
        1. Connect the device to a charger
        2. Use a wired connection to reduce battery drain
        """;

    /// <inheritdoc />
    public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
        var level = Math.Clamp(_device.BatteryLevel, 0.0, 1.0);
        // Because the level is clamped first, negative readings also end up here and are treated
        // as missing.
        if (level == 0.0) // no battery reading from the device — don't report a problem
        {
            SetProblemDetected(false, triggerTime);
            return;
        }

        var isCritical = level < _thresholds.BatteryCritical;
        var isWarning = level < _thresholds.BatteryWarning;

        bool isProblemActive;
        if (IsProblemDetected)
        {
            // Example with warning 0.20, critical 0.10 and hysteresis 0.05: a Critical problem is
            // released only at 0.15 or more, and a Warning one only at 0.25 or more.
            var releaseThreshold = Severity == SeverityEnum.Critical
                ? _thresholds.BatteryCritical + _thresholds.BatteryHysteresis
                : _thresholds.BatteryWarning + _thresholds.BatteryHysteresis;
            if (level < releaseThreshold)
            {
                // While the problem is active, severity can rise to Critical, but this branch
                // never lowers it back to Warning.
                if (isCritical)
                {
                    Severity = SeverityEnum.Critical;
                }

                UpdateDescriptions(level);
                isProblemActive = true;
            }
            else
            {
                isProblemActive = false;
            }
        }
        else
        {
            // For a fresh detection, any level under the warning threshold raises the problem, and
            // the severity depends on which threshold was crossed.
            isProblemActive = isCritical || isWarning;
            if (isProblemActive)
            {
                Severity = isCritical ? SeverityEnum.Critical : SeverityEnum.Warning;
                UpdateDescriptions(level);
            }
        }

        SetProblemDetected(isProblemActive, triggerTime);
    }

    private void UpdateDescriptions(double level)
    {
        // Rounded to the nearest whole percent; for example, 0.087 gives 9.
        var percent = (int)Math.Round(level * 100);
        Description = $"Low battery on {_device.DeviceName} (~{percent}%)";
        ShortDescription = $"Battery ~{percent}%";
        TechnicalDetails = $"Battery level: {level:P0}, Warning: {_thresholds.BatteryWarning:P0}, Critical: {_thresholds.BatteryCritical:P0}";
    }
}
