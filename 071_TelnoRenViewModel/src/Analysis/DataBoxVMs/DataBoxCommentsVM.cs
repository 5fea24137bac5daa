/*
 * Shows an entry's comment text for editing and writes edits back to the entry. Text arriving from
 * the entry sets both the remembered saved text and the bound Text on the UI dispatcher. Edits to
 * Text are throttled, then saved only when they differ from the remembered text, so the entry's
 * own value is not written back to it. Both subscriptions live in one disposable group that
 * Dispose releases.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;
internal sealed class DataBoxCommentsVM
    : BaseDataBoxVM,
        IDataBoxCommentsVM
{
    public const string Title = "Comments";

    private bool _isDisposed;

    private readonly DisposableGroup _cds;

    /// <summary>The comment text last read from or saved to the entry; an edit equal to it is not saved again.</summary>
    private string? _savedText;

    /// <summary>
    /// The box shows the entry's saved comment and saves each edit once typing has paused for half a second.
    /// </summary>
    public DataBoxCommentsVM(Ref<IAnalysisEntryComments> analysisEntry, IObservable<DataBoxLayout> layoutObs,
        ISchedulers schedulers)
        : base(analysisEntry.Cast<IAnalysisEntry>(), layoutObs, schedulers)
    {
        _cds = new DisposableGroup();

        analysisEntry.Value.CommentText
            .ObserveOn(schedulers.UiDispatcher)
            .SubCatchLog(text =>
            {
                // Set before Text, so the Text change this causes matches _savedText when it
                // reaches the save pipeline and is dropped.
                _savedText = text;
                Text = text;
            })
            .AddTo(_cds);

        // Throttle runs on the default scheduler, so results return to the UI dispatcher before
        // _savedText is compared. For example, typing "ab" and then "abc" within 500 ms saves only
        // "abc". The initial null Text equals the initial null _savedText and is skipped.
        this.WhenAnyValue(vm => vm.Text)
            .Throttle(TimeSpan.FromMilliseconds(500), schedulers.Default)
            .ObserveOn(schedulers.UiDispatcher)
            .Where(text => IsActive(text) && text != _savedText)
            .SubCatchLog(text =>
            {
                _savedText = text;
                analysisEntry.Value.Save(text);
            })
            .AddTo(_cds);

        IsReady = true;
    }

    public override bool HasHelp => true;

    public override string Name => Title;

    public string Text
    {
        get => _text;

        set => this.RaiseAndSetIfChanged(ref _text, value);
    }

    private string? _text;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The base is disposed and the flag is set even if releasing the subscriptions throws.
        try
        {
            _cds.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns false once Dispose has run, so a throttled edit that arrives afterwards is not
    /// saved.
    /// </summary>
    private bool IsActive(string text)
    {
        return !_isDisposed;
    }
}
