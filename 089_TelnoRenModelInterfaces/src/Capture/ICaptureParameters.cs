/*
 * Describes which triggers and timings a capture allows, with trigger kinds as combinable bit
 * flags.
 */
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Capture;

[Flags]
public enum TriggerTypesEnum
{
    Manual = 1,
    Audio = 2,
    LaunchMonitor = 4,
    Countdown = 8,
    ForceJumpOff = 16,
    ForcePeakTrigger = 32,
    CopDistributionShiftTrigger = 64,
    /// <summary>
    /// All is 1|2|4|8|16|32|64 = 127, so it leaves out Time (128) added below.
    /// </summary>
    All = Manual | Audio | LaunchMonitor | Countdown | ForceJumpOff | ForcePeakTrigger | CopDistributionShiftTrigger,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    RadioStartStopAlarm = Audio,
    AudioVisualCountdown = Countdown,
    JumpOffDetection = ForceJumpOff,
    ForcePeak = ForcePeakTrigger,
    ForcePeakDetection = ForcePeakTrigger,
    CopDistributionShift = CopDistributionShiftTrigger,
    CopDistributionShiftDetection = CopDistributionShiftTrigger,
    Time = 128,
}

public interface ICaptureParameters
{
    TriggerTypesEnum AvailableTriggerTypes { get; }
    TimeSpan CaptureDuration { get; }
    TimeSpan BeforeTriggerDuration { get; }
    TimeSpan AfterTriggerDuration { get; }
    bool CustomizableCaptureDuration { get; }
    MovementVariationEnum MovementVariations { get; }

    /// <summary>
    /// Null when no target take count is given.
    /// </summary>
    public int? TargetTakeCount { get; }
}
