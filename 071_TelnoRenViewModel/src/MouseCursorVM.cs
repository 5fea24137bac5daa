/*
 * Maps the busy-state model's busy and idle notifications to a mouse cursor: busy shows the wait
 * cursor and idle resets it. Each change updates the bindable Cursor property and raises
 * CursorChanged.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    public class MouseCursorVM : ReactiveObject, IMouseCursorVM
    {
        public MouseCursorVM(ISystemBusyStateModel systemBusyStateModel)
        {
            ArgumentNullException.ThrowIfNull(systemBusyStateModel);
            systemBusyStateModel.BusyChanged += WorkspaceOnBusyChanged;

            // When model busy set wait cursor
        }

        void WorkspaceOnBusyChanged(bool busy)
        {
            if (busy)
                Wait();
            else
                Reset();
        }

        public void Reset()
        {
            // The property is cleared to null while the event reports the arrow cursor.
            Cursor = null;
            CursorChanged?.Invoke(Cursors.Arrow);
        }

        Cursor _cursor;
        public Cursor Cursor
        {
            get => _cursor;
            // This notifies only when the value differs, but CursorChanged fires on every Wait or
            // Reset call.
            set => this.RaiseAndSetIfChanged(ref _cursor, value);
        }

        public void Wait()
        {
            Cursor = Cursors.Wait;
            CursorChanged?.Invoke(Cursors.Wait);
        }

        public event Action<Cursor?>? CursorChanged;
    }
}
