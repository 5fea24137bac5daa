/*
 * Exposes a force plate's sample list as a fixed analysis entry with a constant title, shown in
 * the feet metrics box. The constructor reads the view's Data once and wraps it in a single-value
 * observable, so subscribers never see later changes to the view's data. Warnings come from a
 * StandardWarningsSource that the entry owns.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Analysis.DataViews;
using TelnoRen.Model.Analysis.Helpers;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;

#endregion Using Directives

namespace TelnoRen.Model.Analysis.Entries
{
	public class AnalysisEntryForces : IAnalysisEntryForces
	{
		#region Private Fields

		private const string TitleStatic = "Forces and Moments";
		private bool _isDisposed;
		private readonly StandardWarningsSource _warningsSource = new StandardWarningsSource();

		#endregion Private Fields

		#region Public Constructors

		public AnalysisEntryForces(IForcePlateView forceData)
		{
			if (forceData == null) throw new ArgumentNullException("forceData");

			// Data is read here, once. Every subscriber gets this snapshot and then completion.
			ForceData = Observable.Return(Optional<ForceSampleV2List>.Create(forceData.Data));
		}

		#endregion Public Constructors

		#region Public Properties

		public IObservable<Optional<ForceSampleV2List>> ForceData { get; }

		/// <summary>
		/// Each read of Title builds a new one-value observable carrying the same constant.
		/// </summary>
		public IObservable<string> Title => Observable.Return(TitleStatic);

		/// <summary>
		/// Static determines where this entry should be shown
		/// </summary>
		public DataBoxType ShowIn => DataBoxType.MetricsFeet;

		public ReadOnlyObservableCollection<string> Warnings => _warningsSource.Warnings;

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Nothing here needs releasing, so disposal only records the flag exposed through
		/// IsDisposed.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed) return;

			try
			{
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion Public Methods

		#region Public Properties

		public bool IsDisposed => _isDisposed;

		#endregion Public Properties
	}
}
