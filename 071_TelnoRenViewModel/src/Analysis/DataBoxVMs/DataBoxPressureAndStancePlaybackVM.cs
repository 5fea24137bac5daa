/*
 * Builds the playback view model for the pressure-and-stance data box by filling the inherited
 * layout list with plate overlays, an optional pressure map with plate outlines, the phase stance
 * view, centre-of-pressure traces and dots. The GUI settings are the shared state. The constructor
 * reads them to pick the initial display mode and which traces to show. Subscriptions then add or
 * remove traces on the UI dispatcher whenever those settings change, and the popup options write
 * back into the same settings. So toggling an option round-trips through the settings into the
 * layout list. Dispose releases the subscriptions first, then the views it created, then the base.
 */
using System.Reactive;
using System.Reactive.Linq;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings.Hardware;
using UnitsNet;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using TelnoRen.Model;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.UnitValue;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Utilities.Ref;
using System.Windows.Input;
using MelraLin.Utils.Rx;
using ReactiveUI;
using DynamicData;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxPressureAndStancePlaybackVM : DataBoxPressureAndStanceBaseVM
{
    private readonly GuiSettings _guiSettings;
    private bool _isDisposed;
    /// <summary>
    /// Owned here and disposed explicitly in Dispose, alongside _phaseStance below.
    /// </summary>
    private readonly StanceDetailsPlaybackVM _stanceDetails;
    private StanceDetailsDisplayMode _stanceDetailsDisplayMode;
    private readonly PhaseStanceVM _phaseStance;
    /// <summary>
    /// Holds all three traces whether or not they are currently in the layout list, so Dispose can
    /// still reach the ones a settings toggle removed.
    /// </summary>
    private readonly CenterOfPressureTracePlaybackVM[] _copTraces;

    private readonly ISchedulers _schedulers;

    /// <summary>
    /// Collects every subscription made in the constructor so that Dispose can stop them in one
    /// call, before any entry is disposed.
    /// </summary>
    private readonly DisposableGroup _subs;

    public DataBoxPressureAndStancePlaybackVM(
        Ref<IAnalysisEntryPressureAndStancePlayback> analysisEntry,
        FormatConfigFactory formatConfigFactory,
        ISensorPlateLayoutSettingsModel sensorPlateLayoutSettingsModel,
        ISettingsModel  settingsModel,
        UnitValueVMFactory unitValueVMFactory,
        IObservable<DataBoxLayout> layoutObs,
        IObservable<CameraAngleEnum> videoViewCameraAngleObs,
        ISchedulers schedulers) :
        base(analysisEntry.Cast<IAnalysisEntryPressureAndStanceBase>(), layoutObs, videoViewCameraAngleObs, schedulers)

    {
        ArgumentNullException.ThrowIfNull(sensorPlateLayoutSettingsModel);
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(unitValueVMFactory);
        _schedulers = schedulers;
        _guiSettings = settingsModel.Gui;
        // Seeded from the saved settings, so the mode chosen in an earlier session is restored.
        _stanceDetailsDisplayMode = _guiSettings.PressureAndStanceStanceDetailsDisplayMode;

        SensorPlateLayoutSettings = new SensorPlateLayoutSettingsPlaybackVM(formatConfigFactory, settingsModel, sensorPlateLayoutSettingsModel, analysisEntry.Value, schedulers);

        // WhenAnyValue emits the current Rotation and then each change, converted from degrees;
        // for example, a Rotation of 90 reaches the stance details as a 90-degree Angle.
        _stanceDetails = new StanceDetailsPlaybackVM(analysisEntry.Value, unitValueVMFactory, analysisEntry.Value.State, analysisEntry.Value.CoPView, this.WhenAnyValue(vm => vm.Rotation).Select(v => Angle.FromDegrees(v)), _guiSettings, schedulers );

        //
        // Add the new CoP plate and the pressure map if needed
        //
        foreach (var rv in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion,true))
        {
            var w = new PlateOverlayVM(rv, 10);
            LayoutEntriesSource.Add(w);
        }

        // The pressure map and the plate outlines are added only when the entry has a pressure pad
        // view; the outlines use the same layout query as above, with the flag false instead of
        // true.
        if (analysisEntry.Value.PressurePadView != null)
        {
            var pressureMapPlayback = new PressureMapPlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value.PressurePadView, 20);
            LayoutEntriesSource.Add(pressureMapPlayback);

            foreach (var rv in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion,false))
            {
                var w = new PlateOutlineVM(rv, 30);
                LayoutEntriesSource.Add(w);
            }
        }

        _phaseStance = new PhaseStanceVM(analysisEntry.Value, _guiSettings, schedulers, 40);
        LayoutEntriesSource.Add(_phaseStance);

        // All three traces are always created so they can be shown later without being rebuilt;
        // the settings checks below decide which start in the list.
        var leftFootTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.LeftFoot, 50, schedulers);
        var rightFootTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.RightFoot, 60, schedulers);
        var centerTrace = new CenterOfPressureTracePlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, CopTraceTypeEnum.Center, 70, schedulers);
        _copTraces = [leftFootTrace, rightFootTrace, centerTrace];

        if (_guiSettings.WeightShiftDataBox.ShowCombinedCopPath)
            LayoutEntriesSource.Add(centerTrace);

        if (_guiSettings.WeightShiftDataBox.ShowIndividualFootCopPath)
        {
            LayoutEntriesSource.Add(leftFootTrace);
            LayoutEntriesSource.Add(rightFootTrace);
        }

        var cop = new CenterOfPressureDotsPlaybackVM(_guiSettings, analysisEntry.Value.State, analysisEntry.Value, 100);
        LayoutEntriesSource.Add(cop);

        _subs = new DisposableGroup();

        // The Contains checks stop a trace from being added twice, for example when an emitted
        // value matches the state already set up above.
        _subs.Add( _guiSettings.GetReactiveProperty(s => s.WeightShiftDataBox.ShowIndividualFootCopPath)
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(showIndividualPaths =>
        {
            if (showIndividualPaths)
            {
                if (!LayoutEntriesSource.Items.Contains(leftFootTrace))
                    LayoutEntriesSource.Add(leftFootTrace);

                if (!LayoutEntriesSource.Items.Contains(rightFootTrace))
                    LayoutEntriesSource.Add(rightFootTrace);
            }
            else
            {
                LayoutEntriesSource.RemoveMany([leftFootTrace, rightFootTrace]);
            }
        }));

        _subs.Add(_guiSettings.GetReactiveProperty(s => s.WeightShiftDataBox.ShowCombinedCopPath)
            .ObserveOn(_schedulers.UiDispatcher)
            .Subscribe(showCombinedPath =>
        {
            if (showCombinedPath)
            {
                // Matches any Center trace by type and TraceType rather than by reference, so
                // centerTrace is added only when no Center trace is in the list.
                if (!LayoutEntriesSource.Items.Any(item => item is CenterOfPressureTracePlaybackVM { TraceType: CopTraceTypeEnum.Center }))
                    LayoutEntriesSource.Add(centerTrace);
            }
            else
            {
                // ToArray snapshots the matches first, so the list is not enumerated while
                // RemoveMany changes it.
                var existingCenter = LayoutEntriesSource.Items
                    .OfType<CenterOfPressureTracePlaybackVM>()
                    .Where(trace => trace.TraceType is CopTraceTypeEnum.Center)
                    .ToArray();
                LayoutEntriesSource.RemoveMany(existingCenter);
            }
        }));


        // Orientation option
        HasOptionsOther = true;
        // Choosing an option sets SelectedSubView; the view list and the initial value are cast to
        // PerspectiveSubView, so Cast throws if a sub view is of another type.
        var orientationOptions = new DataBoxOptionObjectEnumVM<PerspectiveSubView>(value => SelectedSubView = value, SubViews.Cast<PerspectiveSubView>().ToArray(), value => value.Name, "View perspective", (PerspectiveSubView)SelectedSubView);
        // Keeps the option in step when SelectedSubView changes from elsewhere; a null view is
        // skipped, and the value is set only when the option's object differs from the selected
        // view.
        _subs.Add(this.WhenAnyValue(vm => vm.SelectedSubView).Cast<PerspectiveSubView>().Subscribe(selectedView =>
        {
            if (selectedView != null && orientationOptions.ObjectValue != selectedView)
                orientationOptions.Value = selectedView.Name;
        }));
       
        AddPopupOptionGroup("Orientation", [orientationOptions],false);

        // Stance
        var stanceOptionsStanceDetailsDisplayMode = new DataBoxOptionSettingsEnumVM<GuiSettings, StanceDetailsDisplayMode>(checkedValue => StanceDetailsDisplayMode = checkedValue, _guiSettings, s => s.PressureAndStanceStanceDetailsDisplayMode, "Stance details display mode");
        AddPopupOptionGroup("Stance", [stanceOptionsStanceDetailsDisplayMode], false);

        // These options only write the settings; the subscriptions above react to that write and
        // change the layout list.
        var showCombinedCop = new DataBoxOptionSettingsBoolVM<GuiSettings>(checkedValue => _guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowCombinedCopPath, checkedValue), _guiSettings, s => s.WeightShiftDataBox.ShowCombinedCopPath, "Show combined COP path");
        var showIndividualFootCop = new DataBoxOptionSettingsBoolVM<GuiSettings>(checkedValue => _guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowIndividualFootCopPath, checkedValue), _guiSettings, s => s.WeightShiftDataBox.ShowIndividualFootCopPath, "Show individual foot COP paths");
        AddPopupOptionGroup("Paths", [showCombinedCop, showIndividualFootCop], false);

        // Steps to the Next mode through the property setter, so each press is also persisted.
        ChangeStanceDetailsDisplayModeCommand = ReactiveCommand.Create(() =>
        {
            StanceDetailsDisplayMode = StanceDetailsDisplayMode.Next();
        });
    }
    
    public override StanceDetailsDisplayMode StanceDetailsDisplayMode
    {
        get => _stanceDetailsDisplayMode;
        set
        {
            this.RaiseAndSetIfChanged(ref _stanceDetailsDisplayMode, value);
            // Runs on every set, including when RaiseAndSetIfChanged found the value unchanged;
            // whether that write is skipped is left to UpdateAndSaveIfNeeded.
            _guiSettings.UpdateAndSaveIfNeeded(v => v.PressureAndStanceStanceDetailsDisplayMode, value);
        }
    }

    public override ICommand ChangeStanceDetailsDisplayModeCommand { get; set; }

    public override IStanceDetailsVM StanceDetails => _stanceDetails;

    public override ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings { get; } 

    public override void Dispose()
    {
        // Makes repeated Dispose calls a no-op once the first call has finished.
        if (_isDisposed)
            return;
        try
        {
            // Disposed first, so no late settings change adds or removes layout entries while they
            // are being disposed.
            _subs.Dispose();

            // Foot or centre traces that were switched off are no longer in the list, so they are
            // disposed here; each layout entry that is IDisposable is disposed by the loop below.
            foreach (var removedTrace in _copTraces.Where(t => !LayoutEntriesSource.Items.Contains(t)))
                removedTrace.Dispose();

            foreach(var ly in LayoutEntriesSource.Items.OfType<IDisposable>())
                ly.Dispose();

            _phaseStance.Dispose();
            _stanceDetails.Dispose();
        }
        finally
        {
            // In finally, so the base is disposed and the flag is set even if disposing an entry
            // throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
