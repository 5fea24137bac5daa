using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;

namespace TelnoRen.Model.Capture.ProblemHeuristic;

/// <summary>
/// Thermal state, sourced from the device itself. Severity is distinct per level so a device
/// at its thermal ceiling is reported as an error rather than a warning.
///
/// Recovery is debounced so that brief oscillation around the fair-level threshold does not
/// clear the problem immediately.
/// </summary>
public sealed class ThermalThrottleHeuristic : CaptureSourceProblemHeuristicBase
{
    private static readonly TimeSpan RecoveryDebounce = TimeSpan.FromSeconds(10);

    private readonly IMobileDeviceHealth _device;

    private TimeSpan? _nominalSince;

    public ThermalThrottleHeuristic(
        ICaptureModelSource captureModelSource,
        IMobileDeviceHealth device)
        : base(captureModelSource)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));

        Description = $"Thermal state on {device.DeviceName}";
        ShortDescription = "Device temperature";

        Severity = SeverityEnum.Warning;
    }


    /// <summary>
    /// The device name is part of the id, so each device gets its own heuristic instance.
    /// </summary>
    public override string HeuristicId => "mobile-thermal-throttle-" + _device.DeviceName;
    public override string IconName => "Thermometer";
    public override string TooltipText => Description;

    public override string RepairGuidance =>
"""
1. Allow the device to cool down
2. Avoid direct sunlight
3. Remove protective case if possible
4. Reduce recording duration between captures
""";

    public override void Update(
        TimeInterval triggerTimeInterval,
        TimeSpan triggerTime)
    {
        // A null thermal state counts as nominal. Any value other than fair, serious or critical
        // is also treated as nominal.
        var thermalState = _device.ThermalState ?? "nominal";
        var isCritical = thermalState == "critical";
        var isElevated = thermalState is "fair" or "serious" or "critical";

        if (isElevated)
        {
            _nominalSince = null;
            // Severity is reassessed on every elevated update, so a drop from critical to serious
            // turns an error back into a warning.
            Severity = isCritical ? SeverityEnum.Error : SeverityEnum.Warning;
            UpdateDescriptions(thermalState);
            IsProblemDetected = true;
            return;
        }

        // Nominal — clear once debounce expires. Skip the stopwatch entirely when there's no
        // problem to recover from.
        if (! IsProblemDetected)
            return;

        _nominalSince ??= triggerTime;
        // Recovery is only cleared after the state has stayed non-elevated for the whole 10s
        // debounce. Any elevated reading in between sets _nominalSince back to null.
        if (triggerTime - _nominalSince.Value < RecoveryDebounce)
            return;

        _nominalSince = null;
        IsProblemDetected = false;
    }

    private void UpdateDescriptions(string state)
    {
        var levelText = state switch
        {
            "critical" => "Critical temperature",
            "serious" => "High temperature",
            _ => "Elevated temperature",
        };

        // The throttled flag is read on every elevated update, so the suffix follows the device's
        // current state.
        var throttledSuffix = _device.IsThrottled ? " — video quality throttled" : "";

        Description = $"{levelText} on {_device.DeviceName}{throttledSuffix}";
        ShortDescription = levelText ?? "";
        TechnicalDetails =
            $"Thermal state: {state}, Throttled: {_device.IsThrottled}";
    }
}
