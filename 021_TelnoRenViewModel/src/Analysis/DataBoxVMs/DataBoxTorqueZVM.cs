/*
 * Presents a torque Z analysis entry as a data box with graph. Most behaviour comes from
 * BaseDataBoxGraphVM, which receives the analysis, the time-line streams and the unit factory.
 * This class adds three left-side summary values read from the base Values map by fixed keys, and
 * torque-formatted axis labels. It also shows the popup button only while the analysis has at
 * least one graph.
 */
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	internal class DataBoxTorqueZVM : BaseDataBoxGraphVM, IDataBoxTorqueZVM, IDataBoxGraphVM, IDataBoxVM
	{
		/// <summary>
		/// Lets callers read the box type without an instance; the Type override returns this same
		/// constant.
		/// </summary>
		public const DataBoxType TypeStatic = DataBoxType.TorqueZ;

		private readonly ObservableAsPropertyHelper<bool> _showPopupButton;
		private readonly UnitValueVMFactory _unitVMFactory;

		public DataBoxTorqueZVM(string namePrefix, IAnalysisEntryGraphTorqueZ analysis, UnitValueVMFactory unitValueVMFactory, ISchedulers schedulers, IObservable<TimeLineState> stateObs, IObservable<TimeSpan> durationObs, IObservable<DataBoxLayout> layoutObs, System.Threading.CancellationToken analysisEntryToken) : base(namePrefix, schedulers, stateObs, durationObs, layoutObs, unitValueVMFactory, analysis, analysisEntryToken)
		{
			// The analysis is checked only after the base constructor has already received it, so
			// these checks guard this class's own use of it.
			if (analysis == null)
			{
				throw new ArgumentNullException("analysis");
			}
			if (analysis.IsDisposed)
			{
				throw new AnalysisEntryDisposedException("analysis");
			}
			_unitVMFactory = (unitValueVMFactory ?? throw new ArgumentNullException("unitValueVMFactory"));
			// StartWith(0) makes the button hidden until the first count change arrives. For
			// example, counts 0, 2, 0 give false, true, false.
			_showPopupButton = ((analysis.Graphs.CountChanged.StartWith(new int[]
			{
				0
			}).Select(v => v > 0)).Catch((Exception e) => {
				// A failing count stream is logged and replaced by an empty one, so the property
				// keeps its last value instead of the error reaching ToProperty.
				Log.VM.Error(e, "Error when determining whether to show the popup button or not", 54, ".ctor", "C:\\BuildAgent\\work\\Desktop\\build\\src\\motioncatalyst\\ViewModel\\TelnoRen.ViewModel\\Analysis\\DataBoxVMs\\DataBoxTorqueZVM.cs");
				return Observable.Empty<bool>();
			})).ToProperty(this, vm => vm.ShowPopupButton);
		}

		public override DataBoxType Type
		{
			get
			{
				return DataBoxTorqueZVM.TypeStatic;
			}
		}

		public IUnitValueVM<TimeSpan> MaxForceTiming
		{
			get
			{
				// Values key 2 holds the timing, key 1 the torque and key 0 the force factor. A
				// missing key yields an empty left/right pair, and only its Left side is returned.
				UnitValueLeftRightVM unitValueLeftRightVM = Values.GetOrDefault(2, new UnitValueLeftRightVM(UnitValueVM<TimeSpan>.GetEmpty(null), UnitValueVM<TimeSpan>.GetEmpty(null)));
				// The as-cast yields null if the stored Left is not a TimeSpan unit value.
				return (unitValueLeftRightVM != null) ? (unitValueLeftRightVM.Left as IUnitValueVM<TimeSpan>) : null;
			}
		}

		public IUnitValueVM<UnitsNet.Torque> MaxTorque
		{
			get
			{
				UnitValueLeftRightVM unitValueLeftRightVM = Values.GetOrDefault(1, new UnitValueLeftRightVM(UnitValueVM<UnitsNet.Torque>.GetEmpty(null), UnitValueVM<UnitsNet.Torque>.GetEmpty(null)));
				return (unitValueLeftRightVM != null) ? (unitValueLeftRightVM.Left as IUnitValueVM<UnitsNet.Torque>) : null;
			}
		}

		public IUnitValueVM<double> ForceFactor
		{
			get
			{
				UnitValueLeftRightVM unitValueLeftRightVM = Values.GetOrDefault(0, new UnitValueLeftRightVM(UnitValueVM<double>.GetEmpty(null), UnitValueVM<double>.GetEmpty(null)));
				return (unitValueLeftRightVM != null) ? (unitValueLeftRightVM.Left as IUnitValueVM<double>) : null;
			}
		}

		protected override string ValueFormatterLeft(double val)
		{
			// Left axis labels pass 2 as the final argument, while the right formatter passes null
			// there.
			return _unitVMFactory.Torque.GetTorqueUnitValue(new double?(val), null, null, null, new int?(2)).ToString();
		}

		protected override string ValueFormatterRight(double val)
		{
			// Every right-axis label request also hides the right plot.
			IsRightPlotVisible = false;
			return this._unitVMFactory.Torque.GetTorqueUnitValue(new double?(val), null, null, null, null).ToString();
		}

		public override bool ShowPopupButton
		{
			get
			{
				return _showPopupButton.Value;
			}
		}
	}
}
