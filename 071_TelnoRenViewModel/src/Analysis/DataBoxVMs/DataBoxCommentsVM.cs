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
    /// <summary>
    /// Constant title rather than a localized string, so it does not follow a culture change.
    /// </summary>
    public const string Title = "Comments";

    private bool _isDisposed;

    private readonly DisposableGroup _cds;

    public override bool HasHelp => true;

    public override string Name => Title;

    /// <summary>
    /// Raises a change notification only when the value actually differs, so bindings are not
    /// refreshed on every identical assignment.
    /// </summary>
    public string Text
    {
        get => _text;

        set => this.RaiseAndSetIfChanged(ref _text, value);
    }

    private string? _text;

    /// <summary>
    /// Safe to call more than once. The base is disposed and the flag is set even when disposing
    /// the group throws.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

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

    private bool IsActive(string text)
    {
        return !_isDisposed;
    }
}
