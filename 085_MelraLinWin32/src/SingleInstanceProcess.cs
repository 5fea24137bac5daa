using System.Diagnostics;
using System.Threading;

namespace MelraLin.Win32;

/// <summary>
/// Tells whether this is the only process that holds the given instance name (for example the
/// product name plus its data folder), by a named system mutex held open while this object lives.
/// The mutex is not owned, only held open, so it may be disposed from any thread.
/// </summary>
public sealed class SingleInstanceProcess : IDisposable
{
    private readonly Mutex _mutex;
    private bool _isDisposed;

    public SingleInstanceProcess(string instanceName)
    {
        ArgumentException.ThrowIfNullOrEmpty(instanceName);
        // A mutex name may not hold path separators; the rest of the name is kept as it is.
        var mutexName = "Local\\" + instanceName.Replace('\\', '_').Replace('/', '_').Replace(':', '_');
        _mutex = new Mutex(false, mutexName, out var createdNew);
        IsOnlyInstance = createdNew;
    }

    /// <summary>True when no other process held the instance name when this one was made.</summary>
    public bool IsOnlyInstance { get; }

    /// <summary>
    /// Raises the main windows of the other processes of this program (same executable name).
    /// </summary>
    public void BringOtherInstancesToForeground()
    {
        using var current = Process.GetCurrentProcess();
        foreach (var process in Process.GetProcessesByName(current.ProcessName))
        {
            using (process)
            {
                if (process.Id != current.Id)
                {
                    ProcessUtils.BringToForeground(process);
                }
            }
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _mutex.Dispose();
    }
}
