/*
 * Wraps a message-only Win32 window for a dispatcher thread behind IMessagePump, and the thread
 * that calls Create owns the window. PumpUntil waits on the wake-up event and on any input for the
 * thread, then dispatches every queued message. WndProc hands each message to a snapshot of the
 * callbacks for its number and reports their exceptions through Error. Wake posts a null message
 * so that a waiting pump returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TelnoRen.Utilities.Threads.CustomDispatcher
{
    /// <summary>
    /// A message-only window for a dispatcher thread: it hands the messages it receives to the
    /// callbacks registered for their number, and pumps the thread's messages while the dispatcher
    /// waits for work.
    /// </summary>
    internal interface IMessagePump
    {
        IntPtr Handle { get; }

        event Action<Exception> Error;

        void AddCallback(int message, Action<Message> callback);

        void RemoveCallback(int message, Action<Message> callback);

        void Wake();

        void PumpUntil(WaitHandle wakeUp, TimeSpan timeout);

        void Destroy();
    }

    internal sealed class MessageWindow : NativeWindow, IMessagePump
    {
        /// <summary>
        /// With HWND_MESSAGE as parent the window is message-only: it is never shown and receives
        /// no broadcast messages.
        /// </summary>
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);
        /// <summary>
        /// WM_NULL does nothing when handled; Wake posts it only so that the wait sees input and
        /// returns.
        /// </summary>
        private const int WM_NULL = 0x0000;
        private const uint QS_ALLINPUT = 0x04FF;
        /// <summary>
        /// This flag makes the wait return for messages already queued but seen by an earlier peek,
        /// so they are not left waiting.
        /// </summary>
        private const uint MWMO_INPUTAVAILABLE = 0x0004;
        private const uint PM_REMOVE = 0x0001;
        private const uint WAIT_FAILED = 0xFFFFFFFF;

        /// <summary>
        /// Callbacks are keyed by message number; a callback added twice runs twice, and
        /// RemoveCallback takes out one entry per call.
        /// </summary>
        private readonly Dictionary<int, List<Action<Message>>> _callbacks = new Dictionary<int, List<Action<Message>>>();
        private readonly object _lock = new object();

        public event Action<Exception> Error;

        private MessageWindow()
        {
            CreateHandle(new CreateParams { Parent = HWND_MESSAGE });
        }

        /// <summary>
        /// Creates the window on the calling thread, which then owns it.
        /// </summary>
        public static IMessagePump Create() => new MessageWindow();

        public void AddCallback(int message, Action<Message> callback)
        {
            lock (_lock)
            {
                if (!_callbacks.TryGetValue(message, out var list))
                    _callbacks[message] = list = new List<Action<Message>>();
                list.Add(callback);
            }
        }

        public void RemoveCallback(int message, Action<Message> callback)
        {
            lock (_lock)
            {
                if (_callbacks.TryGetValue(message, out var list))
                    list.Remove(callback);
            }
        }

        /// <summary>
        /// Makes a waiting PumpUntil return.
        /// </summary>
        public void Wake()
        {
            var handle = Handle;
            if (handle != IntPtr.Zero)
                PostMessage(handle, WM_NULL, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Dispatches the thread's window messages until the event is set or the time is up.
        /// </summary>
        public void PumpUntil(WaitHandle wakeUp, TimeSpan timeout)
        {
            var handles = new[] { wakeUp.SafeWaitHandle.DangerousGetHandle() };
            // An infinite timeout maps to INFINITE (uint.MaxValue); a finite one is rounded up to
            // whole milliseconds and capped one below, so 2.3 ms waits 3 ms and never returns
            // early.
            var ms = timeout == Timeout.InfiniteTimeSpan ? uint.MaxValue : (uint)System.Math.Min(uint.MaxValue - 1, (long)System.Math.Ceiling(timeout.TotalMilliseconds));
            var result = MsgWaitForMultipleObjectsEx(1, handles, ms, QS_ALLINPUT, MWMO_INPUTAVAILABLE);
            // After a failed wait nothing is pumped, and the dispatcher loop simply comes round
            // again.
            if (result == WAIT_FAILED)
                return;

            // Drains every queued message for the thread, not only this window's, before control
            // returns to the dispatcher loop.
            while (PeekMessage(out var msg, IntPtr.Zero, 0, 0, PM_REMOVE))
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }
        }

        public void Destroy()
        {
            DestroyHandle();
        }

        protected override void WndProc(ref Message m)
        {
            Action<Message>[] callbacks = null;
            // The list is copied under the lock, so callbacks may add or remove callbacks while
            // they run.
            lock (_lock)
            {
                if (_callbacks.TryGetValue(m.Msg, out var list) && list.Count > 0)
                    callbacks = list.ToArray();
            }

            if (callbacks != null)
            {
                foreach (var callback in callbacks)
                {
                    try
                    {
                        callback(m);
                    }
                    catch (Exception e)
                    {
                        // The exception is reported rather than rethrown, so the remaining
                        // callbacks still run and nothing escapes the window procedure.
                        Error?.Invoke(e);
                    }
                }
            }

            // Every message still gets default handling, whether or not a callback saw it.
            base.WndProc(ref m);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint MsgWaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles, uint dwMilliseconds, uint dwWakeMask, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG lpMsg);
    }
}
