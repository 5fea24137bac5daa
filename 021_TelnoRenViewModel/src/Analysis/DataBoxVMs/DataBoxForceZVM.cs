/*
 * Graph data box view model for IAnalysisEntryGraphForceZ entries, with no logic of its own. It
 * retypes the entry reference to IAnalysisEntryGraphBase via Cast. It then hands that to
 * BaseDataBoxGraphVM along with the schedulers, settings model, layout stream and unit value
 * factory. Because nothing is overridden, help availability and all graph handling are the base
 * defaults.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.Utils;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.General;
using ReactiveUI;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using TelnoRen.Model.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.FreeBodyDiagram.DataTypes;
using TelnoRen.Utilities;
using TelnoRen.Utilities.DataVisualization.SciChart;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.OptionsSubViews.AbstractTypes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes.Standard;
using TelnoRen.ViewModel.Interfaces.Analysis.KeyMetrics;
using TelnoRen.ViewModel.Interfaces.Analysis.Plates.MultiPlate;
using TelnoRen.ViewModel.Interfaces.Filter;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers;
using TelnoRen.ViewModel.Interfaces.ReplayVideoControl.GraphPointers.Dynamic;
using System;
using static TelnoRen.Utilities.DisposableExtensions;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Sealed; IDataBoxForceZVM is satisfied entirely by inherited members.
/// </summary>
internal sealed class DataBoxForceZVM : BaseDataBoxGraphVM, IDataBoxForceZVM
{
    /// <summary>
    /// Only forwards its arguments, reordered to the base signature with the schedulers first and
    /// the entry last.
    /// </summary>
    public DataBoxForceZVM(
        Ref<IAnalysisEntryGraphForceZ> analysisEntry,
        UnitValueVMFactory unitValueVMFactory,
        MelraLin.Utils.Rx.ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs, 
        ISettingsModel settingsModel) :
        base(
            schedulers, 
            settingsModel, 
            layoutObs, 
            unitValueVMFactory, 
            analysisEntry.Cast<IAnalysisEntryGraphBase>())
    { }
}
