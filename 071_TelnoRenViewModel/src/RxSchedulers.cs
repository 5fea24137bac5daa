using System.Reactive.Concurrency;
using ReactiveUI;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// The scheduler holder that later ReactiveUI versions call RxSchedulers, for the view models of this
    /// assembly that hand the UI thread scheduler to ToProperty/ObserveOn. ReactiveUI 20 keeps the same
    /// scheduler on RxApp.
    /// </summary>
    internal static class RxSchedulers
    {
        /// <summary>
        /// The UI thread (dispatcher) scheduler; in unit tests ReactiveUI substitutes its own.
        /// </summary>
        public static IScheduler MainThreadScheduler => RxApp.MainThreadScheduler;
    }
}
