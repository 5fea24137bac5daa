/*
 * Presents the GaldaRio launch monitor to the host as one hardware system. It holds an initializer
 * and a single connectivity service that also serves as the receiver factory. Availability follows
 * the initializer's Initialized flag.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;

namespace MelraLin.Collect.GaldaRioNew
{
    /// <summary>
    /// Represents the GaldaRio hardware system
    /// </summary>
    public sealed class HwSystem 
        : IHardwareSystemLaunchMonitor
    {
        /// <inheritdoc />
        public LaunchMonitorTypeEnum[] Types { get; } = {LaunchMonitorTypeEnum.GaldaRio};

        /// <inheritdoc />
        public HwSystem()
        {
            // One initializer is shared with ConnectivityService, whose constructor calls
            // Initialize on it, so initialization is first attempted while this object is being
            // built.
            var initializer = new Initializer();
            Initializer = initializer;
            _connectivityService = new ConnectivityService(initializer);
        }
        
        /// <inheritdoc />
        public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;

        /// <inheritdoc />
        public IHardwareSystemInitializer Initializer { get; }

        /// <inheritdoc />
        public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

        /// <inheritdoc />
        public void StartInitialization() => Initializer.Initialize();

        /// <inheritdoc />
        public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;
        
        /// <summary>
        ///  Dispose resources
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Only the connectivity service needs disposing. Repeat calls return early, and
                // the flag is set even if disposal throws.
                _connectivityService.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private readonly ConnectivityService _connectivityService;
        
        private bool _isDisposed;
    }
}
