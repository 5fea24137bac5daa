/*
 * Creates one TakeSaveModel for each capture and fixes, at trigger time, the values the take is
 * saved with later: the station id, the highest plate-assignment confidence, the student context
 * and the latest capture parameters. The constructor subscribes to the capture parameters stream
 * and keeps the last value it received. Dispose ends that subscription. Create reads the active
 * station through a one-value subscription that is disposed when Create returns.
 */
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;

namespace TelnoRen.Model.Capture;

public sealed class TakeSaveModelFactory : ITakeSaveModelFactory, IDisposable
{
	#region Constructors

	public TakeSaveModelFactory(IActiveStudentService activeStudentService,
		IStackModel stackModel,
		ISportActivityModel sportActivityModel,
		IUnitOfWork unitOfWork,
		ICurrentCaptureParametersModel currentCaptureParameters,
		IUserWeightModel userWeightModel,
		IStationModel stationModel)
	{
		_activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
		_stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
		_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
		_userWeightModel = userWeightModel ?? throw new ArgumentNullException(nameof(userWeightModel));
		_sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
		_stationModel = stationModel ?? throw new ArgumentNullException(nameof(stationModel));
		ArgumentNullException.ThrowIfNull(currentCaptureParameters);
		// The subscription is added to _cds so that Dispose ends it.
		currentCaptureParameters.CurrentCaptureParameters.Subscribe(parameters =>
		{
			_currentCaptureParameters = parameters;
		}).AddTo(_cds);
	}

	#endregion

	#region IDisposable

	public void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		try
		{
			_cds.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}

	#endregion

	#region Other Methods

	public ITakeSaveModel Create(TimeSpan triggerTimeRelativeToTake)
	{
		// Capture the station id from the active station (if any).
		Guid? snapshotStationId = null;
		string? snapshotConfidence = null;
		// Only a value emitted while Subscribe runs is captured. If none arrives before Create
		// returns, the station id and the confidence stay null.
		using var _ = _stationModel.ActiveStation.Take(1).Subscribe(s =>
		{
			snapshotStationId = s?.Id;
			if (s is not null)
			{
				snapshotConfidence = SnapshotAssignmentConfidence(s);
			}
		});

		// Capture who the capture is FOR, now, at trigger time — the take is saved later, and the
		// student may change while the capture is still running.
		CaptureStudentContext captureContext = CaptureStudentContext.Snapshot(_activeStudentService);

		return new TakeSaveModel(
			triggerTimeRelativeToTake,
			_activeStudentService,
			_stackModel,
			_sportActivityModel,
			_unitOfWork,
			_userWeightModel,
			_currentCaptureParameters,
			snapshotStationId,
			captureContext,
			snapshotConfidence);
	}

	/// <summary>
	/// Returns null when there are no slots. Otherwise it returns the name of the highest
	/// confidence by enum order among the slots that have one, or the name of None if no slot has a
	/// confidence.
	/// </summary>
	private static string? SnapshotAssignmentConfidence(IStation station)
	{
		var slots = station.ForcePlateSlots;
		if (slots is null || slots.Count == 0) return null;
		var highest = AutoAssignConfidence.None;
		foreach (var slot in slots)
		{
			if (slot.Confidence is { } c && c > highest) highest = c;
		}
		return highest.ToString();
	}

	#endregion

	#region Fields

	private readonly IActiveStudentService _activeStudentService;
	private readonly ISportActivityModel _sportActivityModel;
	private readonly IUnitOfWork _unitOfWork;
	private readonly IUserWeightModel _userWeightModel;
	private readonly IStackModel _stackModel;
	private readonly IStationModel _stationModel;
	/// <summary>
	/// Replaced each time the stream emits, and each Create passes on the value current at that
	/// moment.
	/// </summary>
	private ICaptureParameters _currentCaptureParameters;
	private readonly DisposableGroup _cds = new();
	private bool _isDisposed;

	#endregion
}
