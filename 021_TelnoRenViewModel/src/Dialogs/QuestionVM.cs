using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

/// <inheritdoc cref="IQuestionVM"/>
public sealed class QuestionVM : ReactiveObject, IQuestionVM
{
    private string _header;
    private string _text;

    /// <summary>Initializes a new instance of the <see cref="QuestionVM"/> class.</summary>
    /// <param name="header">The header.</param>
    /// <param name="text">The text.</param>
    /// <param name="buttons">The buttons.</param>
    /// <param name="buttonTexts">The button texts.</param>
    /// <param name="showAsWarning">Whether to show a warning icon or not.</param>
    public QuestionVM(string header, string text, MessageBoxButton buttons, string[] buttonTexts, bool showAsWarning)
    {
        // Header and Text go through the backing fields so construction raises no property-changed
        // events.
        _header = header;
        _text = text;

        // ButtonTexts keeps the caller's array reference as given; it is not copied, so later
        // edits to that array show through.
        ButtonTexts = buttonTexts;
        Buttons = buttons;
        ShowAsWarning = showAsWarning;
    }

    /// <inheritdoc/>
    public string Header
    {
        get => _header;
        set => this.RaiseAndSetIfChanged(ref _header, value);
    }

    /// <inheritdoc/>
    public string Text
    {
        get => _text;
        set => this.RaiseAndSetIfChanged(ref _text, value);
    }

    /// <inheritdoc/>
    public MessageBoxResult Result { get; set; }

    /// <inheritdoc/>
    public MessageBoxButton Buttons { get; }

    /// <inheritdoc/>
    public bool ShowAsWarning { get; }

    /// <inheritdoc/>
    public string[]? ButtonTexts { get; }
}
