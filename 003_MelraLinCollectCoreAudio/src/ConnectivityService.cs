/*
 * Keeps an observable list of active CoreAudio capture endpoints in a DynamicData SourceList.
 * Endpoint notifications arrive through two sets of callbacks, one using NAudio types and one
 * implementing Vanara's IMMNotificationClient, and both route state changes to OnDeviceAdded and
 * OnDeviceRemoved. An addition is checked against the live device before it enters the list.
 * Update instead enumerates all active capture endpoints and diffs the list to match, and
 * OnTimerCallback logs any failure. Dispose releases the list, unregisters the notification
 * callback unless notifications are off or connectivity is degraded, and then releases the shared
 * enumerator.
 */
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using NAudio.CoreAudioApi;
using System.Runtime.InteropServices;
using Vanara.Extensions;
using Vanara.InteropServices;
using Vanara.PInvoke;
using DeviceState = NAudio.CoreAudioApi.DeviceState;

namespace MelraLin.Collect.CoreAudio;

public sealed partial class ConnectivityService : IHardwareSystemConnectivityService<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress>, IDisposable, Vanara.PInvoke.CoreAudio.IMMNotificationClient
{
    private const AudioDeviceTypeEnum Type = AudioDeviceTypeEnum.CoreAudio;
    /// <summary>
    /// This HRESULT is caught in Dispose so that a stopped endpoint notification service does not
    /// make disposal fail.
    /// </summary>
    private const int HResultServiceDoesNotExist = unchecked((int)0x80070424);

    private readonly ComReleaser<Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator> _deviceEnumerator;
    private readonly bool _usesRealEndpointNotifications;
    private bool _isDisposed;

    private readonly SourceList<AudioDeviceIdentifier> _devices;

    public ConnectivityService(ISchedulers schedulers)
        : this(schedulers, deviceEnumeratorFactory: null)
    {
    }

    internal bool IsConnectivityDegraded { get; }

    public IObservableList<AudioDeviceIdentifier> Devices { get; }

    public AudioDeviceTypeEnum[] Types { get; } = [AudioDeviceTypeEnum.CoreAudio];

    /// <summary>
    /// Walks the endpoints of the given flow and state and returns the first one whose endpoint
    /// GUID property, as text, equals directSoundId ignoring case. It returns null if none matches.
    /// </summary>
    public static MMDevice? GetCoreAudioDeviceForDirectSoundId(string directSoundId, DataFlow dataFlow, DeviceState deviceState = DeviceState.Active)
    {
        var enumerator = new MMDeviceEnumerator();
        var mmDevices = enumerator.EnumerateAudioEndPoints(dataFlow, deviceState);

        foreach (var mmDevice in mmDevices)
        {
            PropertyStoreProperty property = mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_GUID];
            string deviceId = property.Value.ToString();

            if (string.Equals(directSoundId, deviceId, StringComparison.InvariantCultureIgnoreCase))
            {
                return mmDevice;
            }
        }
        
        return null;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // _isDisposed is set in finally, so a throw partway through still marks the object
        // disposed and later calls return at once.
        try
        {
            _devices.Dispose();
            if (_usesRealEndpointNotifications && !IsConnectivityDegraded)
            {
                try
                {
                    _deviceEnumerator.Item.UnregisterEndpointNotificationCallback(this);
                }
                catch (COMException exception) when (exception.HResult == HResultServiceDoesNotExist)
                {
                    Log.Collect.Warn(exception, "Windows Audio endpoint notification service is unavailable; skipping unregistration");
                }
            }
            _deviceEnumerator.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    // NAudio

    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
    {
    }

    /// <summary>
    /// An Active state adds the endpoint, while Unplugged, NotPresent and Disabled remove it. Any
    /// other state is ignored.
    /// </summary>
    public void OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
        Log.Collect.Info($"{deviceId} {newState}");

        switch (newState)
        {
            case DeviceState.Active:
                OnDeviceAdded(deviceId);
                break;
            case DeviceState.Unplugged:
            case DeviceState.NotPresent:
            case DeviceState.Disabled:
                OnDeviceRemoved(deviceId);
                break;
        }
    }

    // Vanara

    public Vanara.PInvoke.HRESULT OnDeviceStateChanged(string pwstrDeviceId, Vanara.PInvoke.CoreAudio.DEVICE_STATE dwNewState)
    {
        try
        {
            // The cast keeps the numeric value, so this switch relies on the Vanara and NAudio
            // state enums sharing their values.
            var state = (DeviceState)dwNewState;
            Log.Collect.Info($"{pwstrDeviceId} {state}");
            
            switch (state)
            {
                case DeviceState.Active:
                    OnDeviceAdded(pwstrDeviceId);
                    break;
                case DeviceState.Unplugged:
                case DeviceState.NotPresent:
                case DeviceState.Disabled:
                    OnDeviceRemoved(pwstrDeviceId);
                    break;
                case DeviceState.All:
                    break;
                // An unknown state throws into the catch below and is only logged.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (Exception exception)
        {
            Log.Collect.Error(exception, $"Error handling device state change for device {pwstrDeviceId}");
        }

        // S_OK is returned even after a failure, so no exception or error code reaches the
        // notifying caller.
        return HRESULT.S_OK;
    }

    /// <summary>
    /// Both state-change callbacks also call this on Active. The device is looked up again, so
    /// render endpoints and devices that are no longer active are skipped. COM failures are logged
    /// as warnings and any other failure as an error.
    /// </summary>
    public Vanara.PInvoke.HRESULT OnDeviceAdded(string deviceId)
    {
        try
        {
            // Only add active capture endpoints.
            if (IsActiveCaptureDevice(deviceId))
            {
                AddDeviceToList(deviceId);
            }
        }
        catch (COMException exception)
        {
            Log.Collect.Warn(exception, "Failed to add audio device. The device is unavailable or inaccessible");
        }
        catch (Exception exception)
        {
            Log.Collect.Error(exception, "Failed to add audio device");
        }

        return HRESULT.S_OK;
    }

    // Helper method to determine if a device is an active capture endpoint
    private static bool IsActiveCaptureDevice(string deviceId)
    {
        using ComReleaser<Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator> deviceEnumerator = ComReleaserFactory.Create((Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator)new Vanara.PInvoke.CoreAudio.MMDeviceEnumerator());
        // Each call creates its own enumerator, which the using declaration releases when the
        // method returns.
        Vanara.PInvoke.CoreAudio.IMMDevice? mmDevice = deviceEnumerator.Item.GetDevice(deviceId);
        if (mmDevice == null)
        {
            return false;
        }

        // The state is treated as a bit mask, and only the active bit is tested.
        if (((int)mmDevice.GetState() & (int)Vanara.PInvoke.CoreAudio.DEVICE_STATE.DEVICE_STATE_ACTIVE) == 0)
        {
            return false;
        }

        // The data flow is read through IMMEndpoint, so the device is queried for that interface,
        // and any nonzero HRESULT counts as failure.
        var hr = mmDevice.QueryInterface(typeof(Vanara.PInvoke.CoreAudio.IMMEndpoint).GUID, out var endpointObj);
        if (hr != 0 || endpointObj is not Vanara.PInvoke.CoreAudio.IMMEndpoint endpoint)
        {
            Log.Collect.Warn($"Failed to query IMMEndpoint interface. HRESULT: {hr}");
            return false;
        }

        try
        {
            return endpoint.GetDataFlow() == Vanara.PInvoke.CoreAudio.EDataFlow.eCapture;
        }
        finally
        {
            // The endpoint wrapper is released even if GetDataFlow throws.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(endpoint);
        }
    }

    // Helper method to add device to the device list
    private void AddDeviceToList(string deviceId)
    {
        _devices.Edit(l =>
        {
            // AddIfNotExists prevents duplicates when the same endpoint is reported active more
            // than once.
            l.AddIfNotExists([ToIdentifier(AudioDeviceTypeEnum.CoreAudio, deviceId)]);
        });
    }

    /// <summary>
    /// Removal builds the identifier from the ID alone and queries no device, so it does not depend
    /// on the endpoint still being reachable.
    /// </summary>
    public Vanara.PInvoke.HRESULT OnDeviceRemoved(string deviceId)
    {
        _devices.Remove(ToIdentifier(AudioDeviceTypeEnum.CoreAudio, deviceId));
        return HRESULT.S_OK;
    }

    /// <summary>
    /// Default-device and property-value changes are acknowledged and ignored, both here and in the
    /// NAudio-style overloads.
    /// </summary>
    public Vanara.PInvoke.HRESULT OnDefaultDeviceChanged(Vanara.PInvoke.CoreAudio.EDataFlow flow, Vanara.PInvoke.CoreAudio.ERole role, string pwstrDefaultDeviceId)
    {
        return HRESULT.S_OK;
    }

    public void OnPropertyValueChanged(string deviceId, PropertyKey key)
    {
    }

    public Vanara.PInvoke.HRESULT OnPropertyValueChanged(string pwstrDeviceId, Vanara.PInvoke.Ole32.PROPERTYKEY key)
    {
        return HRESULT.S_OK;
    }

    // end Vanara

    public AudioDeviceAddress? TryGetAddress(AudioDeviceIdentifier identifier)
    {
        // No address is derived for CoreAudio endpoints.
        return null;
    }
    
    /// <summary>
    /// Builds a full snapshot of active capture endpoints with its own enumerator. EditDiff then
    /// adds and removes items so the list equals that snapshot. A null collection leaves the list
    /// unchanged, and a failing Item call throws out of the method.
    /// </summary>
    private void Update()
    {
        var devices = new List<AudioDeviceIdentifier>();

        using (var deviceEnumerator = ComReleaserFactory.Create((Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator)new Vanara.PInvoke.CoreAudio.MMDeviceEnumerator()))
        {
            var collectionPtr = deviceEnumerator.Item.EnumAudioEndpoints(Vanara.PInvoke.CoreAudio.EDataFlow.eCapture, Vanara.PInvoke.CoreAudio.DEVICE_STATE.DEVICE_STATE_ACTIVE);
            if (collectionPtr == null)
            {
                return;
            }

            var count = collectionPtr.GetCount();
            for (uint i = 0; i < count; i++)
            {
                var hr = collectionPtr.Item(i, out var mmDevice);
                hr.ThrowIfFailed();
                // The ID handle is disposed at the end of each iteration, after its text has been
                // copied.
                using var deviceId = mmDevice?.GetId();
                var id = deviceId?.ToString();
                if (id is not null)
                {
                    devices.Add(ToIdentifier(AudioDeviceTypeEnum.CoreAudio, id));
                }
            }

            _devices.EditDiff(devices);
        }
    }

    private AudioDeviceIdentifier ToIdentifier(AudioDeviceTypeEnum deviceType, string deviceID)
    {
        return new AudioDeviceIdentifier(deviceID, deviceType);
    }

    /// <summary>
    /// Catches everything, so a failed refresh is logged and does not escape the caller.
    /// </summary>
    private void OnTimerCallback()
    {
        try
        {
            Update();
        }
        catch (Exception exception)
        {
            Log.General.Error(exception, "Failed to update audio devices list.");
        }
    }
}
