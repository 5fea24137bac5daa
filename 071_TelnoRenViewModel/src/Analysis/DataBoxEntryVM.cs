/*
 * Wraps one analysis entry for the data box views. Its type is read once, and its four title
 * streams become ReactiveUI output properties that start empty and raise change notifications. One
 * Dispose releases the shared reference and all four subscriptions together.
 */
using System;
using System.Reactive.Disposables;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Utilities.Ref;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// One data box kind a slot can show, built from a shared reference to its analysis entry: the
/// titles follow the entry's title streams. Disposing it releases the shared reference.
/// </summary>
public sealed class DataBoxEntryVM : ReactiveObject, IDataBoxEntryVM, IDisposable
{
    private readonly Ref<IAnalysisEntry> _entry;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly ObservableAsPropertyHelper<string> _name;
    private readonly ObservableAsPropertyHelper<string> _group;
    private readonly ObservableAsPropertyHelper<string> _shortName;
    private readonly ObservableAsPropertyHelper<string> _orientationTitle;
    private bool _isDisposed;

    public DataBoxEntryVM(Ref<IAnalysisEntry> entry)
    {
        _entry = entry;
        // Throws before any stream is subscribed when the reference holds no entry, so no
        // subscription is left to clean up.
        var analysisEntry = entry.Value ?? throw new ArgumentNullException(nameof(entry));

        // Copied once; unlike the titles, it does not follow later changes to the entry.
        Type = analysisEntry.Type;
        // Until the title stream emits, Name reads as an empty string, not null.
        _name = analysisEntry.Title.ToProperty(this, vm => vm.Name, initialValue: string.Empty);
        _group = analysisEntry.Group.ToProperty(this, vm => vm.Group, initialValue: string.Empty);
        _shortName = analysisEntry.ShortTitle.ToProperty(this, vm => vm.ShortName, initialValue: string.Empty);
        _orientationTitle = analysisEntry.OrientationTitle.ToProperty(this, vm => vm.OrientationTitle, initialValue: string.Empty);
        // Each helper holds a subscription to its stream, so all four go into one bag that is
        // disposed as a unit.
        _subscriptions.Add(_name);
        _subscriptions.Add(_group);
        _subscriptions.Add(_shortName);
        _subscriptions.Add(_orientationTitle);
    }

    public DataBoxType Type { get; }

    public string Name => _name.Value;

    public string Group => _group.Value;

    public string ShortName => _shortName.Value;

    public string OrientationTitle => _orientationTitle.Value;

    public void Dispose()
    {
        // A second call returns at once, so the shared reference is released only once.
        if (_isDisposed) return;
        _isDisposed = true;
        // The title subscriptions are detached first, so no stream still feeds this object when
        // the entry is let go.
        _subscriptions.Dispose();
        _entry.Dispose();
    }
}
