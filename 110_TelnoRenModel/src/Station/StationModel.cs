/*
 * Holds the state of a sealed station model that implements the station model, directory, command
 * and hardware-store contracts. Reactive subjects carry the multi-station flag, sensor-plate
 * participation and plate configuration source. Capture, assignment and work dependencies are
 * resolved lazily, and further fields keep station-switch bookkeeping and disposal status.
 */
using System.Runtime.CompilerServices;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Station;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnitsNet;
using System;

namespace TelnoRen.Model.Station;

public sealed partial class StationModel : IStationModel, IStationDirectory, IStationCommands, IStationHardwareStore, IDisposable
{
    /// <summary>
    /// A BehaviorSubject keeps its latest value and replays it to each new subscriber, so a late
    /// reader still sees the current flag.
    /// </summary>
    private readonly BehaviorSubject<bool> _isMultiStationUserEnabled;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IForcePlateDevicesModel _forcePlateDevicesModel;
    private readonly IPressurePadDevicesModel _pressurePadDevicesModel;
    /// <summary>
    /// Lazy defers creating these dependencies until the first Value read, and later reads reuse
    /// that same instance.
    /// </summary>
    private readonly Lazy<ICaptureModel> _captureModel;
    private readonly Lazy<IStationAssignmentService> _assignmentServiceLazy;
    private readonly Lazy<IWorkModel> _workModelLazy;
    private readonly StationSettings _stationSettings;
    private readonly IBrandingFlagsModel? _brandingFlags;
    private readonly ISchedulers _schedulers;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// This field is not readonly, so it can be assigned after construction, unlike the
    /// dependencies above.
    /// </summary>
    private IWorkModel _resolvedWorkModel;

    private readonly BehaviorSubject<SensorPlateParticipation> _sensorPlateParticipation;
    private readonly BehaviorSubject<ConfigurationSource> _plateConfigurationSource;
    private readonly PlateDistributionService _plateDistributionService;
    private readonly ICalibrationSnapshotStore _calibrationSnapshotStore;

    private readonly IObservable<ImmutableArray<StationState>> _stationStates;

    /// <summary>
    /// These are nullable, and each is null whenever no subscription is held.
    /// </summary>
    private IDisposable? _switchTransitionSub;
    private IDisposable? _switchHardwareDropSub;
    private Guid _preSwitchStationId;
    private bool _preSwitchOverrideActive;
    private string? _preSwitchLastSwitchReason;

    private bool _isDisposed;
    private int _isSwitchingStation;

    private bool _isRotatingPlayer;
}
