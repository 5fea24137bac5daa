/*
 * Builds two observable pipelines for data box slots. ComposeScopedDataBoxStream maps source
 * values to data box view models only while an Autofac lifetime scope has not begun ending, and
 * turns a failure into a single error view model. ComposeHeaderSelectionStream pairs each
 * displayed box's type with the latest entry list to pick the matching header entry.
 */
using System.Reactive;
using System.Reactive.Linq;
using Autofac;
using Autofac.Core.Lifetime;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

internal static class DataBoxSlotStream
{
    public static IObservable<IDataBoxVM?> ComposeScopedDataBoxStream<TSource>(
        this IObservable<TSource> source,
        object gate,
        ILifetimeScope? parentScope,
        Func<TSource, IDataBoxVM?> selector,
        Func<Exception, bool, IDataBoxVM?> errorVMFactory)
    {
        // parentScope is declared nullable but required; a null throws at call time, before any
        // subscription.
        ArgumentNullException.ThrowIfNull(parentScope);
        // Using creates one flag per subscription and disposes it, detaching the scope event, when
        // that subscription ends. After the scope starts ending, source values are dropped. An
        // error emits one view model from errorVMFactory, told whether the scope had ended, and
        // then completes.
        return Observable.Using(
            () => new ScopeEndingFlag(parentScope),
            ending => source
                .Where(_ => !ending.HasEnded)
                .Select(selector)
                .Synchronize(gate)
                .DisposePrevious()
                .Catch((Exception e) => Observable.Return<IDataBoxVM?>(errorVMFactory(e, ending.HasEnded)))
        );
    }

    public static IObservable<(IDataBoxEntryVM SelectedEntry, IReadOnlyCollection<IDataBoxEntryVM> AvailableEntries)>
        ComposeHeaderSelectionStream(IObservable<IDataBoxVM?> displayedDataBox,
                                     IObservable<IReadOnlyCollection<IDataBoxEntryVM>> availableEntries)
    {
        // Null boxes are filtered out, and CombineLatest emits nothing until both streams have
        // produced a value. When no entry has the box's type, FirstOrDefault leaves SelectedEntry
        // null.
        return displayedDataBox
            .Where(v => v is not null)
            .Select(v => v!.Type)
            .CombineLatest(
                availableEntries,
                (dataBoxType, dataBoxEntries) =>
                    (dataBoxEntries.FirstOrDefault(x => x.Type == dataBoxType),
                     dataBoxEntries)
            );
    }

    private sealed class ScopeEndingFlag : IDisposable
    {
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Volatile so the value written by the scope-ending handler is seen by the filter reading
        /// it on the source's thread.
        /// </summary>
        private volatile bool _hasEnded;

        public ScopeEndingFlag(ILifetimeScope scope)
        {
            _scope = scope;
            _scope.CurrentScopeEnding += OnScopeEnding;
        }

        public bool HasEnded => _hasEnded;

        public void Dispose()
        {
            _scope.CurrentScopeEnding -= OnScopeEnding;
        }

        private void OnScopeEnding(object? sender, LifetimeScopeEndingEventArgs e)
        {
            _hasEnded = true;
        }
    }
}
