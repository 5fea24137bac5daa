using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

/// <inheritdoc cref="IMessageDialogVM"/>
public sealed class MessageDialogVM : ReactiveObject, IMessageDialogVM
{
    private string _header;
    private string _text;

    /// <summary>Initializes a new instance of the class.</summary>
    /// <param name="header">The dialogue's header.</param>
    /// <param name="text">The message.</param>
    public MessageDialogVM(string header, string text)
    {
        // The constructor writes the fields directly, so no change notification is raised before
        // any view binds.
        _header = header;
        _text = text;
    }

    /// <inheritdoc/>
    public string Header
    {
        get => _header;
        // RaiseAndSetIfChanged compares first, so assigning the same header raises no change
        // notification and bindings are not refreshed.
        set => this.RaiseAndSetIfChanged(ref _header, value);
    }

    /// <inheritdoc/>
    public string Text
    {
        get => _text;
        set => this.RaiseAndSetIfChanged(ref _text, value);
    }
}
