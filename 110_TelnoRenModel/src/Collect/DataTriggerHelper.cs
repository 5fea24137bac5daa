namespace TelnoRen.Model.Collect;

using System;
using System.Collections.Generic;
using MelraLin.Collect.Core;

/// <summary>
/// Fires sample-time triggers on a listener list.
/// </summary>
internal static class DataTriggerHelper
{
    /// <summary>
    /// Removes every listener on <paramref name="listeners"/> whose
    /// <see cref="DataTriggerListenerInfo.TriggerTime"/> is at or before
    /// <paramref name="latestTimestamp"/> and notifies it, each exactly once.
    /// Iterates backward by index so that removing by index skips no entry.
    /// </summary>
    internal static void DispatchDueTriggers(List<DataTriggerListenerInfo> listeners, TimeSpan latestTimestamp)
    {
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            DataTriggerListenerInfo info = listeners[i];
            // A listener whose trigger time equals the latest timestamp counts as due.
            if (latestTimestamp >= info.TriggerTime)
            {
                // The entry leaves the list before its listener runs, so the callback never finds
                // itself still registered.
                listeners.RemoveAt(i);
                info.Listener.OnSampleTimeReached(info.TriggerTime, info.DeviceType);
            }
        }
    }
}
