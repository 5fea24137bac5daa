using System;
using System.Windows.Forms;

namespace TelnoRen.Utilities.Threads.CustomDispatcher
{
    /// <summary>
    /// A window that receives messages on a dispatcher thread: WindowHandle is given to APIs that
    /// post notifications, and each callback gets the messages with its message number.
    /// </summary>
    public interface IWindowMessageHandler
    {
        IntPtr WindowHandle { get; }

        void AddWindowMessageFilterCallback(int message, Action<Message> callback);

        void RemoveWindowMessageFilterCallback(int message, Action<Message> callback);
    }
}
