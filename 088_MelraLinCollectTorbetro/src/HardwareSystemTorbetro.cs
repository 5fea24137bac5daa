/*
 * Sets up Torbetro force plate support as a hardware system. The constructor prepares a Torbetro
 * log folder, the initializer, the connectivity service and a streamer factory. The SDK wrapper
 * itself is built only in OnPostInitialization. The factory reads the wrapper through a delegate,
 * so it yields null until post-initialization has run, and the connectivity service is handed the
 * same wrapper once it exists. Dispose releases the wrapper and the connectivity service before
 * the base class.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MelraLin.Collect.Torbetro.Wrappers;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Win32;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Torbetro
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using Utils.Rx;

    /// <summary>
    /// The purpose of this class is to initialize one or more ForcePlate Sdks, and determine what force plate types
    /// are attached to the PC.
    /// </summary>
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Resources will be automatically reclaimed.")]
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification =
        "Our only concern here are the members that we own.")]
    [SuppressMessage("Usage", "CA2215:Dispose methods should call base class dispose")]
    public sealed class HardwareSystemTorbetro
        : HardwareSystemBase<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>,
            IHardwareSystemForcePlate
    {
        private readonly HardwareSystemConnectivityServiceTorbetro _connectivityService;
        private TorbetroSdkWrapper _sdkWrapper;
        private bool _isDisposed;
        private readonly string _logDirectory;
        private readonly IWindowsDeviceModel _windowsDeviceModel;
        private readonly ISchedulers _schedulers;
        private readonly IPrecisionClockFactory _clockFactory;

        public HardwareSystemTorbetro(IWindowsDeviceModel windowsDeviceModel, IPrecisionClockFactory clockFactory,
            ManagedLibLoader initializedBeforeUs, TorbetroDllLoader torbetroDllLoader, ISchedulers schedulers,
            IApplicationPaths applicationPaths) : base(ForcePlateDeviceType.Torbetro)
        {
            _windowsDeviceModel = windowsDeviceModel;
            _clockFactory = clockFactory;
            _schedulers = schedulers;
            // The Torbetro log folder is created up front so that the SDK wrapper built later can
            // write into it.
            _logDirectory = Path.Combine(applicationPaths.LogsDir.FullName, "Torbetro");

            // The check only skips the call, since CreateDirectory does nothing when the folder
            // already exists.
            if (!Directory.Exists(_logDirectory))
            {
                Directory.CreateDirectory(_logDirectory);
            }

            Initializer = new HardwareSystemInitializerTorbetro(torbetroDllLoader);
            _connectivityService = new HardwareSystemConnectivityServiceTorbetro(windowsDeviceModel, schedulers);

            // The lambda reads the field at call time, so each streamer request sees the current
            // _sdkWrapper, which stays null until OnPostInitialization assigns it.
            StreamerFactory = new ForcePlateStreamerFactoryTorbetro(_connectivityService, () => _sdkWrapper, schedulers);
        }

        protected override void OnPostInitialization()
        {
            // Assigning _sdkWrapper here is what makes the streamer factory start returning
            // streamers instead of null.
            _sdkWrapper = new TorbetroSdkWrapper(_logDirectory, _windowsDeviceModel, _schedulers, _clockFactory);
            _connectivityService.OnSdkWrapperReady(_sdkWrapper);
        }

        public override IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier,
            ForcePlateAddress> ConnectivityService => _connectivityService;

        public override IHardwareSystemInitializer Initializer { get; }

        public Core.IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

        /// <summary>
        /// base.Dispose runs in finally, so it happens even if disposing the wrapper or
        /// connectivity service throws; _isDisposed makes repeat calls return early.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _sdkWrapper?.Dispose();
                _connectivityService.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }
    }
}
