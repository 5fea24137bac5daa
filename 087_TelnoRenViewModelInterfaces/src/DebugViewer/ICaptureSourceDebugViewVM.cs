/*
 * Debug view of one capture model source, with separate properties for buffering, connection and
 * interval typed views, plus an interval view model.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using System.ComponentModel;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ICaptureSourceDebugViewVM
{
    ICaptureModelSource ModelSource { get; }

    ICaptureModelSourceBuffering ModelSourceBuffering { get; }
    ICaptureModelSourceWithConnection ModelSourceWithConnection { get; }
    ICaptureModelSourceInterval ModelSourceInterval { get; }

    ICaptureModelSourceIntervalVM IntervalVM { get; }
}


/// <summary>
/// Reactive object with changed and changing notifications, Splat logging and disposal. The
/// interval bounds are TimeSpans, while NowEndDiff is preformatted text.
/// </summary>
public interface ICaptureModelSourceIntervalVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IDisposable
{
    TimeSpan CurrentDataIntervalEnd { get; }
    TimeSpan CurrentDataIntervalDuration { get; }
    TimeSpan CurrentDataIntervalStart { get; }

    string NowEndDiff { get; }
}
