/*
 * Graph data box view model for the person Z torque analysis entry. It casts the typed entry
 * reference to the graph base entry and hands it, with the schedulers, settings, layout stream and
 * unit value factory, to BaseDataBoxGraphVM, adding nothing of its own.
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
	sealed class DataBoxTorquePersonZVM : BaseDataBoxGraphVM, IDataBoxTorquePersonZVM
	{
		public DataBoxTorquePersonZVM(
			Ref<IAnalysisEntryGraphTorquePersonZ> analysisEntry,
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
	}
}
