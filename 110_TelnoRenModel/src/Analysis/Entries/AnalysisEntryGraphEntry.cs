/*
 * Holds a named graph entry whose parameter, value and bookmark streams come from the caller. When
 * a value stream is given, the entry also subscribes to it so that SupportsTwoPlots follows the
 * incoming values.
 */
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class AnalysisEntryGraphEntry : IAnalysisEntryGraphEntry
{
    public AnalysisEntryGraphEntry(
        string name,
        IObservable<Optional<GraphParams[]>> graphParams,
        IObservable<BookmarkList> bookmarks,
        IObservable<Optional<GraphValues[]>>? graphValues = null,
        bool isDefaultSelection = false)
    {
        Name = name;
        GraphParams = graphParams ?? throw new ArgumentNullException(nameof(graphParams));
        // Without a value stream, consumers get a stream that completes at once and emits nothing.
        GraphValues = graphValues ?? Observable.Empty<Optional<GraphValues[]>>();
        Bookmarks = bookmarks ?? throw new ArgumentNullException(nameof(bookmarks));

        IsDefaultSelection = isDefaultSelection;

        if (graphValues != null)
        {
            // SupportsTwoPlots is taken from the first element of each value array as it arrives,
            // so it stays false until then.
            graphValues
                .SelectOpt(x => SupportsTwoPlots = x.First().SupportsTwoPlots)
                // Errors are left to the consumers of GraphValues, which log them.
                .Subscribe(_ => { }, _ => { });
        }
    }

    public string Name { get; }

    public IObservable<Optional<GraphParams[]>> GraphParams { get; }
    public IObservable<BookmarkList> Bookmarks { get; }
    public bool SupportsTwoPlots { get; private set; }

    public IObservable<Optional<GraphValues[]>> GraphValues { get; }

    public bool IsDefaultSelection { get; }

    /// <summary>
    /// This is always a single false, so this entry never reports itself busy.
    /// </summary>
    public IObservable<bool> IsBusy { get; } = Observable.Return(value: false);
}
