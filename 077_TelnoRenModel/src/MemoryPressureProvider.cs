using System;
using System.Runtime.InteropServices;
using System.Threading;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model;

/// <summary>
/// Memory pressure figures from the GC and from Windows' low-memory resource notification.
/// </summary>
public sealed class MemoryPressureProvider : IMemoryPressureProvider
{
    private const int LowMemoryResourceNotification = 0;

    private readonly IntPtr _lowMemoryNotification;
    private int _lastGen2Collections;
    private bool _disposed;

    public MemoryPressureProvider()
    {
        _lastGen2Collections = GC.CollectionCount(2);
        if (OperatingSystem.IsWindows())
        {
            _lowMemoryNotification = CreateMemoryResourceNotification(LowMemoryResourceNotification);
        }
    }

    /// <summary>
    /// True when the memory load the GC last saw reached its high-memory-load threshold.
    /// </summary>
    public bool IsGcMemoryLoadHigh()
    {
        GCMemoryInfo info = GC.GetGCMemoryInfo();
        return info.HighMemoryLoadThresholdBytes > 0 && info.MemoryLoadBytes >= info.HighMemoryLoadThresholdBytes;
    }

    /// <summary>
    /// Memory load the GC last saw, as a share (0..1) of the memory available to the process.
    /// </summary>
    public double GetGcMemoryLoadRatio()
    {
        GCMemoryInfo info = GC.GetGCMemoryInfo();
        return info.TotalAvailableMemoryBytes > 0 ? (double)info.MemoryLoadBytes / info.TotalAvailableMemoryBytes : 0;
    }

    public bool IsWindowsLowMemorySignaled()
    {
        if (_disposed || _lowMemoryNotification == IntPtr.Zero)
        {
            return false;
        }
        return QueryMemoryResourceNotification(_lowMemoryNotification, out bool state) && state;
    }

    public int GetGen2CollectionsDelta()
    {
        int current = GC.CollectionCount(2);
        int previous = Interlocked.Exchange(ref _lastGen2Collections, current);
        return current - previous;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        if (_lowMemoryNotification != IntPtr.Zero)
        {
            CloseHandle(_lowMemoryNotification);
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr CreateMemoryResourceNotification(int notificationType);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool QueryMemoryResourceNotification(IntPtr resourceNotificationHandle, [MarshalAs(UnmanagedType.Bool)] out bool resourceState);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr handle);
}
