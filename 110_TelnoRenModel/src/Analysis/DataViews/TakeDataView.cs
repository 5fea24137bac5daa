using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Profiling;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using UnitsNet;

namespace TelnoRen.Model.Analysis.DataViews;

/// <summary>
/// Read-only view over one recorded take. Plate and pad views are built once in the constructor,
/// and only the sport, activity, weight and foot-length streams can change afterwards.
/// </summary>
public sealed class TakeDataView: ITakeDataView
{
    private bool _isDisposed;
    private readonly DisposableGroup _subs = [];
    private readonly BehaviorSubject<Length> _personFootLength;
    private readonly List<IForcePlateView> _forceWithLayout = [];
    private readonly List<IPressurePadView> _pressureWithLayout = [];
    private readonly int _dualPlateSyncToleranceMs;

    /// <summary>
    ///     Creates a new instance of <see cref="TakeDataView" />
    /// </summary>
    /// <param name="debugSettings">Hardware debug settings; must not be null.</param>
    /// <param name="take">Parent take; must not be null.</param>
    /// <param name="unitOfWork">
    ///     Optional Unit of Work.  When non-null the view subscribes to
    ///     <see cref="IUnitOfWork.UpdatedTake" /> events (used in the Editor context to react to
    ///     take changes made by other view models).  Pass <see langword="null" /> for read-only Playback consumers
    ///     that do not need change-tracking.
    /// </param>
    /// <param name="dualPlateSyncToleranceMs">
    ///     Maximum time difference (ms) for matching samples between two force plates.
    ///     Defaults to 5 ms.
    /// </param>
    public TakeDataView(DebugSettings debugSettings, ITakeWithData take, IUnitOfWork? unitOfWork = null, int dualPlateSyncToleranceMs = 5)
    {
        ArgumentNullException.ThrowIfNull(debugSettings);
        // Stored before any plate view is built because TryCreateSynchronizedForceView reads it
        // while the constructor is still running.
        _dualPlateSyncToleranceMs = dualPlateSyncToleranceMs;
        TakeId = take.Id;
        // Handedness is read once here and passed to every plate and pad view, so later changes to
        // the take entity do not reach these views.
        IsLeftHanded = take.Entity.ResolvedHandedness is Handedness.Left;

        using var _ = DotNetProfiler.Span("TakeDataView.Create");
        LaunchMonitor = take.Entity.Data.LaunchMonitor;

        // A null or unrecognised version leaves DeviceLayout, CombinedForce, SynchronizedForceView
        // and PressurePad unset, and both view lists stay empty.
        SensorPlateVersion = SensorPlateVersions.TryGetFromVersionNumber(take.Entity.Data.SensorPlate?.Version);
        if (SensorPlateVersion is not null)
        {
            // Get the device name overwritten by the user, only for V2 sensor plates
            var deviceLayoutName = SensorPlateVersion is ISensorPlateWithLayout r
                ? r.LayoutDeviceIds.FirstOrDefault(v => v.Equals(take.Entity.Data.SensorPlate?.DeviceLayoutId)).Name
                : null;
            // Setup force plate device layout
            DeviceLayout = DeviceLayoutSettingFactory.Create(
                SensorPlateVersion,
                take.Entity.SportID,
                UnitsNet.Length.FromCentimeters(take.Entity.Data.SensorPlate?.Gap ?? 0),
                deviceLayoutName);

            // Force only
            foreach (var forceData in take.DataFromFiles.ForceDataList)
            {
                // A null result means no view could be built for this file, and that file is
                // skipped. The list can therefore hold fewer views than there are files.
                var forcePlateView = ForcePlateView.Create(forceData, DeviceLayout, SensorPlateVersion, IsLeftHanded);
                if (forcePlateView is not null)
                {
                    _forceWithLayout.Add(forcePlateView);
                }
            }

            // Create synchronized view for multi-force plate versions (V12, V14)
            SynchronizedForceView = TryCreateSynchronizedForceView();

            // Create combined force plate view for all versions
            // - Multi-force versions: uses synchronized data for accurate stance time via shadows
            // - Single-force versions: averages Left and Right plates together
            CombinedForce = CombinedForcePlateView.Create(IsLeftHanded, _forceWithLayout, DeviceLayout, SensorPlateVersion, SynchronizedForceView);

            // Pressure only
            foreach (var pressureData in take.DataFromFiles.PressureDataList)
            {
                // Every pad view shares the plate layout built above and its PressurePadLayout, so
                // the pads and plates use the same coordinate frame.
                var pressureView =
                    PressurePadView.CreatePlayback(
                        debugSettings: debugSettings,
                        ppData: pressureData,
                        isLeftHanded: IsLeftHanded,
                        pressurePadVersion: SensorPlateVersion.PressurePad,
                        layoutSettings: DeviceLayout,
                        pressurePadLayout: DeviceLayout.PressurePadLayout);
                if (pressureView is not null)
                {
                    _pressureWithLayout.Add(pressureView);
                }
            }

            // Always grab the first pressure pad view
            PressurePad = _pressureWithLayout.FirstOrDefault();
        }

        // Seeded from the entity value at construction so that new subscribers get the current
        // foot length straight away.
        _personFootLength = new BehaviorSubject<Length>(take.Entity.FootLength);

        Bookmarks = take.Entity.GetBookmarks();
        if (unitOfWork is not null)
        {
            // UpdatedTake fires for every take in the unit of work. The Id filter keeps only this
            // take's updates, and the event handler stays attached only while something is
            // subscribed.
            var dataViewTakeUpdates =
                Observable.FromEvent<Take>(
                        h => unitOfWork.UpdatedTake += h,
                        h => unitOfWork.UpdatedTake -= h)
                    .Where(v => v.Id == take.Id);

            // DistinctUntilChanged stops updates that leave the sport unchanged from reaching
            // subscribers. The entity value given here is the starting value until the first
            // update arrives.
            Sport = dataViewTakeUpdates.Select(v => v.SportID).DistinctUntilChanged()
                .ObserveAsProperty(take.Entity.SportID);
            Activity = dataViewTakeUpdates.Select(v => v.Activity).DistinctUntilChanged()
                .ObserveAsProperty(take.Entity.Activity);
            UserWeight = dataViewTakeUpdates.Select(v => v.UserWeight).DistinctUntilChanged()
                .ObserveAsProperty(take.Entity.UserWeight);
        }
        else
        {
            // Without a unit of work each value is a single snapshot of the entity and never
            // updates.
            Sport = Observable.Return(take.Entity.SportID).CastToNonBlocking();
            Activity = Observable.Return(take.Entity.Activity).CastToNonBlocking();
            UserWeight = Observable.Return(take.Entity.UserWeight).CastToNonBlocking();
        }

        Log.Model.Debug($"Sensor plate version [{SensorPlateVersion?.Name}]");
        Log.Model.Debug($"LaunchMonitor [{LaunchMonitor is not null}]");
        Log.Model.Debug($"PressureData [{PressureWithLayout.Count}]");
        Log.Model.Debug($"ForceWithLayout [{ForceWithLayout.Count}]");

        // This runs last so the debug lines above are written first. It reads the take directly
        // instead of the views, so it also reports files that produced no view.
        LogAvailableDataInfo(take, SensorPlateVersion);
    }

    /// <summary>
    ///     Unit of work used to refresh the take data source.
    /// </summary>
    public IUnitOfWork? RefreshTake { get; set; }

    /// <summary>
    ///     Attempts to create a synchronized force plate view for multi-force plate versions.
    ///     Returns null for versions with fewer than 2 force plates.
    /// </summary>
    private SynchronizedForcePlatesView? TryCreateSynchronizedForceView()
    {
        // The cast both filters and binds the version. Single-plate versions return null, and
        // CombinedForcePlateView then averages the left and right plates instead.
        if (SensorPlateVersion is not IMultiForceSensorPlateVersion multiForceVersion)
        {
            return null; // Not a multi-force plate version
        }

        if (ForceWithLayout is null)
        {
            throw new ArgumentNullException(nameof(ForceWithLayout));
        }

        var requiredPlates = multiForceVersion.ForcePlates.Count;
        // If any plate file was skipped or failed, synchronisation is skipped. A warning is logged
        // and no exception is thrown.
        if (ForceWithLayout.Count < requiredPlates)
        {
            Log.Analysis.Warn(
                $"Need {requiredPlates} force plate views but only have {ForceWithLayout.Count}; skipping synchronized force view");
            return null; // Missing force plate data
        }

        if (DeviceLayout is null)
        {
            throw new ArgumentException("Device layout is needed for multi-force plate version", nameof(DeviceLayout));
        }

        Log.Analysis.Debug($"Using {requiredPlates}-plate force-based stance analysis");
        // Samples from different plates are matched when their times differ by at most the
        // tolerance given to the constructor, which defaults to 5 ms.
        return SynchronizedForcePlatesView.SynchronizeForceViewsPlayback(ForceWithLayout, SensorPlateVersion,
            DeviceLayout, _dualPlateSyncToleranceMs);
    }

    /// <summary>
    ///     Synchronized force view for multi-force plate versions.
    ///     Null for single-force versions.
    /// </summary>
    public ISynchronizedForcePlatesView? SynchronizedForceView { get; }

    public DeviceLayoutSetting DeviceLayout { get; }

    public IObservable<Length> PersonFootLength => _personFootLength;
    public LaunchMonitorData? LaunchMonitor { get; }
    public int TakeId { get; }

    /// <summary>
    ///     Whether the take's foot orientation is left-handed, snapshotted at construction.
    /// </summary>
    public bool IsLeftHanded { get; }

    /// <summary>
    ///     First PressurePadView in this TakeDataView.
    /// </summary>
    public IPressurePadView? PressurePad { get; }

    public ISensorPlateVersion? SensorPlateVersion { get; }

    /// <summary>
    ///     The user weight of the take.
    ///     These would need to be subscribed to in order to keep the value up to date.
    /// </summary>
    public INonBlockingObservable<Mass?> UserWeight { get; }

    /// <summary>
    /// Calling this more than once is harmless. The flag is set in finally, so a second call
    /// returns early even if the first call threw part-way through.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _personFootLength.Dispose();
            _subs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("--- TakeDataView instance ---");

        sb.AppendLine($"Sensor plate version: {SensorPlateVersion?.Name}");
        sb.AppendLine($"LaunchMonitor: {LaunchMonitor is not null}");
        sb.AppendLine($"PressureData: {PressureWithLayout.Count}");
        sb.AppendLine($"Force: {ForceWithLayout.Count}");
        sb.AppendLine($"Is left-handed: {IsLeftHanded}");
        // Latest() reads the most recent value of each stream, so the output reflects any updates
        // received after construction.
        sb.AppendLine($"Sport: {Sport.Latest()}");
        sb.AppendLine($"Activity: {Activity.Latest()}");
        sb.AppendLine("--- END TakeDataView instance ---");

        return sb.ToString();
    }

    /// <inheritdoc />
    public INonBlockingObservable<SportEnum> Sport { get; }
    /// <inheritdoc />
    public INonBlockingObservable<ActivityEnum> Activity { get; }

    /// <summary>
    ///     All force views, each containing the data from its force plate.
    /// </summary>
    public IReadOnlyList<IForcePlateView> ForceWithLayout => _forceWithLayout;

    public ICombinedForcePlateView? CombinedForce { get; }

    /// <summary>
    ///     All pressure views, each containing data from its pressure pad.
    /// </summary>
    public IReadOnlyList<IPressurePadView> PressureWithLayout => _pressureWithLayout;

    public BookmarkList Bookmarks { get; }


    /// <summary>
    /// Logs available measurement data and device types using available view/data objects attached to the take
    /// </summary>
    /// <param name="take">Must not be null</param>
    /// <param name="sensorPlateVersion">Sensor plate version used when taking the measurements</param>
    private static void LogAvailableDataInfo(ITakeWithData take, ISensorPlateVersion? sensorPlateVersion)
    {
        if (sensorPlateVersion is not null)
        {
            var forceData = take.DataFromFiles.ForceDataList.FirstOrDefault();
            // The null-conditional comparison is false when there is no force file, so nothing is
            // logged in that case.
            if (forceData?.Data.Count > 0)
            {
                Log.Model.Info(
                    $"Force data [{forceData.Data.Count} samples], sensor plate version [{sensorPlateVersion.Version} - {sensorPlateVersion.Name}]");
            }

            var pressureData = take.DataFromFiles.PressureDataList.FirstOrDefault();
            if (pressureData?.Data is { Count: > 0 })
            {
                Log.Model.Info(
                    $"Pressure data [{pressureData.Data.Count} samples], sensor plate version [{sensorPlateVersion.Version} - {sensorPlateVersion.Name}]");
            }
        }

        var launchMonitor = take.Entity.Data.LaunchMonitor;

        if (launchMonitor is not null)
        {
            Log.Model.Info($"Launch monitor data [{launchMonitor.DeviceType}]");
        }

        // Numbering starts at 1. With no videos, the line is logged with an empty list.
        var videoClipNames = take.Entity.Data.Videos.Select((videoClip, i) => $"Video #{i + 1} ({videoClip.Name})").ToList();
        Log.Model.Info("Video clips: " + string.Join(", ", videoClipNames));
    }
}
