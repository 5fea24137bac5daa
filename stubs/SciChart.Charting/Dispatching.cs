// Stand-in for SciChart: deferring an action to the UI dispatcher at a given priority.
using System;
using System.Windows;
using System.Windows.Threading;
using SciChart.Core.Framework;

namespace SciChart.Core.Framework
{
    /// <summary>Priority of a deferred action; Loaded runs it after layout and rendering of pending changes.</summary>
    public enum DispatchPriority
    {
        Loaded
    }
}

namespace SciChart.Charting.Common.Extensions
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the action on the dispatcher of the target when it is a WPF object, else on the application's (or the
        /// current thread's) dispatcher, at the given priority.
        /// </summary>
        public static void BeginInvoke(this object target, Action action, DispatchPriority priority)
        {
            var dispatcher = (target as DispatcherObject)?.Dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(ToDispatcherPriority(priority), action);
        }

        private static DispatcherPriority ToDispatcherPriority(DispatchPriority priority)
        {
            return priority switch
            {
                DispatchPriority.Loaded => DispatcherPriority.Loaded,
                _ => DispatcherPriority.Normal,
            };
        }
    }
}
