/*
 * Wraps the SkyTrak native SDK as a launch monitor device. The constructor loads the native
 * library, creates the SDK object and hooks its callbacks. TryConnectAsync then runs a blocking
 * discover-and-connect loop that calls Perform while waiting on a wait handle. The SDK callbacks
 * feed back into this class: discovery results trigger BoxConnect, and the connect, disconnect and
 * connect-failure callbacks update IsDeviceConnected and signal that handle. A finished shot
 * becomes LaunchData, StrokeData and TrackerState, each of which raises its own event when set.
 * After a connect attempt, a timer keeps calling Perform, and Dispose disarms, disconnects and
 * unhooks everything.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.LaunchMonitor.SkyTrak.SdkWrapper;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Win32;
using SkyTrak.FlightModel;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using ObservableExtensions = TelnoRen.Utilities.ObservableExtensions;
using NativeLibLoader = MelraLin.Win32.NativeLibLoader;

namespace MelraLin.Collect.LaunchMonitor.SkyTrak
{
    public class SkyTrakDevice : ILaunchMonitorDevice
    {
        private readonly IActiveStudentService _activeStudentService;
        private const string CacheDbName = "skytrak-cache.s3db";

        /// <summary>
        /// Set by OnConnected and by DeviceIsDisconnected, so a waiting connect loop wakes on
        /// success or failure alike and must read IsDeviceConnected to tell which.
        /// </summary>
        private readonly AutoResetEvent _connected = new AutoResetEvent( false );

        /// <summary>
        /// 100 ms per wait times 200 attempts gives about 20 seconds before CheckIfConnected gives
        /// up, the figure the timeout log message computes.
        /// </summary>
        private readonly TimeSpan               _connectivityTimeout      = TimeSpan.FromMilliseconds( 100 );
        private const    int                    MaxConnectivityAttempts   = 200;
        /// <summary>
        /// Set when a discovery callback reports zero devices; it is only checked after the
        /// attempts run out, to choose which message to log.
        /// </summary>
        private readonly ManualResetEventSlim _discoveryIsDoneNoDevices = new ManualResetEventSlim( false );
        private readonly TimeSpan _interval        = TimeSpan.FromSeconds( 0.1 );
        /// <summary>
        /// The Perform timer's first tick comes 20 s after connecting, then every 0.1 s.
        /// </summary>
        private readonly TimeSpan _pauseBeforePerform = TimeSpan.FromSeconds( 20 );

        /// <summary>
        /// Serializes TryConnectAsync so two connect loops never run at once.
        /// </summary>
        private readonly object _syncRoot = new object();
        
        private readonly SkyTrakSw _skyTrakSw;

        private TrackerState _trackerState;
        
        private StrokeData _strokeData;
        
        private LaunchData _launchData;
        
        /// <summary>
        /// Starts true and is replaced on connect by the box's CoursePlay feature flag; OnShotEnded
        /// reads the latest value to decide whether shot data is published.
        /// </summary>
        private readonly BehaviorSubject<bool> _isLicensed;

        /// <summary>
        /// Holds the periodic Perform subscription; it is disposed at the start of every connect
        /// attempt, replaced after the loop ends, and disposed again in Dispose.
        /// </summary>
        private CompositeDisposable    _disposables      = new CompositeDisposable();

        public event Action<bool> ConnectedChanged;
        public event Action OnClientClosed;
        public event Action OnLaunchData;
        public event Action<string> OnRawDataReceived;
        public event Action OnSensorStateChanged;
        public event Action OnStrokeConditionsChanged;
        public event Action OnStrokeData;
        public event Action OnTrackerStateChanged;

        public bool IsDeviceConnected { get; private set; }
        public bool IsDisposed { get; private set; }

        public LaunchMonitorType LaunchMonitorType => LaunchMonitorType.SkyTrak;

        public SensorState SensorState => null;

        public StrokeConditions StrokeConditions { get; private set; }

        public INonBlockingObservable<bool> IsLicensed => _isLicensed.CastToNonBlocking();
        public LaunchData LaunchData
        {
            get => _launchData;
            private set
            {
                // The three setters below raise their event only when a different instance is
                // assigned; assigning the same reference again is silent.
                if( ReferenceEquals( _launchData, value ) )
                    return;
                _launchData = value;
                OnLaunchData?.Invoke();
            }
        }

        public StrokeData StrokeData
        {
            get => _strokeData;
            private set
            {
                if( ReferenceEquals( _strokeData, value ) )
                    return;
                _strokeData = value;
                OnStrokeData?.Invoke();
            }
        }

        public TrackerState TrackerState
        {
            get => _trackerState;
            private set
            {
                if ( ReferenceEquals( _trackerState, value ) )
                    return;
                _trackerState = value;
                OnTrackerStateChanged?.Invoke();
                
            }
        }

        public SkyTrakDevice( IApplicationPaths applicationPaths, IActiveStudentService activeStudentService )
        {
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException( nameof( activeStudentService ));
            if ( _skyTrakSw != null )
                return;

            _isLicensed = new BehaviorSubject<bool>( true );
            
            // The native SDK library has to be loaded before SkyTrakSw.Create is called.
            NativeLibLoader.LoadFromStandardPath( @"SkyTrak\SkyTrakSW.dll", "dependencies" );
            if ( _skyTrakSw == null )
            {
                // The SDK gets its own log folder under the application logs directory, created on
                // first use, and its cache database in the application database directory.
                var logDir = System.IO.Path.Combine( applicationPaths.LogsDir.FullName, "SkyTrak" );
                if ( !System.IO.Directory.Exists( logDir ) )
                    System.IO.Directory.CreateDirectory( logDir );
                var dbName = System.IO.Path.Combine( applicationPaths.DatabaseDir.FullName, CacheDbName );

                _skyTrakSw = SkyTrakSw.Create( STSWNetworkStateType.STSW_NETWORK_VERIFIED_ONLINE,
                                               STSWServerUrlMode.STSW_SERVER_URL_PRODUCTION,
                                               1,
                                               dbName,
                                               ProductInformation.ProductName + " " + ProductInformation.FormattedVersion,
                                               "Windows",
                                               logDir,
                                               1 );
            }
            // The same eight handlers are removed in Dispose before the SDK object is disposed.
            _skyTrakSw.OnDiscoverUpdated  += OnDiscoverUpdated;
            _skyTrakSw.OnDiscoverFail     += OnDiscoverFail;
            _skyTrakSw.OnConnected        += OnConnected;
            _skyTrakSw.OnDisconnected     += OnDisconnected;
            _skyTrakSw.OnShotStarted      += OnShotStarted;
            _skyTrakSw.OnShotEnded        += OnShotEnded;
            _skyTrakSw.OnConnectFail      += OnConnectFail;
            _skyTrakSw.OnFailReadBoxMms   += OnFailReadBoxMms;

            _activeStudentService.ActiveStudentChanged += HandleActiveStudentChanged;
        }

        private void HandleActiveStudentChanged( IStudentInfo obj )
        {
            // Handedness is only sent to a connected box; while disconnected, the change is
            // ignored. An SDK failure is logged and not rethrown.
            if( !IsDeviceConnected )
                return;
            try
            {
                _skyTrakSw.BoxSetHandedness( obj.IsLeftHanded ? RIPEBoxHandednessStateType.RIPE_HANDED_LEFT : RIPEBoxHandednessStateType.RIPE_HANDED_RIGHT );
            }
            catch ( STSWRunTimeException ex )
            {
                Log.Collect.Error( ex, "Failed to set handedness" );
            }
        }

        public void Dispose()
        {
            // A second call does nothing; the finally marks the device disposed even if teardown
            // throws, so a failed teardown is not retried.
            if( IsDisposed )
                return;
            try
            {
                _activeStudentService.ActiveStudentChanged -= HandleActiveStudentChanged;
                _connected.Dispose();
                _disposables.Dispose();
                _discoveryIsDoneNoDevices.Dispose();

                try
                {
                    // Disarm and disconnect run only when the SDK reports a connection. Their SDK
                    // errors are only logged, so the handlers are still unhooked and the SDK
                    // object still disposed.
                    if( _skyTrakSw.IsConnected )
                    {
                        _skyTrakSw.BoxDisarm();
                        _skyTrakSw.BoxDisconnect();
                    }
                }
                catch( STSWRunTimeException ex )
                {
                    Log.Collect.Warn( ex, "Unable to disconnect from SkyTrack device" );
                }
                
                _skyTrakSw.OnDiscoverUpdated  -= OnDiscoverUpdated;
                _skyTrakSw.OnDiscoverFail     -= OnDiscoverFail;
                _skyTrakSw.OnConnected        -= OnConnected;
                _skyTrakSw.OnDisconnected     -= OnDisconnected;
                _skyTrakSw.OnShotStarted      -= OnShotStarted;
                _skyTrakSw.OnShotEnded        -= OnShotEnded;
                _skyTrakSw.OnConnectFail      -= OnConnectFail;
                _skyTrakSw.OnFailReadBoxMms   -= OnFailReadBoxMms;
                _skyTrakSw.Dispose();
            }
            finally
            {
                IsDisposed = true;
            }
        }

        public Task TryConnectAsync()
        {
            lock ( _syncRoot )
            {
                // Already connected or disposed returns at once. Otherwise the whole connect loop
                // runs synchronously under the lock, so the returned task is already complete and
                // the caller may block for about 20 seconds.
                if ( IsDeviceConnected || IsDisposed )
                    return Task.CompletedTask;
                IsDeviceConnected = CheckIfConnected();
                Log.Collect.Debug( $"Is device connected: {IsDeviceConnected}" );
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A connect failure is handled like a disconnect: the flag is cleared,
        /// ConnectedChanged(false) is raised and any waiting connect loop is woken.
        /// </summary>
        private void OnConnectFail( RIPEErrType error )
        {
            Log.Collect.Error( $"Error type: {error}" );
            DeviceIsDisconnected();
        }

        private static void OnDiscoverFail( RIPEErrType errorType )
        {
            Log.Collect.Error( $"Error is {errorType}" );
        }

        private static void OnFailReadBoxMms()
        {
            Log.Collect.Error( "Failed to read MMS data from the SkyTrak device" );
        }

        /// <summary>
        /// Starts SDK discovery and pumps the SDK until a connect or disconnect signal arrives or
        /// the attempts run out. It returns whether a box ended up connected, and every exception
        /// is turned into false.
        /// </summary>
        private bool CheckIfConnected()
        {
            if ( IsDisposed ) return false;
            try
            {
                // Resetting drops any signal left from an earlier attempt so the loop cannot end
                // early; disposing stops the old Perform timer so it does not pump alongside this
                // loop.
                _connected.Reset();
                _disposables.Dispose();

                Log.Collect.Debug("Starting Discover...");

                _skyTrakSw.Discover();

                var connected        = false;
                var numberOfAttempts = 0;
                // Each pass waits up to 100 ms, then calls Perform. With no box answering, the
                // 200th pass, at about 20 s, returns false; disposal during the wait also returns
                // false.
                while ( !connected && !IsDisposed )
                {
                    connected = _connected.WaitOne( _connectivityTimeout );
                    if ( IsDisposed )
                        return false;

                    _skyTrakSw.Perform();
                    numberOfAttempts++;
                    if ( numberOfAttempts == MaxConnectivityAttempts )
                    {
                        // One more 100 ms wait decides only the log message: debug if discovery
                        // reported no devices, warning otherwise.
                        if ( _discoveryIsDoneNoDevices.Wait( _connectivityTimeout ) )
                            Log.Collect.Debug( $"Discovery is done, no devices were found" );
                        else
                            Log.Collect.Warn( $"Timed out while attempting to discover and connect to a SkyTrak device. The timeout is {_connectivityTimeout.TotalSeconds * MaxConnectivityAttempts} seconds." );
                        return false;
                    }
                }

                // The timer is created whenever the loop ends through a signal, whether that
                // signal came from a connect or from a disconnect.
                _disposables = new CompositeDisposable
                {
                    Observable.Timer( _pauseBeforePerform, _interval).SubCatchLog( ( t ) =>
                    {
                        _skyTrakSw?.Perform();
                    })
                };

                // The box is armed only on a real connect; after a disconnect or failed-connect
                // signal this returns false.
                if ( IsDeviceConnected )
                    _skyTrakSw.BoxArm();
                
                return IsDeviceConnected;
            }
            catch ( STSWRunTimeException ex ) when  ( ex.ErrorCode == RIPEErrType.RIPE_ERR_UNAVAILABLE )
            {
                // An unavailable SDK is an expected outcome and is not logged.
                return false;
            }
            catch ( STSWRunTimeException ex ) when  ( ex.ErrorCode == RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED )
            {
                Log.Collect.Warn( ex, $"SkyTrak device is not connected. SDK Error code: {ex.ErrorCode}" );
                return false;
            }
            catch ( STSWRunTimeException ex )
            {
                Log.Collect.Error( ex, $"Error code from the SkyTrak SDK is {ex.ErrorCode}" );
                return false;
            }
            catch ( Exception ex )
            {
                // Any other failure is logged here, so TryConnectAsync never throws from the
                // connect loop.
                Log.Collect.Error( ex, "Unable to connect to SkyTrack device" );
                return false;
            }
        }

        /// <summary>
        /// Called by the SDK on connect. The license value changes only when MMS data is ready;
        /// otherwise it keeps its previous value. Unlike a disconnect, no ConnectedChanged event is
        /// raised here.
        /// </summary>
        private void OnConnected()
        {
            Log.Collect.Debug( "Connected change, there is now a device connected" );
            Log.Collect.Debug( $"Is MMS data available: {_skyTrakSw.isMMSDataReady}" );
            if ( _skyTrakSw.isMMSDataReady )
            {
                using ( var data = _skyTrakSw.CopyConnectedBoxMMSData() )
                {
                    var coursePlayIsEnabled = data.GetFeatureFlag( STSWMMSFeatureFlagType.Module_CoursePlay );
                    Log.Collect.Debug( $"Is the 'CoursePlay' flag enabled: {coursePlayIsEnabled}" );
                    _isLicensed.OnNext( coursePlayIsEnabled );
                }
            }
            // The flag is set before the handle is signalled so the waking connect loop sees true.
            IsDeviceConnected = true;
            _connected?.Set();
        }

        private void OnDisconnected()
        {
            Log.Collect.Debug( "Connected change, there is no longer a device connected" );
            DeviceIsDisconnected();
        }

        private void DeviceIsDisconnected()
        {
            IsDeviceConnected = false;
            ConnectedChanged?.Invoke( IsDeviceConnected );
            _connected?.Set();
        }

        /// <summary>
        /// An empty list marks discovery as done with no devices. Otherwise it tries BoxConnect on
        /// every found box; a failure on one is logged and the next is still tried.
        /// </summary>
        private void OnDiscoverUpdated( List<RIPECommBoxDataParamsType> devices )
        {
            Log.Collect.Debug( $"Called {nameof( OnDiscoverUpdated )}. Number of devices: {devices.Count}" );
            if ( devices.Count == 0 )
                _discoveryIsDoneNoDevices.Set();

            foreach( var device in devices )
            {
                try
                {
                    _skyTrakSw.BoxConnect( device.boxName );
                }
                catch( STSWRunTimeException ex )
                {
                    Log.Collect.Error( ex, $"Unable to connect to SkyTrak device after discovering it. SkyTrak device: {device.boxName}" );
                }
            }
        }

        /// <summary>
        /// Turns a finished shot into published data when the device is licensed and the shot
        /// status is valid, and always re-arms the box afterwards.
        /// </summary>
        private void OnShotEnded( STSWShotParamsType shotParameters )
        {
            Log.Collect.Debug( "Method called." );
            try
            {
                // Unlicensed shots are dropped without changing TrackerState.
                if ( !IsLicensed.CastToNonBlocking().Latest() )
                {
                    Log.Collect.Error("Device is not licensed with a SkyTrak 'CoursePlay' subscription, blocking shot data");
                }
                else if( shotParameters.status != STSWShotStatusType.STSW_SHOT_ST_INVALID )
                {
                    // The flight model uses the active student's handedness. LaunchData is set
                    // before StrokeData because it is built from it, and TrackerState is set last
                    // so TrackComplete listeners see the new data.
                    var flightModelResults = FlightModel.FlightModel.Calculate( shotParameters, _activeStudentService.ActiveStudent.IsLeftHanded );
                    LaunchData = shotParameters.ToLaunchData( flightModelResults );
                    StrokeConditions = null;
                    StrokeData = shotParameters.ToStrokeData( flightModelResults, LaunchData );
                    TrackerState = new TrackerState { StateString = "TrackComplete" };
                }
                else
                {
                    Log.Collect.Warn( $"Shot status is {shotParameters.status}, not a valid shot. Canceling." );
                    TrackerState = new TrackerState { StateString = "TrackIsInvalid" };
                }
            }
            catch ( STSWRunTimeException ex )
            {
                Log.Collect.Error( ex, $"Unable to arm the SkyTrak device after the previous shot, so the device is not ready to receive a new shot due to this.\nError code from th SkyTrak SDK is {ex.ErrorCode}" );
            }
            catch ( Exception ex )
            {
                Log.Collect.Error( ex, "Unable to process data from the shot detected by the SkyTrak launch monitor" );
            }
            finally
            {
                // Re-arming runs for valid, invalid, unlicensed and failed shots alike; since it
                // sits outside the try, an error from BoxArm here leaves the callback unhandled.
                _skyTrakSw.BoxArm();
            }
        }

        private void OnShotStarted()
        {
            Log.Collect.Debug("Method called");
            // A new instance is assigned each time, so OnTrackerStateChanged fires on every shot
            // start.
            TrackerState = new TrackerState {StateString = "Tracking"};
        }
    }
}
