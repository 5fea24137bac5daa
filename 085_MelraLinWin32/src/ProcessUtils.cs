using System.Diagnostics;
using System.Runtime.InteropServices;
using TelnoRen.Utilities.Processes;

namespace MelraLin.Win32;

/// <summary>
/// Finds, watches, ends and raises processes by their executable name. A name may be given with or
/// without ".exe"; case does not matter.
/// </summary>
public static class ProcessUtils
{
    /// <summary>
    /// How often the watchers look at the process list.
    /// </summary>
    static readonly TimeSpan WatchInterval = TimeSpan.FromSeconds(1);

    public static Process[] GetRunningProcesses(string processName) =>
        Process.GetProcessesByName(ToProcessName(processName));

    public static bool IsProcessRunning(string processName)
    {
        var processes = GetRunningProcesses(processName);
        foreach (var process in processes)
        {
            process.Dispose();
        }

        return processes.Length > 0;
    }

    /// <summary>
    /// The first process of that name whose main window has the given title; the result holds
    /// that process, which the caller owns.
    /// </summary>
    public static ProcessRunningResult IsProcessRunning(string processName, string mainWindowTitle)
    {
        Process found = null;
        foreach (var process in GetRunningProcesses(processName))
        {
            if (found == null && string.Equals(process.MainWindowTitle, mainWindowTitle, StringComparison.Ordinal))
            {
                found = process;
            }
            else
            {
                process.Dispose();
            }
        }

        return new ProcessRunningResult(found != null, found);
    }

    /// <summary>
    /// Does nothing when the process has already ended.
    /// </summary>
    public static void KillProcessById(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            process.Kill();
        }
        catch (ArgumentException)
        {
            // No process with that id is running (any more).
        }
    }

    /// <summary>
    /// Restores the process's main window if it is minimised and makes it the foreground window.
    /// </summary>
    public static void BringToForeground(Process process)
    {
        var handle = process.MainWindowHandle;
        if (handle == IntPtr.Zero)
        {
            return;
        }

        if (IsIconic(handle))
        {
            ShowWindow(handle, SW_RESTORE);
        }

        SetForegroundWindow(handle);
    }

    /// <summary>
    /// Calls <paramref name="onStarted"/> each time a process of that name appears where none ran
    /// before (not for one already running when the watch starts). Disposing ends the watch.
    /// </summary>
    public static IDisposable WatchForProcessStart(string processName, Action onStarted) =>
        new ProcessWatch(processName, running => { if (running) onStarted(); });

    /// <summary>
    /// Calls <paramref name="onEnded"/> each time the last process of that name has ended.
    /// Disposing ends the watch.
    /// </summary>
    public static IDisposable WatchForProcessEnd(string processName, Action onEnded) =>
        new ProcessWatch(processName, running => { if (!running) onEnded(); });

    static string ToProcessName(string processName) =>
        processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            ? processName.Substring(0, processName.Length - 4)
            : processName;

    /// <summary>
    /// Looks at the process list every <see cref="WatchInterval"/> and reports each change between
    /// "some process of that name runs" and "none runs".
    /// </summary>
    sealed class ProcessWatch : IDisposable
    {
        readonly string _processName;
        readonly Action<bool> _onChanged;
        readonly Timer _timer;
        readonly object _sync = new();
        bool _wasRunning;
        bool _disposed;

        public ProcessWatch(string processName, Action<bool> onChanged)
        {
            _processName = processName;
            _onChanged = onChanged;
            _wasRunning = IsProcessRunning(processName);
            _timer = new Timer(_ => Check(), null, WatchInterval, WatchInterval);
        }

        void Check()
        {
            // A slow check is skipped rather than run twice at once.
            if (!Monitor.TryEnter(_sync))
            {
                return;
            }

            try
            {
                if (_disposed)
                {
                    return;
                }

                var isRunning = IsProcessRunning(_processName);
                if (isRunning == _wasRunning)
                {
                    return;
                }

                _wasRunning = isRunning;
                _onChanged(isRunning);
            }
            finally
            {
                Monitor.Exit(_sync);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
            }

            _timer.Dispose();
        }
    }

    const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    static extern bool IsIconic(IntPtr hWnd);

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
}
