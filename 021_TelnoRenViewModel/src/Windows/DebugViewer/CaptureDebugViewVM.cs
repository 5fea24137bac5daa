/*
 * Debug view model for the capture model: it polls a precision clock on a timer and mirrors the
 * model's capture sources as a sorted, UI-bound collection of view models, one per source. The
 * clock is created lazily by the first timer tick. The timer and the source pipeline are held in
 * one subscription group, which Dispose releases before it disposes the clock.
 */
using DynamicData;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using ReactiveUI;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class CaptureDebugViewVM : ReactiveObject, ICaptureDebugViewVM, IDisposable
{
    #region Private Instance variables

    private readonly ICaptureModel _captureModel;

    private readonly DisposableGroup _subscriptions = new();
    private TimeSpan _clockValue;
    private long _clockValueTicks;
    private bool _enableAutoUpdateClock;
    private bool _isDisposed;
    #endregion Private Instance variables

    #region Instance Variables

    private readonly ReadOnlyObservableCollection<ICaptureSourceDebugViewVM> _captureSources;
    private IPrecisionClock _clock;

    #endregion Instance Variables

    #region Constructors

    public CaptureDebugViewVM(ICaptureModel captureModel)
    {
        _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));

        //setup clock
        _subscriptions.Add(Observable.Timer(0.ms(), 100.ms())
            .FreezeBy(this.WhenAnyValue(v => v.EnableAutoUpdateClock).Select(v => v))
            .Subscribe(_ =>
            {
                // Ticks first at 0 ms and then every 100 ms, with FreezeBy, driven by the
                // EnableAutoUpdateClock value, gating the ticks.
                ReadClock();
            }));

        //setup sources
        _subscriptions.Add(_captureModel.CaptureSources
            .Connect()
            .Transform<ICaptureModelSource, ICaptureSourceDebugViewVM>(v =>
            {
                // Each model source gets its own view model holding a reference back to this one;
                // DisposeMany disposes it when the source is removed or the pipeline is torn down.
                // Results move to the UI scheduler before sorting and binding, so CaptureSources
                // changes on the UI thread.
                return new CaptureSourceDebugViewVM(this, v);
            })
            .DisposeMany()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Sort(CaptureSourceComparer)
            .Bind(out _captureSources)
            .Subscribe());
    }

    #endregion Constructors

    public bool EnableAutoUpdateClock
    {
        get => _enableAutoUpdateClock;
        set => this.RaiseAndSetIfChanged(ref _enableAutoUpdateClock, value);
    }

    public ReadOnlyObservableCollection<ICaptureSourceDebugViewVM> CaptureSources => _captureSources;

    #region ICaptureDebugViewVM Implementation

    public TimeSpan ClockValue
    {
        get => _clockValue;
        set => this.RaiseAndSetIfChanged(ref _clockValue, value);
    }

    public long ClockValueTicks
    {
        get => _clockValueTicks;
        set => this.RaiseAndSetIfChanged(ref _clockValueTicks, value);
    }

    #endregion ICaptureDebugViewVM Implementation

    #region Helper Methods

    public void Dispose()
    {
        // Repeat calls do nothing; the flag is set in finally, so a disposal that throws is not
        // retried.
        if (_isDisposed)
            return;
        try
        {
            _subscriptions.Dispose();
            ((IDisposable)_clock)?.Dispose();
            _clock = null;
        }
        finally
        {
            _isDisposed = true;
        }
    }
    private void ReadClock()
    {
        // Created on first use, which is the first timer tick that gets through.
        _clock ??= _captureModel.ClockFactory.CreateClock(false);

        ClockValue = _clock.GetTimeSpan();
        // Ticks are copied from the value just stored, so both properties agree.
        ClockValueTicks = ClockValue.Ticks;
    }

    /// <summary>
    /// Orders sources by device type, then by name within the same type.
    /// </summary>
    private static readonly IComparer<ICaptureSourceDebugViewVM> CaptureSourceComparer = new ValueComparer<ICaptureSourceDebugViewVM>(
        v => v.ModelSource.DeviceType)
            .ThenBy(new ValueComparer<ICaptureSourceDebugViewVM>(v => v.ModelSource.Name));
    #endregion Helper Methods

}
