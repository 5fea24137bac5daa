/*
 * Graph data box view model for IAnalysisEntryGraphFrontalPlaneTorque entries. All behaviour sits
 * in BaseDataBoxGraphVM. This class only narrows the entry type and passes the entry, retyped to
 * IAnalysisEntryGraphBase by Cast, on to the base with the other dependencies. HasHelp is not
 * overridden.
 */
using MotionCatalyst.Settings.General;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.FreeBodyDiagram.DataTypes;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews.AbstractTypes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.Standard;
using TelnoRen.ViewModel.Interfaces.Analysis.Plates.MultiPlate;
using TelnoRen.ViewModel.Interfaces.Filter;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers.Dynamic;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxFrontalPlaneTorqueVM : BaseDataBoxGraphVM, IDataBoxFrontalPlaneTorqueVM
{
    /// <summary>
    /// Forwards the arguments in base order, schedulers first and entry last. The settings model is
    /// named by its full namespace.
    /// </summary>
    public DataBoxFrontalPlaneTorqueVM(
        Ref<IAnalysisEntryGraphFrontalPlaneTorque> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        MelraLin.Utils.Rx.ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs, 
        MotionCatalyst.Settings.ISettingsModel settingsModel) :
        base(
            schedulers, 
            settingsModel, 
            layoutObs, 
            unitValueVMFactory, 
            analysisEntry.Cast<IAnalysisEntryGraphBase>())
    { }
}
