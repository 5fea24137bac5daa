/*
 * Streams pressure samples from one device and routes each device call through a named
 * Synchronizer, re-issuing the call through it whenever it reports InvokeRequired. Initialize
 * creates the DeviceManager, runs its Setup step, takes the current device and connects a
 * MatrixReceiver at 100 Hz; only then is _initialized set. Start and Stop drive the receiver and
 * update the Measuring and State properties. Read pulls batches of samples from the receiver, and
 * Dispose stops and releases it. Definition files are not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using Easy2AcquireCom;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Zebris;

public sealed class PressurePadStreamerZebris : PressurePadStreamerBase
{
    #region Fields

    private readonly DisposableGroup _subs = new DisposableGroup();
    private readonly IApplicationModel _applicationModel;
    private readonly IPrecisionClockFactory _clockFactory;
    private readonly Synchronizer _synchronizer;

    private Device _device;
    private DeviceManager _deviceManager;
    /// <summary>
    /// Set only at the end of a fully successful Initialize; Start, Stop, Dispose and the stop
    /// handle returned by Start all check it.
    /// </summary>
    private bool _initialized = false;
    private MatrixReceiver _matrixReceiver;

    #endregion Fields

    #region Constructors

    public PressurePadStreamerZebris(
        PressurePadIdentifier deviceId,
        IApplicationModel applicationModel,
        IPrecisionClockFactory clockFactory) :
        base(TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.Zebris)
    {
        Identifier = deviceId;
        _synchronizer = new Synchronizer("Zebris");
        _applicationModel = applicationModel;
        _clockFactory = clockFactory
            ?? throw new ArgumentNullException(nameof(clockFactory));
    }

    #endregion Constructors

    #region Methods

    public override void Dispose()
    {
        // When initialization did not fully succeed, only the synchronizer and subscriptions are
        // released.
        if (_initialized == false || _device == null)
        {
            _deviceManager = null;
            _subs.Dispose();
            _synchronizer.Dispose();
            return;
        }

        // Past this check the call is no longer re-issued, so the Stop below runs inline rather
        // than being posted.
        if (_synchronizer.InvokeRequired)
        {
            _synchronizer.Invoke(Dispose);
            return;
        }

        // Stop runs before Disconnect so the receiver's device is stopped and deactivated first;
        // it returns early when not measuring.
        Stop();

        _matrixReceiver.Disconnect();
        _matrixReceiver.Dispose();
        _matrixReceiver = null;

        _device = null;

        _deviceManager = null;
        _initialized = false;
        _subs.Dispose();
        _synchronizer.Dispose();
    }

    public override void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        // BeginInvoke posts the call and returns at once, so the caller does not see the outcome;
        // errors arrive only through FireError.
        if (_synchronizer.InvokeRequired)
        {
            _synchronizer.BeginInvoke(Initialize);
            return;
        }

        try
        {
            State = PPDeviceState.Initializing;

            _deviceManager = new DeviceManager();

            // Initialize without communication to the device.
            // Initializes the internal interface of the device manager.
            // Initialize(serialnumber) will establish an initial communication to the device.
            // Confer the documentation of the E2A.DeviceManager.

            _deviceManager.Initialize("");

            // Without an application model, the handle passed to Setup is 0.
            var handle = _applicationModel?.GetMainWindowHandle().ToInt32() ?? 0;
            var result = _deviceManager.Setup(handle);
            // A result of zero or less is reported as a user cancellation and leaves _initialized
            // false, so Initialize can be called again.
            if (result <= 0)
            {
                FireError(
                    PressurePadErrorType.ConfigurationFailed,
                    $"The configuration was cancelled by the user. This must be " +
                        $"completed in order to read pressure data.",
                    null);
                return;
            }

            _device = _deviceManager.GetCurrentDevice();
            _matrixReceiver = new MatrixReceiver(_clockFactory);

            try
            {
                // 100.0 is the desired sampling frequency in Hz; VerifyConfiguration later logs
                // the rate actually granted.
                if (!_matrixReceiver.Connect(_device, 100.0))
                {
                    FireError(
                        PressurePadErrorType.CouldNotConnect,
                        "Could not connect to device.",
                        null);
                    return;
                }
            }
            catch (Exception ex)
            {
                FireError(
                    PressurePadErrorType.ConfigurationFailed,
                    "Device was not properly configured. Can't start measurement.",
                    ex);
                return;
            }

            _initialized = true;
            State = PPDeviceState.Idle;
        }
        catch (Exception e)
        {
            Log.Collect.Error(e);
            FireError(
                PressurePadErrorType.ConfigurationFailed,
                "An error occurred while initializing.", e);
        }
    }

    public override LoadDefinitionFileResult LoadDefinitionFile(
        FileInfo calibrationFile)
    {
        return LoadDefinitionFileResult.NotSupported;
    }

    public override IReadOnlyList<RawPressureSample> Read()
    {
        // When no receiver has been created yet, an empty list is returned.
        if (_matrixReceiver == null)
        {
            return [];
        }

        if (_synchronizer.InvokeRequired)
        {
            // Invoke returns object, so the result of the re-issued Read is cast back.
            var result = _synchronizer.Invoke(Read);
            return (IReadOnlyList<RawPressureSample>)result;
        }

        // The receiver returns an empty array when no new quants arrived and null when reading
        // threw.
        return _matrixReceiver.GetSamples();
    }

    public override IDisposable Start()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException(
                "Call Initialize() successfully first.");
        }

        // These checks run on the calling thread, before the call is re-issued through the
        // synchronizer.
        if (Measuring)
        {
            throw new InvalidOperationException("Already started");
        }

        if (_synchronizer.InvokeRequired)
        {
            return (IDisposable)_synchronizer.Invoke(Start);
        }

        try
        {
            _matrixReceiver.Start();

            Measuring = true;
            State = PPDeviceState.Measuring;
            // The returned handle stops measuring when disposed, but only while still initialized,
            // because Stop throws otherwise; once Dispose has reset _initialized, the handle does
            // nothing.
            return Disposable.Create(() =>
            {
                if (_initialized)
                {
                    Stop();
                }
            });
        }
        catch (Exception e)
        {
            FireError(
                PressurePadErrorType.Unknown,
                $"Error starting measurement.", e);
            State = PPDeviceState.Error;
            // State is set to Error and the exception is rethrown, so the caller sees the failure
            // as well as the error event.
            throw;
        }
    }

    public void Stop()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException(
                "Call Initialize() successfully first.");
        }

        if (Measuring == false)
        {
            return;
        }

        // Unlike Start, Stop is posted with BeginInvoke, so Measuring and State change only after
        // the posted call runs.
        if (_synchronizer.InvokeRequired)
        {
            _synchronizer.BeginInvoke(Stop);
            return;
        }

        try
        {
            _matrixReceiver.Stop();

            Measuring = false;

            // Move state to Idle (from Measuring).
            State = PPDeviceState.Idle;
        }
        catch (Exception e)
        {
            FireError(
                PressurePadErrorType.Unknown,
                $"Error stopping measurement.", e);
            State = PPDeviceState.Error;
        }
    }

    public override void UnloadDefinitionFile()
    {
    }

    #endregion Methods

    #region Properties

    public override PressurePadAddress Address
    {
        // Always the default address; assignments are ignored.
        get => default;
        protected set { }
    }

    public override bool IsDefinitionFileLoaded
    {
        get => false;
        protected set { }
    }

    public override bool IsDefinitionFileSupported => false;

    public override bool IsInitialized => _initialized;

    public override PressurePadIdentifier Identifier { get; }

    public override string Name => "Zebris";

    #endregion Properties
}
