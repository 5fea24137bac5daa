/*
 * Wires SkyTrak support into the launch monitor hardware system. It builds an Initializer that
 * loads the native SDK and creates the SDK wrapper, then a ConnectivityService that uses it. That
 * one service is exposed as both the connectivity service and the receiver factory. Availability
 * follows the initializer's Initialized property.
 */
using System;
using System.IO;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.SkyTrak.SdkWrapper;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;

namespace MelraLin.Collect.SkyTrak;

public sealed class HwSystem : IHardwareSystemLaunchMonitor
{
    private readonly ConnectivityService _connectivityService;
    private readonly Initializer _initializer;
    private bool _isDisposed;

    public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.SkyTrack];

    public HwSystem(IApplicationPaths applicationPaths, IActiveStudentService activeStudentService, IWindowsDeviceModel windowsDeviceModel, ISchedulers schedulers)
    {
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(schedulers);
        _initializer = new Initializer(applicationPaths);
        // The connectivity service's constructor calls Initialize on this initializer itself, so
        // the SDK is loaded during HwSystem construction, before StartInitialization is ever
        // called.
        _connectivityService = new ConnectivityService(_initializer, activeStudentService, windowsDeviceModel, schedulers);
    }

    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;
    
    public IHardwareSystemInitializer Initializer => _initializer;
    
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization()
    {
        Initializer.Initialize();
    }

    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;

    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        // The flag is set in finally, so a failed disposal still marks the system disposed and a
        // second call returns at once.
        try
        {
            _connectivityService.Dispose();
            _initializer.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}

public sealed class Initializer : HardwareSystemInitializerBase, IDisposable
{
    private const string CacheDbName = "skytrak-cache.s3db";
    private readonly IApplicationPaths _applicationPaths;
    private SkyTrakSw? _skyTrakSw;

    public Initializer(IApplicationPaths applicationPaths)
    {
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    public SkyTrakSw? TrakSw => _skyTrakSw;

    protected override bool InitializeInternal()
    {
        // Loads the native SkyTrakSW library from the dependencies path before the wrapper is
        // created below.
        Win32.NativeLibLoader.LoadFromStandardPath(@"SkyTrak\SkyTrakSW.dll", "dependencies");

        // Setup log dir for the TrakSW logs
        var logDir = Path.Combine(_applicationPaths.LogsDir.FullName, "SkyTrak");
        // The wrapper writes its logs under a SkyTrak folder inside the application's log
        // directory, which is created here if absent.
        if (!Directory.Exists(logDir))
            Directory.CreateDirectory(logDir);
        
        // Setup database 
        var cacheDbPath = Path.Combine(_applicationPaths.DatabaseDir.FullName, CacheDbName);
        
        // Requests production server URLs and a verified-online network state. The cache database
        // file lives in the application's database directory, and the product name with its
        // version identifies the caller.
        _skyTrakSw = SkyTrakSw.Create(
            STSWNetworkStateType.STSW_NETWORK_VERIFIED_ONLINE,
            STSWServerUrlMode.STSW_SERVER_URL_PRODUCTION,
            1,
            cacheDbPath,
            ProductInformation.ProductName + " " + ProductInformation.FormattedVersion,
            "Windows",
            logDir,
            1); 
        // Reports success whenever no step above throws.
        return true;
    }

    /// <summary>
    /// Disposes the wrapper created by InitializeInternal, if one exists.
    /// </summary>
    public void Dispose()
    {
        _skyTrakSw?.Dispose();
    }
}
