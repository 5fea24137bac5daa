/*
 * Keeps the latest center-of-pressure view and plate surface size for a live motion plate by
 * combining force and pressure sample streams. The constructor subscribes to one stance analyser
 * for the current stances. It then merges the two buffer event streams with CombineLatest and
 * sends every combined pair into OnData. OnData works out the rotated plate version from settings
 * and the active student, builds the center of pressure from the force list and stances, stores
 * the results under a lock and raises DataUpdated. Dispose ends every subscription held in the
 * shared CompositeDisposable.
 */
#region Using Directives

using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect;
using MelraLin.Collect.Torbetro;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.Hardware.DataViews;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.NetFx.Extensions;
using ReactiveUI;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using UnitsNet;
using UnitsNet.Clean;
using UnitsNet.Extensions.NumberToAngle;
using UnitsNet.Units;

#endregion Using Directives

namespace TelnoRen.Model.Analysis.DataViews
{
	public sealed class LiveMotionPlateDataView : ILiveMotionPlateDataView
	{
		#region Private Fields

		private readonly GeneralSettings _generalSettings;
		private readonly IActiveStudentService _activeStudentService;
		private readonly HardwareSettings _hardwareSettings;
		private CenterOfPressureView _centerOfPressure;
		private Length2d _dimensions;
		private bool _isDisposed;
		/// <summary>
		/// Serialises the paired store of _centerOfPressure and _dimensions together with the
		/// DataUpdated call that follows it in OnData.
		/// </summary>
		private readonly object _syncRoot = new object();
		/// <summary>
		/// Holds every subscription made in the constructor so Dispose can end them all at once.
		/// </summary>
		private readonly CompositeDisposable _cd = new CompositeDisposable();

		#endregion Private Fields

		#region Public Constructors

		public LiveMotionPlateDataView(GeneralSettings generalSettings, HardwareSettings hardwareSettings, IActiveStudentService activeStudentService, IPressureDataStanceAnalyser stanceAnalyserPressure, PressureDataBufferFiltered ppBuff, ForcePlateDataBufferFiltered forcePlateDataBuffer, ForceDataStanceAnalyser stanceAnalysisForce)
		{
			if (hardwareSettings == null) throw new ArgumentNullException("hardwareSettings");

			_generalSettings = generalSettings ?? throw new ArgumentNullException("generalSettings");
			_hardwareSettings = hardwareSettings ?? throw new ArgumentNullException("hardwareSettings");
			_activeStudentService = activeStudentService ?? throw new ArgumentNullException("activeStudentService");
			_centerOfPressure = CenterOfPressureView.Empty;

			// The pressure analyser wins when both are given. The force analyser only supplies a
			// base stance, so in that case CurrentStance stays at its default and OnData passes no
			// stance samples.
			if (stanceAnalyserPressure != null)
			{
				_cd.Add(stanceAnalyserPressure.WhenAnyValue(v => v.CurrentBaseStance).Subscribe(baseStance => CurrentBaseStance = baseStance.Stance));
				_cd.Add(stanceAnalyserPressure.WhenAnyValue(v => v.CurrentStance).Subscribe(stance => CurrentStance = stance));
			}
			else if (stanceAnalysisForce != null)
			{
				_cd.Add(stanceAnalysisForce.WhenAnyValue(v => v.CurrentBaseStance).Subscribe(baseStance => CurrentBaseStance = baseStance));
			}
			else
			{
				throw new ArgumentException("Need either pressure or force stance analyser");
			}
			// StartWith(null) gives each stream a value up front, so CombineLatest emits at once
			// and later fires when either stream alone produces. A missing buffer becomes a single
			// null, so the other stream still drives updates.
			var pressureSamples = ppBuff != null ? Observable.FromEvent<PressureSample>(h => ppBuff.ProcessedData += h, h => ppBuff.ProcessedData -= h).StartWith(null as PressureSample) : Observable.Return(null as PressureSample);
			var forceSamples = forcePlateDataBuffer != null ? Observable.FromEvent<ForceSampleV2List>(h => forcePlateDataBuffer.DataReceived += h, h => forcePlateDataBuffer.DataReceived -= h).StartWith(null as ForceSampleV2List) : Observable.Return(null as ForceSampleV2List);

			// Each new pressure sample is paired again with the last force list, so the center of
			// pressure is rebuilt from that same force list on every pressure sample.
			_cd.Add(forceSamples.CombineLatest(pressureSamples, (f, p) => new { f, p }).Subscribe(v => OnData(v.f, v.p)));
		}

		#endregion Public Constructors

		#region Public Events

		public event Action<ILiveMotionPlateDataView> DataUpdated;

		#endregion Public Events

		#region Public Properties

		public PressureSampleWithStanceInfo CurrentStance { get; private set; }

		public IStanceInfo CurrentBaseStance { get; private set; }

		public CenterOfPressureView CenterOfPressure => _centerOfPressure;

		public Length2d Dimensions => _dimensions;

		#endregion Public Properties

		#region Public Methods

		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				// After disposal CenterOfPressure reads null. The flag is set in finally, so a
				// second call returns at once even if disposing the subscriptions threw.
				_centerOfPressure = null;
				_cd.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion Public Methods

		#region Private Methods

		private void OnData(ForceSampleV2List force, PressureSample pressure)
		{
			// Rotation comes only from the first configured force plate, with 0 degrees when none
			// is set up. The left-handed flag defaults to false when there is no active student.
			var rotateCcw = 0;
			if (_hardwareSettings.ForcePlates.Any())
			{
				rotateCcw = _hardwareSettings.ForcePlates.First().RotateCcw;
			}
			var isLeftHanded = _activeStudentService.ActiveStudent?.IsLeftHanded ?? false;
			var plateVersion = SensorPlateUtils.GetRotatedSensorPlateVersion(_hardwareSettings.SensorPlateVersion, _generalSettings.Sport, isLeftHanded, rotateCcw.Degrees());

			// Need to indicate update for pressure data
			if (pressure != null)
			{
				// This raise happens outside the lock. When the force path does not return early,
				// the same pressure sample raises DataUpdated a second time below.
				DataUpdated?.Invoke(this);
			}

			CenterOfPressureView centerOfPressure = null;

			// Forces?
			if (force != null)
			{
				// A non-null but empty force list returns here. It leaves the previous center of
				// pressure and dimensions untouched and skips the second event.
				if (force.IsNullOrEmpty()) return;
				// A set CurrentStance supplies its stance as the single stance sample. The default
				// value, as seen when only the force analyser feeds this view, gives null.
				var stanceSamples = !CurrentStance.Equals(default(PressureSampleWithStanceInfo))
					? new[] { CurrentStance.Stance }
					: null;
				centerOfPressure = CenterOfPressureViewFactory.FromMotionPlate(plateVersion, force, CurrentBaseStance, stanceSamples);
			}

			lock (_syncRoot)
			{
				// With no force list the stored center of pressure becomes null, not
				// CenterOfPressureView.Empty.
				_centerOfPressure = centerOfPressure;
				_dimensions = plateVersion.SurfaceDimensions;

				var handler = DataUpdated;
				handler?.Invoke(this);
			}
		}

		#endregion Private Methods
	}
}
