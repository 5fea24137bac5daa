using System.Reactive.Concurrency;
using System.Threading.Tasks;

namespace MelraLin.Utils.Rx {
    /// <summary>
    /// The schedulers the application hands to its parts, so that tests and platforms can swap
    /// them: UiDispatcher for the UI thread, Default for background work.
    /// </summary>
    public interface ISchedulers {
        IScheduler CurrentThread { get; }

        /// <summary>
        /// The platform's main thread; this can differ from UiDispatcher.
        /// </summary>
        IScheduler Dispatcher { get; }

        IScheduler UiDispatcher { get; }

        IScheduler Immediate { get; }

        IScheduler NewThread { get; }

        TaskScheduler TaskScheduler { get; }

        IScheduler Default { get; }

        /// <summary>
        /// The scheduler of the main UI, which is the UI dispatcher.
        /// </summary>
        IScheduler MainUi => UiDispatcher;
    }
}
