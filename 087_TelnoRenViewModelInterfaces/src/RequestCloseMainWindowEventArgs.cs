/*
 * Event data for a main window close request, carrying whether the window is closed.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public class RequestCloseMainWindowEventArgs : EventArgs
    {
        public RequestCloseMainWindowEventArgs(bool isClosed)
        {
            IsClosed = isClosed;
        }

        public bool IsClosed;
    }
}
