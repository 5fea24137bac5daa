using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs;

/// <inheritdoc cref="IUserChoiceVM"/>
public sealed class UserChoiceVM : ReactiveObject, IUserChoiceVM
{
    private MessageBoxButton _buttons;
    private string _header;
    private MessageBoxResult _result;
    private string _text;

    /// <summary>Initializes a new instance of the <see cref="UserChoiceVM"/> class.</summary>
    /// <param name="header">The dialogue's header.</param>
    /// <param name="text">The questions' text.</param>
    /// <param name="buttons">The buttons that apply.</param>
    public UserChoiceVM(string header, string text, MessageBoxButton buttons)
    {
        // Fields are set directly, so no notifications fire during construction; Buttons stays
        // editable afterwards through its setter.
        _header = header;
        _text = text;
        _buttons = buttons;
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
    public MessageBoxButton Buttons
    {
        get => _buttons;
        set => this.RaiseAndSetIfChanged(ref _buttons, value);
    }

    /// <inheritdoc/>
    public MessageBoxResult Result
    {
        // Unlike QuestionVM, Result here raises change notification, so a bound view can react
        // when the choice is made.
        get => _result;
        set => this.RaiseAndSetIfChanged(ref _result, value);
    }
}
