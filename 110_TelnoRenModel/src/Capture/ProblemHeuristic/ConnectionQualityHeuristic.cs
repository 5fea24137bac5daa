/*
 * Flags high round-trip latency to a mobile device as a capture problem. Each Update reads the
 * device's current round-trip time and compares it with the role thresholds. It sets severity and
 * texts, then passes the verdict to the base SetProblemDetected, which adds its own time-based
 * hysteresis on top of the latency hysteresis applied here.
 */
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using MelraLin.Utils.Types;

namespace TelnoRen.Model.Capture.ProblemHeuristic
{
    /// <summary>
    /// Diagnoses connection quality by measuring network latency (RTT) to a WiFi device.
    /// Thresholds are role-aware via DeviceHealthThresholds.
    /// </summary>
    public sealed class ConnectionQualityHeuristic : CaptureSourceProblemHeuristicBase
    {
        private readonly IMobileDeviceHealth _device;
        private readonly DeviceHealthThresholds _thresholds;

        public ConnectionQualityHeuristic(
            ICaptureModelSource captureModelSource,
            IMobileDeviceHealth device,
            DeviceHealthThresholds thresholds)
            : base(captureModelSource)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _thresholds = thresholds ?? throw new ArgumentNullException(nameof(thresholds));

            // Initial texts until a measurement crosses a threshold; UpdateDescriptions then
            // replaces them with the measured latency.
            Description = $"Connection quality on {device.DeviceName}";
            ShortDescription = "Connection quality";
            Severity = SeverityEnum.Info;
        }

        public override string HeuristicId => $"mobile-connection-quality-{_device.DeviceName}";
        public override string IconName => "WifiAlert";
        public override string TooltipText => Description;
        public override string RepairGuidance =>
            "1. Move the device closer to the Wi-Fi router\n" +
            "2. Reduce Wi-Fi interference from other devices\n" +
            "3. Consider using a USB connection for best performance";

        public override void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
        {
            // Negative readings are clamped to zero, and zero counts as no measurement, which
            // clears the problem.
            var rtt = Math.Max(_device.RoundTripMs, 0L);

            if (rtt == 0)
            {
                SetProblemDetected(false, triggerTime);
                return;
            }

            bool problem;
            bool isCritical = rtt >= _thresholds.RttCritical;
            bool isWarning = rtt >= _thresholds.RttWarning;

            // Once detected, the problem stays active until latency falls below the current
            // severity's threshold minus RttHysteresis. With illustrative values of Warning 200,
            // Critical 500 and Hysteresis 50, a warning at 160 ms persists because the recovery
            // point is 150 ms, while 140 ms clears it.
            if (IsProblemDetected)
            {
                long recoveryThreshold = Severity == SeverityEnum.Critical
                    ? _thresholds.RttCritical - _thresholds.RttHysteresis
                    : _thresholds.RttWarning - _thresholds.RttHysteresis;

                if (rtt >= recoveryThreshold)
                {
                    // Severity can only rise to Critical on this path, so a Critical problem whose
                    // latency drops below the critical recovery point is cleared rather than
                    // downgraded.
                    if (isCritical) Severity = SeverityEnum.Critical;
                    UpdateDescriptions(rtt);
                    SetProblemDetected(true, triggerTime);
                    return;
                }

                SetProblemDetected(false, triggerTime);
                return;
            }

            problem = isCritical || isWarning;
            if (problem)
            {
                // The warning band is reported with Info severity.
                Severity = isCritical ? SeverityEnum.Critical : SeverityEnum.Info;
                UpdateDescriptions(rtt);
            }
            SetProblemDetected(problem, triggerTime);
        }

        private void UpdateDescriptions(long rtt)
        {
            var quality = rtt >= _thresholds.RttCritical ? "Very poor" : "Poor";
            Description = $"{quality} connection to {_device.DeviceName} ({rtt}ms latency)";
            ShortDescription = $"Latency {rtt}ms";
            TechnicalDetails = $"RTT: {rtt}ms, Warning: {_thresholds.RttWarning}ms, Critical: {_thresholds.RttCritical}ms";
        }
    }
}
