using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Win32.Interop.Win32;
using MotionCatalyst.Logging;
using Vanara.PInvoke;
using static MelraLin.Win32.Interop.Win32.User32MessageWindow;

namespace MelraLin.Win32.CustomDispatcher;

/// <summary>
/// A thread of its own with a message-only window and its message loop, for native APIs that report
/// through window messages (camera drivers post to <see cref="WindowHandle"/>). Filters added with
/// <see cref="CreateWindowMessageFilterCallback"/> see the messages on that thread; tasks started
/// through <see cref="TaskFactory"/> run there too, one at a time.
/// </summary>
public sealed class WindowMessagePumpDispatcher : IDisposable
{
    /// <summary>
    /// Posted to the window to run the queued tasks.
    /// </summary>
    private const uint WM_RUN_TASKS = WM_APP + 1;

    private readonly Thread _thread;
    private readonly string _className;
    private readonly WndProc _wndProc;
    private readonly ConcurrentQueue<Task> _tasks = new();
    private readonly Dictionary<uint, List<WindowMessageFilter>> _filters = new();
    private readonly ManualResetEventSlim _ready = new();
    private Exception _startError;
    private IntPtr _hwnd;
    private bool _isDisposed;

    /// <exception cref="Win32Exception">The window could not be created.</exception>
    public WindowMessagePumpDispatcher(string name)
    {
        _className = $"{name}_{Guid.NewGuid():N}";
        // Kept in a field: the window calls it for as long as it exists.
        _wndProc = WindowProcedure;
        TaskFactory = new TaskFactory(new PumpTaskScheduler(this));

        _thread = new Thread(Run) { Name = name, IsBackground = true };
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
        _ready.Wait();
        if (_startError is not null)
            throw _startError;
    }

    public HWND WindowHandle => _hwnd;

    /// <summary>
    /// Runs its tasks on the pump thread.
    /// </summary>
    public TaskFactory TaskFactory { get; }

    /// <summary>
    /// Hands each <paramref name="message"/> that reaches the window to <paramref name="callback"/>
    /// until the returned object is disposed.
    /// </summary>
    public IDisposable CreateWindowMessageFilterCallback(uint message, WindowMessageFilter callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        lock (_filters)
        {
            if (!_filters.TryGetValue(message, out var list))
                _filters[message] = list = new List<WindowMessageFilter>();
            list.Add(callback);
        }

        return new FilterRegistration(this, message, callback);
    }

    private void RemoveFilter(uint message, WindowMessageFilter callback)
    {
        lock (_filters)
        {
            if (_filters.TryGetValue(message, out var list) && list.Remove(callback) && list.Count == 0)
                _filters.Remove(message);
        }
    }

    private void Run()
    {
        try
        {
            var windowClass = new WNDCLASSEX
            {
                cbSize = (uint)Marshal.SizeOf<WNDCLASSEX>(),
                lpfnWndProc = Marshal.GetFunctionPointerForDelegate(_wndProc),
                lpszClassName = _className
            };
            if (RegisterClassEx(ref windowClass) == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "RegisterClassEx failed");

            _hwnd = CreateWindowEx(0, _className, _thread.Name, 0, 0, 0, 0, 0, HWND_MESSAGE, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (_hwnd == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateWindowEx failed");
        }
        catch (Exception e)
        {
            _startError = e;
            _ready.Set();
            return;
        }

        _ready.Set();

        while (GetMessage(out var msg, IntPtr.Zero, 0, 0) > 0)
        {
            TranslateMessage(ref msg);
            DispatchMessage(ref msg);
        }

        UnregisterClass(_className, IntPtr.Zero);
    }

    private IntPtr WindowProcedure(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
    {
        try
        {
            switch (msg)
            {
                case WM_RUN_TASKS:
                    RunQueuedTasks();
                    return IntPtr.Zero;
                case WM_CLOSE:
                    DestroyWindow(hWnd);
                    return IntPtr.Zero;
                case WM_DESTROY:
                    PostQuitMessage(0);
                    return IntPtr.Zero;
            }

            WindowMessageFilter[] filters;
            lock (_filters)
            {
                filters = _filters.TryGetValue(msg, out var list) ? list.ToArray() : [];
            }

            foreach (var filter in filters)
            {
                var result = filter(hWnd, msg, wParam, lParam);
                if (result.HasValue)
                    return result.Value;
            }
        }
        catch (Exception e)
        {
            // An exception must not cross into the native caller of the window procedure.
            Log.Video.Error(e, "Window message handling failed");
        }

        return DefWindowProc(hWnd, msg, wParam, lParam);
    }

    private void RunQueuedTasks()
    {
        var scheduler = (PumpTaskScheduler)TaskFactory.Scheduler!;
        while (_tasks.TryDequeue(out var task))
            scheduler.Execute(task);
    }

    private void Queue(Task task)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, this);
        _tasks.Enqueue(task);
        if (!PostMessage(_hwnd, WM_RUN_TASKS, IntPtr.Zero, IntPtr.Zero))
            throw new Win32Exception(Marshal.GetLastWin32Error(), "PostMessage failed");
    }

    /// <summary>
    /// Closes the window, which ends the message loop and the thread.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        if (_hwnd != IntPtr.Zero)
        {
            PostMessage(_hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            if (Thread.CurrentThread != _thread)
                _thread.Join();
        }

        _ready.Dispose();
    }

    private sealed class FilterRegistration(WindowMessagePumpDispatcher owner, uint message, WindowMessageFilter callback) : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                owner.RemoveFilter(message, callback);
        }
    }

    private sealed class PumpTaskScheduler(WindowMessagePumpDispatcher owner) : TaskScheduler
    {
        public override int MaximumConcurrencyLevel => 1;

        protected override void QueueTask(Task task) => owner.Queue(task);

        /// <summary>
        /// Only the pump thread may run a task inline.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            => Thread.CurrentThread == owner._thread && !taskWasPreviouslyQueued && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => owner._tasks.ToArray();

        public void Execute(Task task) => TryExecuteTask(task);
    }
}
