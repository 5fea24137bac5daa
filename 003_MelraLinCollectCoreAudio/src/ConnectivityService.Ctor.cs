using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using DynamicData;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using Vanara.InteropServices;

namespace MelraLin.Collect.CoreAudio;

public sealed partial class ConnectivityService
{
    /// <summary>
    /// How often the device list is read again while endpoint notifications are unavailable.
    /// </summary>
    private static readonly TimeSpan DegradedPollPeriod = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Without a factory the system's device enumerator is used and this service registers for
    /// its endpoint notifications; an enumerator from a factory is only read. When the Windows
    /// Audio service does not exist, the list is read again every <see cref="DegradedPollPeriod"/>
    /// instead. The first list is read on the default scheduler.
    /// </summary>
    internal ConnectivityService(ISchedulers schedulers, Func<Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator>? deviceEnumeratorFactory)
    {
        ArgumentNullException.ThrowIfNull(schedulers);

        _usesRealEndpointNotifications = deviceEnumeratorFactory is null;
        _deviceEnumerator = ComReleaserFactory.Create(deviceEnumeratorFactory?.Invoke()
                                                      ?? (Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator)new Vanara.PInvoke.CoreAudio.MMDeviceEnumerator());
        _devices = new SourceList<AudioDeviceIdentifier>();
        Devices = _devices.AsObservableList();

        if (_usesRealEndpointNotifications)
        {
            try
            {
                _deviceEnumerator.Item.RegisterEndpointNotificationCallback(this);
            }
            catch (COMException exception) when (exception.HResult == HResultServiceDoesNotExist)
            {
                Log.Collect.Warn(exception, "Windows Audio endpoint notification service is unavailable; polling the audio devices instead");
                IsConnectivityDegraded = true;
            }
        }

        if (IsConnectivityDegraded)
        {
            // The polls end with the first tick after Dispose.
            Observable.Timer(TimeSpan.Zero, DegradedPollPeriod, schedulers.Default)
                .TakeWhile(_ => !_isDisposed)
                .Subscribe(_ => OnTimerCallback());
        }
        else
        {
            schedulers.Default.Schedule(OnTimerCallback);
        }
    }
}
