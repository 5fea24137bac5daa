using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using MelraLin.TimeLine;
using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.Utils.Extensions.ObservableSelect;
using static MotionCatalyst.Logging.Log;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using DynamicData.Kernel;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Provides the weight for every foot at the current timeline position
	/// </summary>
	public sealed class CopPerFootPlaybackVM
		: CopPerFootBaseVM, // a playback view model for foot pressure data with the weights for both feet
			IDisposable
	{
		#region Private Data

		private bool _isDisposed;

		/// <summary>
		/// The model for this view model
		/// </summary>
		private readonly ObservableAsPropertyHelper<ICopPerFootData> _dataProp;

		private readonly ObservableAsPropertyHelper<RectWithUnits> _boundsProp;
		private readonly CompositeDisposable _cd = new CompositeDisposable();

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of the CopPerFootPlaybackVM
		/// </summary>
		/// <param name="guiSettings"></param>
		/// <param name="stateObs">the timeline change of state observable used to determine what foot pressure data is current</param>
		/// <param name="analysis"></param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="guiSettings"/> is <see langword="null"/>.
		/// -OR-
		/// <paramref name="stateObs"/> is <see langword="null"/>.
		/// </exception>
		public CopPerFootPlaybackVM( GuiSettings guiSettings, IObservable<TimeLineState> stateObs, IAnalysisEntryPressureAndStancePlayback analysis  )
			: base(guiSettings)
		{
			#region Data

			// This recomputes on every timeline state and on every new CoP view, but only after
			// both have emitted at least once.
			var dataObs = // observe the most recent center of pressure data based upon the timeline position
				stateObs.CombineLatest(
					analysis.CoPView.SelectOpt( CreateEfficientLookup ),
					( state, copSamplesOpt ) =>
						copSamplesOpt.ConvertOr( copSamples =>
						{
							// CreateEfficientLookup returns this pair only when no sample has a
							// stance, so the sample lookup below never sees an empty list.
							if (copSamples.copSamplesByTime == null && copSamples.physicalRect == default(RectWithUnits))
							{
								// we have NO data
								return null;
							}

							// Item1 and Item2 are the sorted samples and the layout rect from
							// CreateEfficientLookup.
							return GetForTime( state.Pos, copSamples.Item1, copSamples.Item2 );
						}, () => (CopPerFootData?)null ) );

			_dataProp = ((IObservable<ICopPerFootData>)dataObs).ToProperty( this, vm => vm.Data );

			// Bounds read the layout rect straight from the view, so they stay set even when no
			// sample has a stance and Data is null.
			_boundsProp = analysis.CoPView
				.SelectOpt( x => x.PhysicalLayoutRect )
				.Select( v => v.ValueOrDefault() )
				.Catch( ( Exception e ) =>
				{
					VM.Error( e, "Error when determining the bounds to use" );
					return Observable.Empty<RectWithUnits>();
				} )
				.ToProperty( this, vm => vm.Bounds );

			#endregion
		} // end of constructor( guiSettings, stateObs, analysis )

		#endregion

		#region Public Properties

		/// <inheritdoc />
		/// <exception cref="ObjectDisposedException" accessor="get">This view model is already disposed.</exception>
		public override RectWithUnits Bounds => _boundsProp.Value;

		/// <inheritdoc />
		/// <exception cref="ObjectDisposedException" accessor="get">This view model is already disposed.</exception>
		public override ICopPerFootData Data => _dataProp.Value;

		#endregion

		#region Public Methods

		/// <inheritdoc />
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				_boundsProp.Dispose();
				_dataProp.Dispose();
				_cd.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Keys are sample times in ticks, sorted, so the playback position can be matched by
		/// binary search; the sort cost is paid once per view, not once per timeline step.
		/// </summary>
		private static (SortedList<long, IStanceInfo>? copSamplesByTime, RectWithUnits physicalRect) CreateEfficientLookup(
			ICenterOfPressureView centerOfPressureView )
		{
			// ToDictionary throws if two samples share the same tick, and this error goes to the
			// Data stream.
			var copSamplesByTime = new SortedList<long, IStanceInfo>(
				centerOfPressureView.CopSamples
					.Where( v => v.Stance != null )
					.WhereNotNull()
					.ToDictionary( v => v.Time.Ticks, v => v.Stance ) );

			// An empty list is reported as null with a default rect, so the caller can tell that
			// there is no data.
			if (copSamplesByTime.IsEmpty())
			{
				// we have NO data
				return (null, default(RectWithUnits));
			}

			return (copSamplesByTime, centerOfPressureView.PhysicalLayoutRect);
		}

		private CopPerFootData GetForTime( TimeSpan time, SortedList<long, IStanceInfo> copSamplesDict, RectWithUnits physicalLayoutRect )
		{
			if (copSamplesDict == null)
			{
				throw new ArgumentNullException( nameof(copSamplesDict) );
			}

			// The position is matched to the nearest sample time, not an exact one, so a position
			// between two samples shows the stance of the closer sample.
			var ticks = copSamplesDict.Keys.BinarySearchNearest( time.Ticks );
			return new CopPerFootData( copSamplesDict[ ticks ], physicalLayoutRect );
		} // end of GetForTime
		#endregion
	}
}
