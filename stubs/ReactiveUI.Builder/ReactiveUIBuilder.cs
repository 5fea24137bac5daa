// Stand-in for ReactiveUI.Builder (the start-up builder of ReactiveUI 21+; the served ReactiveUI 20.1.1 has none):
// it sets up ReactiveUI 20 the way the builder's calls ask, through RxApp and the Splat locator.
using System;
using System.Reactive.Concurrency;
using Splat;

namespace ReactiveUI.Builder
{
    /// <summary>
    /// Collects the start-up choices; BuildApp applies them.
    /// </summary>
    public sealed class ReactiveUIBuilder
    {
        private IScheduler _mainThreadScheduler;
        private bool _coreServices;

        /// <summary>
        /// The scheduler ReactiveUI uses for its main (UI) thread. ReactiveUI 20 has no configurations
        /// that complete asynchronously, so <paramref name="registerAsyncCompletingConfigurations"/> adds nothing here.
        /// </summary>
        public ReactiveUIBuilder WithMainThreadScheduler(IScheduler scheduler, bool registerAsyncCompletingConfigurations = false)
        {
            _mainThreadScheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
            return this;
        }

        /// <summary>
        /// Registers ReactiveUI's own services (binding converters, property change observers, ...) in the locator.
        /// </summary>
        public ReactiveUIBuilder WithCoreServices()
        {
            _coreServices = true;
            return this;
        }

        public void BuildApp()
        {
            if (_coreServices)
            {
                Locator.CurrentMutable.InitializeReactiveUI();
            }

            if (_mainThreadScheduler != null)
            {
                RxApp.MainThreadScheduler = _mainThreadScheduler;
            }
        }
    }
}
