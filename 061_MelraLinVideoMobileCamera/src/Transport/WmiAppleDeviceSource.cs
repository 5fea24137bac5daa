/*
 * Detects Apple mobile devices through WMI by matching Win32_PnPEntity names against one filter. A
 * one-off query reports whether any matching device is present now. Watch starts two event
 * watchers, one for arrivals and one for removals, and returns a single disposable that stops and
 * disposes both. Exceptions thrown by the callbacks are logged, not passed on.
 */
using System;
using System.Management;
using MotionCatalyst.Logging;

namespace MelraLin.Video.MobileCamera.Transport;

internal sealed class WmiAppleDeviceSource : IAppleDeviceSource
{
    /// <summary>
    /// The % wildcard in LIKE matches any name that begins with this text.
    /// </summary>
    private const string AppleMobileDeviceFilter =
        "Apple Mobile Device%";

    public bool IsAppleDeviceConnected()
    {
        using var searcher = new ManagementObjectSearcher(
            "SELECT DeviceID FROM Win32_PnPEntity WHERE Name LIKE '" +
            AppleMobileDeviceFilter + "'");
        using var instances = searcher.Get();
        // True when at least one matching PnP entity exists at the moment of the query.
        return instances.Count > 0;
    }

    public IDisposable Watch(Action onArrived, Action onRemoved)
    {
        var watch = new WmiWatch();
        try
        {
            watch.Connect = CreateWatcher("__InstanceCreationEvent", onArrived);
            watch.Disconnect = CreateWatcher("__InstanceDeletionEvent", onRemoved);
            watch.Connect.Start();
            watch.Disconnect.Start();
        }
        catch
        {
            watch.Dispose();
            throw;
        }
        return watch;
    }

    private static ManagementEventWatcher CreateWatcher(string eventClass,
        Action callback)
    {
        var query = new WqlEventQuery(
            $"SELECT * FROM {eventClass} " +
            "WITHIN 2 " +
            "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
            $"AND TargetInstance.Name LIKE '{AppleMobileDeviceFilter}'");
        var watcher = new ManagementEventWatcher(query);
        watcher.EventArrived += (_, _) =>
        {
            // Exceptions from the callback are logged here instead of escaping the event handler.
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Error handling WMI Apple device event");
            }
        };
        return watcher;
    }

    private sealed class WmiWatch : IDisposable
    {
        public ManagementEventWatcher? Connect;
        public ManagementEventWatcher? Disconnect;
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;

            Stop(ref Connect);
            Stop(ref Disconnect);
        }

        private static void Stop(ref ManagementEventWatcher? watcher)
        {
            if (watcher is null)
                return;

            // Each watcher is stopped in its own try, so a failure on Connect still lets
            // Disconnect be stopped, and the field is set to null either way.
            try
            {
                watcher.Stop();
                watcher.Dispose();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Error stopping WMI watcher");
            }

            watcher = null;
        }
    }
}
