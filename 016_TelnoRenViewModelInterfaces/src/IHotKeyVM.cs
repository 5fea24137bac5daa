using System.Windows.Input;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Central key handling; HotKeysEnabled lets the shell switch all hot keys off, for example while
/// typing.
/// </summary>
public interface IHotKeyVM : IReactiveObject, IEnableLogger, IDisposable
{
    ICommand MouseWheel { get; }

    bool HotKeysEnabled { get; }
    
    /// <summary>
    /// Receives raw key events from the view; the handler decides whether to mark them handled.
    /// </summary>
    void HandleKeyDown(KeyEventArgs e);

    /// <summary>
    /// Hot keys come from many parts of the application. Some might be archived one day
    /// but have to maintain support for hot keys. Use this event to repoint hot key events
    /// </summary>
    event Action ShowSwitchStudentOrGroupDropdownEvent;
}
