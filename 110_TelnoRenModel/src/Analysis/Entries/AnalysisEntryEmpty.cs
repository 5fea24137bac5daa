using System;
using System.Reactive.Linq;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries;

/// <summary>
/// Placeholder entry for an empty data box slot: no data, empty titles. AnalysisEntriesLiveModel
/// starts its list with one so the calculations start over; the empty data box view models show it.
/// </summary>
public sealed class AnalysisEntryEmpty : AnalysisEntryBase, IAnalysisEntryEmpty
{
    private bool _isDisposed;

    public override DataBoxType Type => DataBoxType.Empty;
    public override IObservable<bool> HasData { get; } = Observable.Return(false);
    public override IObservable<string> Title { get; } = Observable.Return(string.Empty);
    public override IObservable<string> ShortTitle { get; } = Observable.Return(string.Empty);
    public override IObservable<string> OrientationTitle { get; } = Observable.Return(string.Empty);
    public override IObservable<string> Group { get; } = Observable.Return(string.Empty);
    public override bool IsDisposed => _isDisposed;

    public override void Dispose()
    {
        if (_isDisposed) return;
        base.Dispose();
        _isDisposed = true;
    }
}
