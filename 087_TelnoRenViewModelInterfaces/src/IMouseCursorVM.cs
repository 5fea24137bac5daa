/*
 * Controls the cursor: Wait and Reset switch it, and CursorChanged passes on the new Cursor.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IMouseCursorVM
    {
        void Reset();
        Cursor Cursor { get; set; }
        void Wait();
        event Action<Cursor> CursorChanged;
    }
}
