/*
 * Blocks on a task while pumping the current thread's WPF dispatcher in a nested frame, so UI
 * messages keep flowing. It then returns the same task, already completed.
 */
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelraLin.Utils.NetFx.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Allows continuation of UI/Windows Dispatcher within a task.
        /// Wrap every call to UI thread info a await task.WithDispatcherPumping()
        /// </summary>
        [PublicAPI]
        public static Task WithDispatcherPumping(this Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            var nestedFrame = new DispatcherFrame();
            // The continuation ends the frame whether the task succeeds, faults or is canceled.
            // PushFrame returns only after that.
            task.ContinueWith(_ => nestedFrame.Continue = false);
            Dispatcher.PushFrame(nestedFrame);

            // Awaiting the returned task therefore finishes at once, and any fault is rethrown
            // there.
            return task;
        }

        [PublicAPI]
        public static Task<T> WithDispatcherPumping<T>(this Task<T> task)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            var nestedFrame = new DispatcherFrame();
            task.ContinueWith(_ => nestedFrame.Continue = false);
            Dispatcher.PushFrame(nestedFrame);

            return task;
        }
    }
}
