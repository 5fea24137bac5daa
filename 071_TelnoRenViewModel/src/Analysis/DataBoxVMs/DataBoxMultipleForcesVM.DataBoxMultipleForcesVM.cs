/*
 * Sets up a data box for a multiple-forces graph by handing the entry, cast to the base graph
 * entry type, to the shared graph base class. It adds a "Display options" group with a gridline
 * toggle and a phase-highlight toggle, whose state comes from the GUI settings. The overrides show
 * the popup button, options, series filter and subviews, and hide the info button.
 */
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Gui;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxMultipleForcesVM : BaseDataBoxGraphVM, IDataBoxMultipleForcesVM
{
    public DataBoxMultipleForcesVM(
        Ref<IAnalysisEntryGraphMultipleForces> analysisEntry,
        Ref<AnalysisEntryAndPreferences> analysisEntryAndPreferences,
        UnitValueVMFactory unitValueVMFactory,
        ISchedulers schedulers,
        IObservable<DataBoxLayout> layoutObs,
        ISettingsModel settingsModel)
        : base(schedulers, settingsModel, layoutObs, unitValueVMFactory, analysisEntry.Cast<IAnalysisEntryGraphBase>(), analysisEntryAndPreferences)
    {
        // Set up front so the property already matches the gridline option's checked initial
        // state.
        IsGridLineVisible = true;

        var gridOption = new DataBoxOptionBoolVM(b => IsGridLineVisible = b, "Show gridlines", isChecked: true);
        var phasesOption = new DataBoxOptionSettingsBoolVM<GuiSettings>(b => ArePhasesHighlighted = b,
            settingsModel.Gui,
            s => s.HighlightPhasesInGraphs,
            "Highlight phases");

        AddOptionGroup(
            "Display options",
            [gridOption, phasesOption]);
    }

    public override bool ShowPopupButton => true;
    public override bool ShowOptions => true;
    public override bool ShowInfoButton => false;
    public override bool ShowSeriesFilter => true;
    public override bool HasSubViews => true;
}
