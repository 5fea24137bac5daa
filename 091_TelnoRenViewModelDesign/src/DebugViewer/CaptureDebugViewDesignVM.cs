/*
 * Exposes two sample capture sources through a read-only collection fed by a DynamicData pipeline
 * built in the constructor. The pipeline passes items through unchanged, moves delivery to the UI
 * scheduler and binds them into the collection, logging any error before ending. The subscription
 * is kept and disposed in Dispose, and the clock members only store values.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using UnitsNet;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class CaptureDebugViewDesignVM : ICaptureDebugViewVM
{
    public CaptureDebugViewDesignVM()
    {
        var captureSources = new SourceList<ICaptureSourceDebugViewVM>();
        captureSources.Add(new CaptureSourceDebugViewDesignVM()
        {
            ModelSource = new CaptureModelSourceVMDesign([])
            {
                Name = "test1",
            }
        });

        captureSources.Add(new CaptureSourceDebugViewDesignVM()
        {
            ModelSource = new CaptureModelSourceVMDesign([])
            {
                Name = "test2",
            }
        });

        // Bind assigns the out collection while the pipeline is built, which is how the readonly
        // field gets set here. Delivery goes through the UI scheduler, so the two items may appear
        // only once that scheduler runs. A change set larger than 25 items resets the collection
        // instead of applying each change.
        _sub = captureSources.Connect()
            .Transform(v => v)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _captureSources, 25)
            .Catch((Exception ex) =>
            {
                Log.Model.Error(ex, "Exception when updating state machine");
                // Returning an empty sequence completes the stream, so after an error the
                // collection stops updating.
                return Observable.Empty<IChangeSet<ICaptureSourceDebugViewVM>>();
            }).Subscribe();
    }

    #region Fields

    private readonly ReadOnlyObservableCollection<ICaptureSourceDebugViewVM> _captureSources;
    private ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _readClockCommand;
    private TimeSpan _clockValue;
    private long _clockValueTicks;
    private readonly IDisposable _sub;

    #endregion

    public ReadOnlyObservableCollection<ICaptureSourceDebugViewVM> CaptureSources => _captureSources;

    public ICommand UpdateCommand
    {
        get
        {
            // Created on the first read and cached, so every later read returns the same command.
            return _readClockCommand ??= ReactiveCommand.Create(ReadClock);
        }
    }

    private void ReadClock()
    {
    }

    public TimeSpan ClockValue
    {
        get => _clockValue;
        set => _clockValue = value;
    }

    /// <summary>
    /// Stored apart from ClockValue; setting either one leaves the other unchanged.
    /// </summary>
    public long ClockValueTicks
    {
        get => _clockValueTicks;
        set => _clockValueTicks = value;
    }

    public bool EnableAutoUpdateClock { get; set; }

    public void Dispose()
    {
        _sub?.Dispose();
    }
}
