using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using MotionCatalyst.Settings.Program;
using MelraLin.Utils.Extensions.ObservableSelect;
using static MotionCatalyst.Logging.Log;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	/// <summary>
	/// Provides the weigh for every foot at the time samples were captured, live.
	/// </summary>
	public sealed class CopPerFootLiveVM
		: CopPerFootBaseVM, // a live view model for foot pressure data with the weights for both feet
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

		public CopPerFootLiveVM( GuiSettings guiSettings, IAnalysisEntryPressureAndStanceLive analysis )
			: base( guiSettings )
		{
			if (guiSettings == null)
			{
				throw new ArgumentNullException( nameof(guiSettings) );
			}

			if (analysis == null)
			{
				throw new ArgumentNullException( nameof(analysis) );
			}

			#region Data

			// Each CoP view maps to the stance of its newest sample, so the data follows the
			// latest capture; a view with no samples still yields data with a null stance and the
			// layout rect.
			IObservable<CopPerFootData> dataObs =
				analysis.CoPView.SelectOr( copView =>
				{
					var lastSample = copView.CopSamples.LastOrDefault();
					var stance = lastSample?.Stance;
					return new CopPerFootData( stance, copView.PhysicalLayoutRect );
				}, () => (CopPerFootData?)null );

			// The cast only widens the element type; when the source has no view, Data is null.
			_dataProp = ((IObservable<ICopPerFootData>)dataObs).ToProperty( this, vm => vm.Data );

			// Bounds come from the same stream as Data; a null item gives the default rect rather
			// than a null.
			_boundsProp = dataObs
					.Select( v => v?.AreaRect ?? default )
					.Catch( ( Exception e ) =>
					{
						VM.Error( e, "Error when determining the bounds to use" );
						// After an error, Bounds keeps its last value and stops updating, while
						// Data is unaffected by this catch.
						return Observable.Empty<RectWithUnits>();
					} )
					.ToProperty( this, vm => vm.Bounds );

			#endregion
		}

		#endregion

		#region Public Methods

		/// <inheritdoc />
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			// The flag is set in finally, so a throw from one helper still marks the object
			// disposed and a second call does nothing.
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

		#region Public Properties

		/// <inheritdoc />
		/// <exception cref="ObjectDisposedException" accessor="get">This view model is already disposed.</exception>
		public override RectWithUnits Bounds => _boundsProp.Value;

		/// <inheritdoc />
		/// <exception cref="ObjectDisposedException" accessor="get">This view model is already disposed.</exception>
		public override ICopPerFootData Data => _dataProp.Value;

		#endregion Public Properties
	}
}
