using System;
using System.Windows.Input;
using TelnoRen.Model;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// This ViewModel provides a bindable mouse cursor as a part of an MVVM
    /// GUI.
    /// </summary>
    public class MouseCursorVM : ViewModelBase, IMouseCursorVM
    {
        //=========
        //Constructors
        public MouseCursorVM(Model.Interfaces.ISystemBusyStateModel systemBusyStateModel)
        {
            ArgumentNullException.ThrowIfNull(systemBusyStateModel, nameof(systemBusyStateModel));
            // The subscription is never removed, so the busy model keeps this instance alive for
            // as long as the model itself lives.
            systemBusyStateModel.BusyChanged += WorkspaceOnBusyChanged;
        }

        #region Member Functions

        /// <summary>
        /// This function will change the mouse cursor as desired.
        /// </summary>
        /// <param name="busy"></param>
        private void WorkspaceOnBusyChanged(bool busy)
        {
            // Any busy report switches to the wait cursor; any not-busy report resets, with no
            // counting of nested busy periods.
            if (busy)
            {
                Wait();
                return;
            }
            Reset();
        }

        public void Reset()
        {
            // A null Cursor lets the bound element fall back to its default cursor, while
            // listeners are still told Arrow so they have a concrete cursor to apply.
            Cursor = null;
            CursorChanged?.Invoke(Cursors.Arrow);
        }

        #endregion

        #region Getter-Setter Properties

        /// <summary>
        /// The mouse cursor object that gets shared with the view and allows
        /// us to use a custom look based on the application state.
        /// </summary>
        private Cursor _cursor;
        public Cursor Cursor
        {
            get { return _cursor; }
            // SetValue raises the property change only through the base class, so bindings update
            // before CursorChanged listeners run.
            set { SetValue(ref _cursor, value); }
        }

        #endregion

        public event Action<Cursor>? CursorChanged;

        public void Wait()
        {
            Cursor = Cursors.Wait;
            CursorChanged?.Invoke(Cursors.Wait);
        }
    }
}
