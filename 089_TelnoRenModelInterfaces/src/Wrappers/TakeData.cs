using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces.Wrappers;

public sealed class TakeData(List<ForceDataWithId> forceData,
        List<PressureDataWithPlateId> pressureData,
        InMemoryLaunchMonitorData? launchMonitor = null,
        List<MotionCaptureData>? motionCaptureData = null,
        IReadOnlyList<TakeDataLoadFailure>? loadFailures = null)
{
    /// <summary>
    /// Null force or pressure lists are replaced with new empty lists, so these two are never null
    /// after construction.
    /// </summary>
    public List<ForceDataWithId> ForceDataList { get; } = forceData ?? [];
    public List<PressureDataWithPlateId> PressureDataList { get; } = pressureData ?? [];
    public InMemoryLaunchMonitorData? LaunchMonitor { get; } = launchMonitor;
    /// <summary>
    /// Unlike the lists above, a null motion-capture list stays null, so callers must check it
    /// before use.
    /// </summary>
    public List<MotionCaptureData>? MotionCaptureDataList { get; } = motionCaptureData;

    /// <summary>
    ///     Per-file details for every device file that was referenced by the Take but
    ///     could not be loaded into memory. Empty when all data was read cleanly.
    /// </summary>
    public IReadOnlyList<TakeDataLoadFailure> LoadFailures { get; } = loadFailures ?? [];
}
