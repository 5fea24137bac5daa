/*
 * Live pressure map view model. Each pad view update is rebuilt on the default scheduler into
 * single-frame PressureVisualHostData and an interframe value holding the sensitive area and
 * rotation, and both are then published on the UI dispatcher. The base class receives the
 * sensitive area rectangle as its bounds stream. When the pad view becomes None, both properties
 * are set to null rather than keeping their last value.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using System.Reactive.Disposables;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.ViewModel.Analysis.UnitValue;
using UnitsNet;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class PressureMapLiveVM : PressureMapBaseVM
{
    private bool _isDisposed;

    private readonly DisposableGroup _cds = new();

    private readonly ObservableAsPropertyHelper<PressureVisualHostData> _dataProp;
    private readonly ObservableAsPropertyHelper<PressureDataVisualInterframeData> _interframeDataProp;

    public PressureMapLiveVM(
        GuiSettings guiSettings,
        IObservable<MelraLin.TimeLine.TimeLineState> stateObs,
        IObservable<Optional<IPressurePadView>> pressurePadView,
        ISchedulers schedulers,
        int zIndex
        ) : base(guiSettings, stateObs, 
        pressurePadView.SelectOpt(v => v.SensitiveAreaRect))
    {
        ArgumentNullException.ThrowIfNull(schedulers);
        ZIndex = zIndex;

        // The work moves to the default scheduler so that frame construction stays off the UI
        // thread; ToProperty then raises the property change on the UI dispatcher.
        _dataProp = pressurePadView.ObserveOn(schedulers.Default)
            .SelectOr(ppView =>
            {
                var sensitiveCellBounds = ppView.PressurePadLayout.CellBounds;
                // Only the newest filtered sample is shown. The [^1] index requires
                // FilteredSamples to hold at least one sample.
                var pressureSample = ppView.FilteredSamples[^1];

                var frameData = new PressureDataVisualFrameData(
                    pressureSample,
                    sensitiveCellBounds,
                    ppView.Percentile10_90);
                var timeSample = new MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<PressureDataVisualFrameData>(pressureSample.Time, frameData);

                // PreCacheData is always false for live data because the frame list is replaced on
                // every update.
                return new PressureVisualHostData(
                    IsLiveData: true,
                    PreCacheData: false,
                    ppView.Percentile10_90,
                    new List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<PressureDataVisualFrameData>>
                    {
                        timeSample
                    });
            }, (PressureVisualHostData)null)
            .ToProperty(
                this,
                vm => vm.PressureData,
                scheduler: schedulers.UiDispatcher);

        // DistinctUntilChanged skips values equal to the previous one, so the view is not notified
        // again while area and rotation stay the same. Consecutive None updates produce a single
        // null.
        _interframeDataProp = pressurePadView
            .ObserveOn(schedulers.Default)
            .SelectOr(ppView => new PressureDataVisualInterframeData(ppView.SensitiveAreaRect, ppView.Rotation), (PressureDataVisualInterframeData)null)
            .DistinctUntilChanged()
            .ToProperty(
                this,
                vm => vm.InterFrameData,
                scheduler: schedulers.UiDispatcher);
    }
    
    public override PressureVisualHostData PressureData => _dataProp.Value;
    public override PressureDataVisualInterframeData InterFrameData => _interframeDataProp.Value;
    
    /// <summary>
    /// The class releases its own helpers first, and base.Dispose runs in finally, so the base is
    /// disposed even if one of these throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _cds.Dispose();
            _dataProp.Dispose();
            _interframeDataProp.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
