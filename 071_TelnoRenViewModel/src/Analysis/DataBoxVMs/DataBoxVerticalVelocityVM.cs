/*
 * Graph data box view model for the vertical velocity entry. It casts the typed entry reference to
 * the graph base entry and passes it, with its other dependencies, to BaseDataBoxGraphVM. Unlike
 * the plain graph boxes, it also reports that help is available.
 */
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using System;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Settings;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
	sealed class DataBoxVerticalVelocityVM : BaseDataBoxGraphVM, IDataBoxVerticalVelocityVM
	{
		public DataBoxVerticalVelocityVM(
			Ref<IAnalysisEntryGraphVerticalVelocity> analysisEntry,
			UnitValueVMFactory unitValueVMFactory,
			ISchedulers schedulers,
			IObservable<DataBoxLayout> layoutObs,
			ISettingsModel settingsModel) 
			: base(
				schedulers, 
				settingsModel,
				layoutObs,
				unitValueVMFactory,
				analysisEntry.Cast<IAnalysisEntryGraphBase>())
		{
		}

		public override bool HasHelp => true;
	}
}
