/*
 * Builds a live pressure-and-stance data box by filling LayoutEntriesSource with layered overlays,
 * each given a ZOffset that rises in the order it is added: plate rects, an optional pressure map
 * with outlines, a stance overlay, three centre-of-pressure traces and live dots. Two settings
 * subscriptions add or remove the trace layers whenever the COP path options change. Popup option
 * groups let the user pick a view perspective and toggle those options, which are saved through
 * guiSettings and so feed back into the subscriptions. Dispose tears down the subscriptions first,
 * then every trace and list entry, then the stance details and finally the base.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Primitives;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxPressureAndStanceLiveVM : DataBoxPressureAndStanceBaseVM
{
    #region Lifecycle

    /// <summary>
    /// Lets repeated Dispose calls return early; it is set in the finally block, so it also becomes
    /// true when a disposal step throws.
    /// </summary>
    private bool _isDisposed;
    private readonly StanceDetailsLiveVM _stanceDetails;
    private readonly DisposableGroup _subs = new();
    /// <summary>
    /// Holds all three traces whether or not they are currently in the list, so Dispose can reach
    /// traces the settings have removed.
    /// </summary>
    private readonly CenterOfPressureTraceLiveVM[] _copTraces;

    public DataBoxPressureAndStanceLiveVM(
        Ref<IAnalysisEntryPressureAndStanceLive> analysisEntry,
        GuiSettings guiSettings,
        UnitValueVMFactory unitValueVMFactory,
        IObservable<DataBoxLayout> layoutObs,
        IObservable<CameraAngleEnum> videoViewCameraAngleObs,
        ISchedulers schedulers,
        ISensorPlateLayoutSettingsLiveVM? sensorPlateLayoutSettingsLive = null)
        : base(analysisEntry.Cast<IAnalysisEntryPressureAndStanceBase>(), layoutObs, videoViewCameraAngleObs, schedulers)
    {
        ArgumentNullException.ThrowIfNull(unitValueVMFactory);

        IsReady = true;

        SensorPlateLayoutSettings = sensorPlateLayoutSettingsLive;

        // The stance details get a shared reference to the entry and an angle stream built from
        // Rotation in degrees, so rotation changes reach them.
        _stanceDetails = new StanceDetailsLiveVM(
            analysisEntry.Share(),
            unitValueVMFactory,
           this.WhenAnyValue(vm => vm.Rotation).Select(v => Angle.FromDegrees(v)),
            guiSettings);

        #region Layout Entries

        // This first pass passes includeMask: true; the outline pass below uses the same rects
        // with includeMask: false.
        foreach (var plateRect in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, includeMask: true))
        {
            var plateOverlayVM = new PlateOverlayVM(plateRect, ZOffset: 10);
            LayoutEntriesSource.Add(plateOverlayVM);
        }
        // The map and its outlines exist only when PressurePadView is non-null. The map is given a
        // timeline stream that emits one default state and then completes.
        if (analysisEntry.Value.PressurePadView != null)
        {
            //insert pressure pad view
            var pressurePadVM = new PressureMapLiveVM(guiSettings, Observable.Return<MelraLin.TimeLine.TimeLineState>(default), analysisEntry.Value.PressurePadView, schedulers, ZOffset: 20);
            LayoutEntriesSource.Add(pressurePadVM);

            //pressure pad outlines
            foreach (var plateRect in analysisEntry.Value.ActiveLayout.GetRectsGlobalAllDevices(analysisEntry.Value.SensorPlateVersion, includeMask: false))
            {
                var outlineVM = new PlateOutlineVM(plateRect, ZOffset: 30);
                LayoutEntriesSource.Add(outlineVM);
            }
        }

        //stance overlay
        var overlays = new PhaseStanceVM(analysisEntry.Value, guiSettings, 40);
        LayoutEntriesSource.Add(overlays);

        // All three traces are always constructed, at ZOffsets 50, 60 and 70; the settings only
        // decide whether each one is in the list.
        var leftFootTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.Left, 50);
        var rightFootTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.Right, 60);
        var centerTrace = new CenterOfPressureTraceLiveVM(guiSettings, analysisEntry.Value, CopTraceTypeEnum.Center, 70);
        _copTraces = [leftFootTrace, rightFootTrace, centerTrace];

        //combined COP path
        if (guiSettings.WeightShiftDataBox.ShowCombinedCopPath)
        {
            LayoutEntriesSource.Add(centerTrace);
        }

        //seperate COP paths
        if (guiSettings.WeightShiftDataBox.ShowIndividualFootCopPath)
        {
            LayoutEntriesSource.Add(leftFootTrace);
            LayoutEntriesSource.Add(rightFootTrace);
        }

        _subs.Add(
            guiSettings
                .GetReactiveProperty(s => s.WeightShiftDataBox.ShowIndividualFootCopPath)
                .Subscribe(showIndividualPaths =>
                {
                    if (showIndividualPaths)
                    {
                        if (!LayoutEntriesSource.Items.Contains(leftFootTrace))
                        {
                            LayoutEntriesSource.Add(leftFootTrace);
                        }
                        if (!LayoutEntriesSource.Items.Contains(rightFootTrace))
                        {
                            LayoutEntriesSource.Add(rightFootTrace);
                        }
                    }
                    else
                    {
                        LayoutEntriesSource.RemoveMany([leftFootTrace, rightFootTrace]);
                    }
                }));

        _subs.Add(
            guiSettings
                .GetReactiveProperty(s => s.WeightShiftDataBox.ShowCombinedCopPath)
                .Subscribe(showCombinedPath =>
                {
                    if (showCombinedPath)
                    {
                        // Matches by type and TraceType rather than by reference, so any Center
                        // trace already in the list blocks adding another.
                        if (!LayoutEntriesSource.Items.Any(item => item is CenterOfPressureTraceLiveVM { TraceType: CopTraceTypeEnum.Center }))
                        {
                            LayoutEntriesSource.Add(centerTrace);
                        }
                    }
                    else
                    {
                        // Removes every Center trace in the list. ToArray takes a snapshot of the
                        // matches before RemoveMany changes the list.
                        LayoutEntriesSource.RemoveMany(LayoutEntriesSource.Items
                            .OfType<CenterOfPressureTraceLiveVM>()
                            .Where(trace => trace.TraceType == CopTraceTypeEnum.Center)
                            .ToArray());
                    }
                }));

        //live dots
        var copDotsVM = new CenterOfPressureDotsLiveVM(guiSettings, analysisEntry.Value, ZOffset: 100);
        LayoutEntriesSource.Add(copDotsVM);

        HasOptionsOther = true;
        // The choices come from SubViews. initValue uses a null-forgiving cast, so SelectedSubView
        // must already hold a PerspectiveSubView by this point.
        var orientationOptions =
            new DataBoxOptionObjectEnumVM<PerspectiveSubView>(
                onValueChanged: value =>
                {
                    SelectedSubView = value;
                },
                inputValues: [..SubViews.Cast<PerspectiveSubView>()],
                displayNameFunc: value => value.Name,
                title: "View perspective",
                initValue: (PerspectiveSubView)SelectedSubView!);

        // Keeps the option in step when SelectedSubView changes from elsewhere. The
        // ReferenceEquals check skips rewriting the option when it already holds that view, whose
        // onValueChanged would set SelectedSubView again.
        _subs.Add(
            this.WhenAnyValue(vm => vm.SelectedSubView)
                .Cast<PerspectiveSubView>()
                .Subscribe(selectedView =>
                {
                    if (selectedView is not null &&
                        !ReferenceEquals(orientationOptions.ObjectValue, selectedView))
                    {
                        orientationOptions.Value = selectedView.Name;
                    }
                }));

        AddPopupOptionGroup(
            "Orientation",
            [orientationOptions],
            hasDivider: false);

        // Ticking the box writes the setting through UpdateAndSaveIfNeeded. The
        // ShowCombinedCopPath subscription above then adds or removes the Center trace.
        var showCombinedCopPathOption = new DataBoxOptionSettingsBoolVM<GuiSettings>(
            checkedValue =>
            {
                guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowCombinedCopPath, checkedValue);
            },
            guiSettings,
            s => s.WeightShiftDataBox.ShowCombinedCopPath,
            "Show combined COP path"
        );

        var showIndividualCopPathsOption = new DataBoxOptionSettingsBoolVM<GuiSettings>(
            checkedValue =>
            {
                guiSettings.UpdateAndSaveIfNeeded(v => v.WeightShiftDataBox.ShowIndividualFootCopPath, checkedValue);
            },
            guiSettings,
            s => s.WeightShiftDataBox.ShowIndividualFootCopPath,
            "Show individual foot COP paths"
        );

        AddPopupOptionGroup(
            "Paths",
            [showCombinedCopPathOption, showIndividualCopPathsOption],
            hasDivider: false);

        #endregion Layout Entries
    }

    public override IStanceDetailsVM StanceDetails => _stanceDetails;

    /// <summary>
    /// The order matters: subscriptions are disposed first, so no settings change can add or remove
    /// traces while the layers are being disposed.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _subs.Dispose();

            // Traces that the settings have removed from the list are disposed first; the loop
            // below then disposes the layers still in the list.
            foreach (var removedTrace in _copTraces.Where(t => !LayoutEntriesSource.Items.Contains(t)).OfType<IDisposable>())
            {
                removedTrace.Dispose();
            }

            // Covers only list entries that implement IDisposable, including any trace still in
            // the list.
            foreach (var disposableEntry in LayoutEntriesSource.Items.OfType<IDisposable>())
            {
                disposableEntry.Dispose();
            }

            // The stance details are never placed in LayoutEntriesSource, so they are disposed on
            // their own here.
            _stanceDetails.Dispose();
        }
        finally
        {
            // Running in finally means the base is disposed even when a child's Dispose throws;
            // that exception still propagates after this block.
            base.Dispose();
            _isDisposed = true;
        }
    }

    #endregion Lifecycle

    #region StanceDetails multi-mode support

    public override StanceDetailsDisplayMode StanceDetailsDisplayMode { get; set; }

    public override ICommand ChangeStanceDetailsDisplayModeCommand { get; set; }

    #endregion StanceDetails multi-mode support

    #region Options menu

    /// <summary>
    /// Holds the constructor argument, which is null when the caller omits it, even though the
    /// property type is not marked nullable.
    /// </summary>
    public override ISensorPlateLayoutSettingsVM SensorPlateLayoutSettings { get; }

    #endregion Options menu
}
