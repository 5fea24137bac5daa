using MelraLin.Collect.Core.LaunchMonitor;
using System;
using System.Reactive.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Collect.Core;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;

namespace MelraLin.Collect.BriteTixKit;

/// <summary>
/// Hardware system for BriteTix Kit launch monitor.
/// </summary>
public sealed class HwSystem : IHardwareSystemLaunchMonitor, ISystemComponent
{
    /// <summary>
    /// The same ConnectivityService instance is exposed both as ConnectivityService and as
    /// ReceiverFactory.
    /// </summary>
    private readonly ConnectivityService _connectivityService;
    private bool _isDisposed;

    /// <summary>
    /// Gets the supported launch monitor types.
    /// </summary>
    public LaunchMonitorTypeEnum[] Types { get; } =
    [
        LaunchMonitorTypeEnum.BriteTixKit
    ];

    /// <summary>
    /// Initializes a new instance of the <see cref="HwSystem"/> class.
    /// </summary>
    /// <param name="launchMonitorSettings">Launch monitor settings.</param>
    /// <param name="debugSettings">Debug settings.</param>
    public HwSystem(
        LaunchMonitorSettings launchMonitorSettings,
        DebugSettings debugSettings)
    {
        ArgumentNullException.ThrowIfNull(launchMonitorSettings);
        ArgumentNullException.ThrowIfNull(debugSettings);

        // The concrete Initializer is passed to the connectivity service, so both share one
        // sign-in state.
        var initializer = new Initializer();
        Initializer = initializer;
        _connectivityService = new ConnectivityService(
            initializer,
            launchMonitorSettings,
            debugSettings);
    }

    /// <inheritdoc/>
    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>
        ConnectivityService => _connectivityService;

    /// <inheritdoc/>
    public IHardwareSystemInitializer Initializer { get; }

    /// <inheritdoc/>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    /// <inheritdoc/>
    public void StartInitialization()
    {
        Initializer.Initialize();
    }

    /// <inheritdoc/>
    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>
        ReceiverFactory => _connectivityService;

    /// <summary>
    /// Disposes the hardware system.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The object is marked disposed even if disposing the service throws, so a second Dispose
        // call does nothing.
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
