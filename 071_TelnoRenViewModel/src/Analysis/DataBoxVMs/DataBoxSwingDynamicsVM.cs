/*
 * Drives the golf swing dynamics data box from a golf swing analysis entry. Each time the swing
 * phases change, OnDataChanged recomputes the backswing and downswing durations, their ratios, a
 * speed ratio and two status flags. A second subscription pairs the phases with the playback
 * state, and RenderPlayback uses it to place the playhead inside each phase, clamped to the
 * durations OnDataChanged last stored. The name follows the entry's title. Dispose releases both
 * subscriptions and the name helper.
 */
using System;
using DynamicData.Kernel;
using MelraLin.Utils;
using MelraLin.Utils.Profiling;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Activities.GolfSwing;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using System.Reactive;
using System.Reactive.Linq;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	sealed class DataBoxSwingDynamicsVM : BaseDataBoxVM, IDataBoxSwingDynamicsVM
	{
		private readonly DisposableGroup _cds = new();

		private bool _isDisposed;

		private TimeSpan _backSwingDuration;
		private TimeSpan _backSwingPosition;
		private double _backSwingRatioToDownSwing;
		private double _backSwingRatioToBriteTix;
		private TimeSpan _downSwingDuration;
		private TimeSpan _downSwingPosition;
		private double _downSwingRatioToBackSwing;
		private double _downSwingRatioToBriteTix;
		private bool _isBookmarksNotSet;
		private bool _isInvalidData;
		private double _speedRatio;
		private TimeSpan _totalSwingDuration;

		public DataBoxSwingDynamicsVM(
			Ref<IAnalysisEntryGolfSwingDynamics> analysisEntry,
			IObservable<DataBoxLayout> layoutObs,
			ISchedulers schedulers)
			: base(
				analysisEntry.Cast<IAnalysisEntry>(),
				layoutObs,
				schedulers)
		{
			if (analysisEntry == default) throw new ArgumentNullException(nameof(analysisEntry));
			ArgumentNullException.ThrowIfNull(layoutObs);

			// Ready from the start: the values fill in as the observables emit.
			IsReady = true;

			// A failing title stream is logged and swapped for an empty one, so Name keeps its
			// last value instead of the property raising the error.
			_nameProp = analysisEntry.Value.Title.Catch((Exception e) =>
				{
					Log.VM.Error(e, $"Error when getting the databox name");
					return Observable.Empty<string>();
				})
				.ToProperty(this, v => v.Name);

			var dataObs = analysisEntry.Value.GolfSwingPhases;

			_cds.Add(dataObs.Subscribe(OnDataChanged));

			// Anonymous types compare by the values of all their members, so DistinctUntilChanged
			// drops a repeated pair of phases and state and skips a redundant render.
			_cds.Add(dataObs.CombineLatest(analysisEntry.Value.State, (data, playbackPosition) =>new
				{
					data,
					playbackPosition
				})
				.DistinctUntilChanged()
				.Subscribe(x => RenderPlayback(x.playbackPosition.Pos, x.data)));
		}

		/// <summary>
		/// Bounds of the 500 to 2500 ms window that SpeedRatio maps the total swing time onto.
		/// </summary>
		private static readonly TimeSpan MaxDuration = TimeSpan.FromMilliseconds(2500.0);
		private static readonly TimeSpan MinDuration = TimeSpan.FromMilliseconds(500.0);

		public double DownSwingRatioToBackSwing
		{
			get => _downSwingRatioToBackSwing;
			private set => this.RaiseAndSetIfChanged(ref _downSwingRatioToBackSwing, value);
		}
		
		public bool IsInvalidData
		{
			get => _isInvalidData;
			private set => this.RaiseAndSetIfChanged(ref _isInvalidData, value);
		}
		
		public bool IsBookmarksNotSet
		{
			get => _isBookmarksNotSet;
			private set => this.RaiseAndSetIfChanged(ref _isBookmarksNotSet, value);
		}

		public TimeSpan TotalSwingDuration
		{
			get => _totalSwingDuration;
			private set => this.RaiseAndSetIfChanged(ref _totalSwingDuration, value);
		}

		public TimeSpan BackSwingPosition
		{
			get => _backSwingPosition;
			private set => this.RaiseAndSetIfChanged(ref _backSwingPosition, value);
		}

		public TimeSpan BackSwingDuration
		{
			get => _backSwingDuration;
			private set => this.RaiseAndSetIfChanged(ref _backSwingDuration, value);
		}

		public TimeSpan DownSwingPosition
		{
			get => _downSwingPosition;
			private set => this.RaiseAndSetIfChanged(ref _downSwingPosition, value);
		}

		public TimeSpan DownSwingDuration
		{
			get => _downSwingDuration;
			private set => this.RaiseAndSetIfChanged(ref _downSwingDuration, value);
		}

		public double BackSwingRatioToDownSwing
		{
			get => _backSwingRatioToDownSwing;
			private set => this.RaiseAndSetIfChanged(ref _backSwingRatioToDownSwing, value);
		}

		public double BackSwingRatioToBriteTix
		{
			get => _backSwingRatioToBriteTix;
			private set => this.RaiseAndSetIfChanged(ref _backSwingRatioToBriteTix, value);
		}

		public double DownSwingRatioToBriteTix
		{
			get => _downSwingRatioToBriteTix;
			private set => this.RaiseAndSetIfChanged(ref _downSwingRatioToBriteTix, value);
		}

		public double SpeedRatio
		{
			get => _speedRatio;
			private set => this.RaiseAndSetIfChanged(ref _speedRatio, value);
		}

		private readonly ObservableAsPropertyHelper<string> _nameProp;
		public override string Name => _nameProp.Value;

		public override bool HasHelp => true;

		/// <summary>
		/// Safe to call twice. base.Dispose and the flag sit in finally, so the base is still
		/// disposed if releasing this class's own resources throws.
		/// </summary>
		public override void Dispose()
		{
			if (_isDisposed) return;

			try
			{
				_nameProp.Dispose();
				_cds.Dispose();
			}
			finally
			{
				base.Dispose();
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Each duration is floored at one tick, so a missing phase gives one tick rather than zero
		/// and none of the four divisions divides by zero. Example: a 750 ms takeaway and a 250 ms
		/// downswing give a total of 1000 ms, ratios to the total of 0.75 and 0.25, and 3 and 0.333
		/// between the two phases.
		/// </summary>
		private void OnDataChanged(GolfSwingPhases? golfSwingPhases)
		{
			using var span = DotNetProfiler.Span("DataBoxSwingDynamicsVM.OnDataChanged");

			BackSwingDuration = Max(golfSwingPhases?.TakeAwayPhase?.Duration ?? TimeSpan.Zero, TimeSpan.FromTicks(1));
			DownSwingDuration = Max(golfSwingPhases?.DownSwingPhase?.Duration ?? TimeSpan.Zero, TimeSpan.FromTicks(1));
			
			TotalSwingDuration = BackSwingDuration + DownSwingDuration;
			
			BackSwingRatioToBriteTix = BackSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;
			BackSwingRatioToDownSwing = BackSwingDuration.TotalMilliseconds / DownSwingDuration.TotalMilliseconds;

			DownSwingRatioToBriteTix = DownSwingDuration.TotalMilliseconds / TotalSwingDuration.TotalMilliseconds;
			DownSwingRatioToBackSwing = DownSwingDuration.TotalMilliseconds / BackSwingDuration.TotalMilliseconds;

			// between 500 and 2500
			var finalValue = (TotalSwingDuration - TimeSpan.FromMilliseconds(500));

			// SpeedRatio is not clamped. A 1000 ms total gives (1000 - 500) / 2000 = 0.25, 3000 ms
			// gives 1.25, and anything under 500 ms gives a negative value.
			SpeedRatio = finalValue.TotalMilliseconds / (MaxDuration - MinDuration).TotalMilliseconds;

			IsInvalidData = golfSwingPhases is null || TotalSwingDuration == TimeSpan.Zero;

			// Taken from the phases' IsDefault, and false when no phases have arrived.
			IsBookmarksNotSet = golfSwingPhases?.IsDefault ?? false;
		}

		/// <summary>
		/// On a tie, a is returned.
		/// </summary>
		private static TimeSpan Max(TimeSpan a, TimeSpan b) => a >= b ? a : b;

		/// <summary>
		/// With nullable arithmetic, the offset is null when there are no phases or the phase is
		/// missing, and that shows as zero. Otherwise the offset is clamped to between zero and the
		/// phase duration. Example: with the downswing starting at 1.0 s and lasting 0.25 s, a time
		/// of 1.2 s gives 0.2 s, 1.5 s gives 0.25 s, and 0.8 s gives 0.
		/// </summary>
		private void RenderPlayback(TimeSpan time, Optional<GolfSwingPhases?> phasesOpt)
		{
			var phases = phasesOpt.ValueOrDefault();

			var backSwingPosition = (time - phases?.TakeAwayPhase?.Start);
			var downSwingPosition = (time - phases?.DownSwingPhase?.Start);

			BackSwingPosition = backSwingPosition?.Clamp(TimeSpan.Zero, BackSwingDuration) ?? TimeSpan.Zero;
			DownSwingPosition = downSwingPosition?.Clamp(TimeSpan.Zero, DownSwingDuration) ?? TimeSpan.Zero;
		}
	}
}
