/*
 * Creates a TakeFactoryWorker for each requested take and keeps every one of them in a shared
 * static list. CloseAllTakeFactoryWorkers force-closes every worker in that list, and the list is
 * locked both for adding and for closing. The file also declares the completion and progress
 * delegates and the TakeProgression stages that CaptureProgressManager reacts to.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Common;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;

// ReSharper disable once CheckNamespace
namespace TelnoRen.Logic
{
    public static class TakeFactory
    {
        private static readonly List<TakeFactoryWorker> Workers = new List<TakeFactoryWorker>();

        public static void CreateTakeAsync(HardwareDataModel dataModel, TimeInterval interval,
            IEnumerable<DeviceType> devices, CaptureProgressManager takeProgressManager)
        {
            if (takeProgressManager == null)
            {
                throw new ArgumentNullException("takeProgressManager");
            }
            // The worker is built outside the lock, and only the add to the shared list is locked.
            var worker = new TakeFactoryWorker(dataModel, interval, devices, takeProgressManager);
            lock (Workers) { Workers.Add(worker); }
        }

        public static void CloseAllTakeFactoryWorkers()
        {
            lock (Workers)
            {
                foreach (var t in Workers) { t.ForceClose(); }
            }
        }
    }

    public delegate void CaptureCompleteHandler(ITake completeTake);
    /// <summary>
    /// Has the same shape as CaptureProgressManager.CaptureProgressUpdated.
    /// </summary>
    public delegate void TakeProgressHandler(TakeProgression progress, ITake take, object info);

    /// <summary>
    /// Values count up from 0 in declaration order, so inserting a member shifts the numbers of all
    /// later ones.
    /// </summary>
    public enum TakeProgression
    {
        Started = 0,
        VideoProgress,
        VideoReady,
        ForcePlateReady,
        LaunchMonitorReady,
        Completed,
        Error,
        VideoTimedout,
        LaunchMonitorTimedout,
        LaunchMonitorNoStrokeDetected,
        LaunchMonitorDataUpdated,
        BalancePlateReady
    }
}
