/*
 * Playback pressure map view model. Every pad view update is turned into PressureVisualHostData
 * holding one time-stamped frame for each filtered sample, plus an interframe value with the
 * sensitive area and rotation. Unlike the live variant, it uses no scheduler, so the work runs on
 * whatever thread the pad view stream emits on. A None pad view is filtered out for PressureData,
 * which keeps its last value, but it sets InterFrameData to null.
 */
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using DynamicData.Kernel;
using MelraLin.Utils.Extensions;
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
using MelraLin.Video.Core;
using MotionCatalyst.Settings.Program;
using MelraLin.Utils.Profiling;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.ViewModel.Analysis.UnitValue;
using UnitsNet;
using MelraLin.Utils.Rx;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

public sealed class PressureMapPlaybackVM : PressureMapBaseVM
{
    private bool _isDisposed;

    private readonly DisposableGroup _cds = new();
    private readonly ObservableAsPropertyHelper<PressureVisualHostData> _dataProp;
    private readonly ObservableAsPropertyHelper<PressureDataVisualInterframeData> _interFrameDataProp;

    public PressureMapPlaybackVM(
        GuiSettings guiSettings,
        IObservable<MelraLin.TimeLine.TimeLineState> stateObs,
        IObservable<Optional<IPressurePadView>> pressurePadView,
        int zIndex
        ) : base(guiSettings, stateObs,
        pressurePadView.SelectOpt(v => v.SensitiveAreaRect))
    {
        ZIndex = zIndex;

        _dataProp = pressurePadView
            .SelectOpt(ppView =>
            {
                // The span times the whole conversion to a frame list for profiling and ends when
                // the lambda returns.
                using var _ = DotNetProfiler.Span("PressureMapBaseVM.GetPressureVisualHostData");

                if (ppView is null)
                    return null;

                // An empty sample list yields an empty frame list, which still produces host data,
                // with a frame count of zero.
                var data = !ppView.FilteredSamples.Any() 
                    ? new List<TimeSample<PressureDataVisualFrameData>>() 
                    : ppView.FilteredSamples
                        .Select(pressureSample =>
                        {
                            var sensitiveCellBounds = ppView.PressurePadLayout.CellBounds;
                            var time = pressureSample.Time + TimeSpan.Zero;
                            var frameData = new PressureDataVisualFrameData(
                                pressureSample,
                                sensitiveCellBounds,
                                ppView.Percentile10_90);
                            var timeSample = new TimeSample<PressureDataVisualFrameData>(time, frameData);
                            return timeSample;
                        })
                        .ToList();
                // This value fills the PreCacheData slot, so pre-caching is on only below 800
                // frames. For example, 799 frames gives true, 800 frames gives false, and an empty
                // list gives true.
                var isSettled = data.Count < 800;

                return new PressureVisualHostData(
                    IsLiveData: false,
                    isSettled,
                    ppView.Percentile10_90,
                    data);
            })
            .WhereHasValue()
            .ToProperty(
                this,
                vm => vm.PressureData,
                scheduler: null);

        // None maps to null here, and DistinctUntilChanged passes a value on only when it differs
        // from the previous one, so repeated identical area and rotation values cause no
        // notification.
        _interFrameDataProp = pressurePadView
            .SelectOr(ppView =>
            {
                if (ppView is null)
                    return null;
                return new PressureDataVisualInterframeData(ppView.SensitiveAreaRect, ppView.Rotation);
            }, (PressureDataVisualInterframeData)null)
            .DistinctUntilChanged()
            .ToProperty(
                this,
                vm => vm.InterFrameData,
                scheduler: null);
    }

    public override PressureVisualHostData? PressureData => _dataProp.Value;
    public override PressureDataVisualInterframeData? InterFrameData => _interFrameDataProp.Value;

    /// <summary>
    /// The class releases its own helpers first, then calls base.Dispose in finally, so the base is
    /// cleaned up even if one of its own helpers throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _cds.Dispose();
            _dataProp.Dispose();
            _interFrameDataProp.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
