/*
 * Collects warning entries and exposes the texts of those currently active, plus whether every
 * active one can be dismissed. Each output uses its own connection to the same source list,
 * filtered by every entry's IsActive observable, so an entry appears and disappears as its flag
 * changes. Add returns a handle that removes the entry, Reset removes all entries, and Dispose
 * disposes the list and the entries still in it.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.Utils;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Helpers;

/// <summary>
/// The warnings that are active during current analysis.
/// </summary>
public sealed class WarningsStack : IAnalysisEntryWarningsStack, IDisposable
{
    private readonly SourceList<IWarningsStackEntry> _warningsSource = new();
    private bool _isDisposed;

    public WarningsStack()
    {
        var warningsStackEntryChangeSet = this._warningsSource.Connect();
        var warningsStackEntryActivityObservable = (IWarningsStackEntry v) => v.IsActive;
        // FilterOnObservable subscribes to each entry's IsActive and keeps the entry only while
        // its latest value is true; Transform then maps it to its text.
        this.Warnings = warningsStackEntryChangeSet.FilterOnObservable(warningsStackEntryActivityObservable).Transform(v => v.WarningsText).AsObservableList();
        
        var warningsStackEntryChangeSetForDialogue = this._warningsSource.Connect();
        var warningsStackEntryActivityObservableForDialogue = (IWarningsStackEntry v) => v.IsActive;
        // ToCollection emits the whole active set on each change; All on an empty set is true, so
        // CanDismiss is true when no warning is active.
        this.CanDismiss = warningsStackEntryChangeSetForDialogue
            .FilterOnObservable(warningsStackEntryActivityObservableForDialogue)
            .ToCollection()
            .Select(v => v.All(x => x.CanDismiss));
    }

    public IObservable<bool> CanDismiss { get; }

    /// <inheritdoc />
    public IObservableList<string> Warnings { get; }

    /// <inheritdoc />
    public IDisposable Add(IWarningsStackEntry warning)
    {
        ArgumentNullException.ThrowIfNull(warning);

        this._warningsSource.Add(warning);
        // The handle removes the entry without disposing it; if the same entry was added twice,
        // each handle removes one occurrence.
        return new DisposableAction(() => this._warningsSource.Remove(warning));
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            this.Warnings.Dispose();

            // Only entries still in the list are disposed; those removed earlier by a handle or by
            // Reset are not.
            foreach (var item in this._warningsSource.Items)
            {
                item.Dispose();
            }

            this._warningsSource.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Removes every entry without disposing any of them.
    /// </summary>
    public void Reset()
    {
        this._warningsSource.Clear();
    }
}
