/*
 * Lets callers set, reset or switch to a wait cursor, with changes announced through
 * CursorChanged.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface IMouseCursorVM
{
    void Reset();
    Cursor Cursor { get; set; }
    void Wait();

    event Action<Cursor> CursorChanged;
}
