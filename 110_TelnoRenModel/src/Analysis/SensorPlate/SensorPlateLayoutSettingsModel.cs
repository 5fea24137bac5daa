/*
 * Keeps three observable sensor plate gap values in step with their sources: one for playback
 * viewport A, one for playback viewport B, and one for live. The constructor feeds each playback
 * take stream into its A or B property. It also feeds the active layout's gap, converted to
 * centimetres, into the live property. For playback, a second subscription writes any loaded gap
 * pushed into A or B back onto the take entity and into the database through the unit of work. An
 * edit therefore only has to push a value. Live edits instead go through the device layout
 * settings, which the active layout model saves.
 */
using DynamicData.Kernel;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Entities.Forces;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using System;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;
using UnitsNet.Units;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.Model.Analysis.SensorPlate
{
	/// <inheritdoc cref="ISensorPlateLayoutSettingsModel"/>
	public class SensorPlateLayoutSettingsModel : ISensorPlateLayoutSettingsModel
	{
		/// <summary>
		/// Starts as Unloaded until a take's data arrives, and the save pipeline passes on only
		/// values that WhereIsLoaded accepts.
		/// </summary>
		private readonly ObservableProperty<GapWrapper> _customGapA
			= new(GapWrapper.Unloaded());

		/// <inheritdoc cref="ISensorPlateLayoutSettingsModel.CustomGapA"/>
		public IObservableProperty<GapWrapper> CustomGapA => _customGapA;

		private readonly ObservableProperty<GapWrapper> _customGapB
			= new(GapWrapper.Unloaded());

		/// <inheritdoc cref="ISensorPlateLayoutSettingsModel.CustomGapB"/>
		public IObservableProperty<GapWrapper> CustomGapB => _customGapB;

		private readonly ObservableProperty<GapWrapper> _customGapLive
			= new(GapWrapper.Unloaded());

		/// <inheritdoc />
		public IObservableProperty<GapWrapper> CustomGapLive => _customGapLive;

		private readonly ISchedulers _schedulers;
		private readonly IActiveSensorPlateLayoutModel _activeSensorPlateLayoutModel;
		private readonly IPlaybackModel _playbackModel;

		private readonly IUnitOfWork _unitOfWork;

		/// <summary>
		/// Holds every subscription made in the constructor and in InitializeForPlayback, so
		/// Dispose can end them together.
		/// </summary>
		private readonly DisposableGroup _cds = new();
		private bool _isDisposed;

		/// <inheritdoc cref="ISensorPlateLayoutSettingsModel" />
		public SensorPlateLayoutSettingsModel(
			IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
			IPlaybackModel playbackModel,
			IUnitOfWork unitOfWork,
			IAnalysisLiveModel liveModel,
			ISchedulers schedulers)
		{
			ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
			ArgumentNullException.ThrowIfNull(playbackModel);
			ArgumentNullException.ThrowIfNull(unitOfWork);
			ArgumentNullException.ThrowIfNull(liveModel);
			ArgumentNullException.ThrowIfNull(schedulers);

			_activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
			_playbackModel = playbackModel;
			_unitOfWork = unitOfWork;
			_schedulers = schedulers;

			InitializeForPlayback(ViewPortStateEnum.PlaybackA);
			InitializeForPlayback(ViewPortStateEnum.PlaybackB);

			// Set the custom gap for live to always be the active sensor plate layout's gap
			// Termination is not needed as this is the default behavior for the app.
			_activeSensorPlateLayoutModel.ActiveLayout
				.ObserveOn(_schedulers.Default) //Prioritize processing on an app thread.
				.Select(activeLayout => (Length?)activeLayout?.Gap.Value.ToUnit(LengthUnit.Centimeter))
				.DistinctUntilChanged()
				.Subscribe(currentGap =>
				{
					// As layout can have null gap (obsolete devices)
					GapWrapper layout =
						currentGap is not null
							? GapWrapper.WithValue(currentGap.Value!)
							: GapWrapper.Unsupported();

					// A layout with a null gap becomes Unsupported. Because of the
					// DistinctUntilChanged above, a new layout with the same centimetre gap emits
					// nothing here.
					_customGapLive.OnNext(layout);
				}).AddTo(_cds);
		}

		private void InitializeForPlayback(ViewPortStateEnum state)
		{
			IObservable<PlaybackModelTakeEntry> activePlaybackModel;
			switch (state)
			{
				case ViewPortStateEnum.PlaybackA:
					activePlaybackModel = _playbackModel.ActivePlaybackTakeA;
					break;
				case ViewPortStateEnum.PlaybackB:
					activePlaybackModel = _playbackModel.ActivePlaybackTakeB;
					break;
				default:
					// Only PlaybackA and PlaybackB have a take stream, so any other state is
					// logged and gets no subscriptions.
					Log.Analysis.Warn($"Cannot initialize sensor plate layout settings in playback mode with the given state {state}");
					return;
			}

			ObservableProperty<GapWrapper> customGapObs =
				state == ViewPortStateEnum.PlaybackA ? _customGapA : _customGapB;


			//Load playback take customGap
			activePlaybackModel.ObserveOn(_schedulers.Default)
				.Subscribe(takeEntry =>
				{
					// Three outcomes. A stored gap of 2.5 becomes WithValue(2.5 cm). A sensor
					// plate section with no gap becomes Unsupported. No take, or no sensor plate
					// section, becomes Unloaded.
					GapWrapper customGap =
						takeEntry?.Take?.Entity?.Data?.SensorPlate?.Gap is not null
							? GapWrapper.WithValue(Length.FromCentimeters(takeEntry.Take.Entity.Data.SensorPlate.Gap!.Value))
							: takeEntry?.Take?.Entity?.Data?.SensorPlate is not null ? GapWrapper.Unsupported() : GapWrapper.Unloaded();

					// This value also reaches the save subscription, but a loaded gap equals what
					// the entity already holds, so it is not written back.
					customGapObs.OnNext(customGap);
				}).AddTo(_cds);

			//Save customGap value to db if it changes.
			customGapObs.WhereIsLoaded()
				.WithLatestFrom(activePlaybackModel
						.Where(w => w?.Take is not null),
					(gap, take) => (Take: take.Take, gap)
				)
				.DistinctUntilChanged()
				.Subscribe(v =>
				{
					// Creates the sensor plate section when the take has none, so the gap can be
					// assigned below.
					v.Take!.Entity!.Data!.SensorPlate ??= new();

					// A wrapper without a value is stored as a null gap; otherwise the gap is
					// stored in centimetres.
					double? gap = v.gap.HasValue ? v.gap.Value.Centimeters : null;

					// Skips the database write when the entity already holds this gap, for example
					// right after the take was loaded.
					if (Equals(v.Take!.Entity!.Data!.SensorPlate.Gap, gap))
						return;

					v.Take!.Entity!.Data!.SensorPlate.Gap = gap;

					// The in-memory entity was updated first, so later comparisons see the new
					// value; the database update is keyed by take id.
					_unitOfWork.Do(ctx => { ctx.UpdateSensorPlateGap(v.Take.Id, gap); });

				}).AddTo(_cds);
		}

		#region Custom Gap

		/// <inheritdoc cref="ISensorPlateLayoutSettingsModel.GetCustomPlaybackGap"/>
		public IObservableProperty<GapWrapper>? GetCustomPlaybackGap(ViewPort viewPort)
		{
			// Only viewports A and B have a playback gap; any other viewport gets null, so callers
			// must check for it.
			switch (viewPort)
			{
				case ViewPort.A:
					return _customGapA;
				case ViewPort.B:
					return _customGapB;
				default:
					return null;
			}
		}

		/// <inheritdoc />
		public void UpdateTakeGapInAllViewPorts(int takeId, Length customGap)
		{
			// A take can be open in more than one viewport; empty Optionals are skipped and each
			// viewport found gets the update.
			foreach (Optional<ViewPort> viewPort in _playbackModel.GetViewPortForTakeId(takeId)
				         .Where(w => w.HasValue))
			{
				ViewPortStateEnum current;
				switch (viewPort.Value)
				{
					case ViewPort.A:
						current = ViewPortStateEnum.PlaybackA;
						break;
					case ViewPort.B:
						current = ViewPortStateEnum.PlaybackB;
						break;
					default:
						// An unmatched viewport passes the enum's default value, and the switch in
						// UpdateTakeGapByViewPortState decides what happens to it.
						current = default;
						break;
				}

				UpdateTakeGapByViewPortState(current, customGap);
			}
		}

		/// <inheritdoc cref="ISensorPlateLayoutSettingsModel.UpdateTakeGapByViewPortState"/>
		public void UpdateTakeGapByViewPortState(ViewPortStateEnum state, Length customGap)
		{
			switch (state)
			{
				case ViewPortStateEnum.PlaybackA:
					UpdateForPlayback(_customGapA, customGap);
					break;
				case ViewPortStateEnum.PlaybackB:
					UpdateForPlayback(_customGapB, customGap);
					break;
				case ViewPortStateEnum.Live:
					UpdateForLive(customGap);
					break;
				default:
					Log.Analysis.Warn($"Cannot update sensor plate layout settings in playback mode with the given state {state}");
					return;
			}
		}

		/// <summary>
		/// Saves nothing itself: the pushed value reaches the save subscription from
		/// InitializeForPlayback, which writes it to that viewport's current take.
		/// </summary>
		private void UpdateForPlayback(ObservableProperty<GapWrapper> customGapObs, Length customGap)
		{
			//Activates the load in the pipeline that is subscribed
			customGapObs.OnNext(GapWrapper.WithValue(customGap));
		}

		private void UpdateForLive(Length customGap)
		{
			ISensorPlateVersionWithDeviceLayout? sensorPlateVersionLayout = _activeSensorPlateLayoutModel.SensorPlateVersionWithLayoutLive.Latest();

			// Only a plate version that supports a custom gap accepts a live edit; otherwise the
			// call does nothing.
			if (sensorPlateVersionLayout?.Version is not IDualSensorWithCustomGap customGapSensor)
				return;

			DeviceLayoutSetting updatedLayout = sensorPlateVersionLayout.DeviceLayout;

			// Applies the new gap to the layout for this plate version before it is saved and made
			// the global active layout.
			DeviceLayoutSettingFactory.Update(
				updatedLayout,
				sensorPlateVersionLayout.Version,
				customGap);


			_activeSensorPlateLayoutModel.SetAndSaveDeviceLayoutSettings(updatedLayout, updateGlobalActiveLayout: true);

			//Needed if the actual setting does not change. I.E if the custom gap is zeroed out or if the person stops editing the value.
			_customGapLive.OnNext(GapWrapper.WithValue(customGap));
		}
		#endregion

		/// <inheritdoc />
		public void Dispose()
		{
			// Guards against repeat calls; the properties are disposed before the subscription
			// group.
			if (_isDisposed) return;

			_customGapA?.Dispose();
			_customGapB?.Dispose();
			_customGapLive?.Dispose();
			_cds?.Dispose();

			_isDisposed = true;
		}
	}
}
