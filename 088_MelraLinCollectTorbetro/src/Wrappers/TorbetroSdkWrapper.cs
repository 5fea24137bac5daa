using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TelroDex;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Torbetro.Extensions;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.DeviceManagement.DeviceClasses;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Logging;
using Polly;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using DeviceInfo = TelroDex.DeviceInfo;
using UsbDeviceInfo = MelraLin.Win32.SystemEnvironment.DeviceInfo;
using Lock = System.Threading.Lock;

namespace MelraLin.Collect.Torbetro.Wrappers;

/// <summary>
/// Owns one TorbetroDevice and serializes SDK access by locking on it; the SDK raises status and sort
/// events on its own worker thread.
/// </summary>
public sealed class TorbetroSdkWrapper : IDisposable
{
    private readonly TorbetroDevice _device;

    /// <summary>
    /// Keyed by Device value equality (serial, channel names, sampling frequency), so entries for
    /// plates that are no longer present stay until a sort reuses the same key.
    /// </summary>
    private readonly Dictionary<Device, DeviceInfoCache> _deviceInfoCached = new();

    // Accessed only under the _device lock; HandleDeviceSort clears and refills it under that lock from the
    // Torbetro worker thread. Start resolves its Device and DeviceInfoCache from this under the lock.
    private readonly Dictionary<ForcePlateIdentifier, Device> _mapIdentifierToDevice = new();

    /// <summary>
    /// The same device/cache resolution as _mapIdentifierToDevice/_deviceInfoCached, but replaced
    /// wholesale and read without any lock so the hot data-processing path never contends with device
    /// sort/redetect. Every access resolves against a layout generation.
    /// </summary>
    private volatile Dictionary<ForcePlateIdentifier, DeviceInfoCache> _currentCacheByIdentifier = new();
    /// <summary>
    /// Raw SDK device infos; kept in step with the SDK by EditDiff so that unchanged plates keep
    /// their existing Device wrappers.
    /// </summary>
    private readonly SourceList<DeviceInfo> _devicesList = new();

    private readonly IObservableList<Device> _devicesWrapperList;
    private readonly DisposableGroup _disposables = new();

    /// <summary>
    /// Tags delivered data with the device layout it was resolved against. A data event in flight keeps
    /// reading the pre-sort cache until the worker applies the new one, so a payload is projected only when
    /// its tag still matches the current generation — otherwise it is discarded as skipped.
    /// </summary>
    private long _layoutGeneration;

    internal static readonly TimeSpan RedetectDelayAfterAdd = 5.s();

    public TorbetroSdkWrapper(
        string logDirectory,
        IWindowsDeviceModel windowsDeviceModel,
        ISchedulers schedulers,
        IPrecisionClockFactory clockFactory)
    {
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);

        // Each DeviceInfo gets its own Device wrapper, and DisposeMany disposes that wrapper when
        // the info leaves the list.
        _devicesWrapperList = _devicesList.Connect()
            .Transform(v => new Device(v))
            .DisposeMany()
            .AsObservableList();

        TorbetroDevice.SetDeviceLogDirectory(logDirectory);

        _device = new TorbetroDevice
        {
            AutoZeroing = false
        };

        // Handlers are attached under the same lock that every later SDK call takes, so no event
        // races with setup.
        lock (_device)
        {
            _device.OnStatus += HandleDeviceStatus;
            _device.OnDeviceSort += HandleDeviceSort;
        }

        // Startup runs off the constructor thread and is retried only on TimeoutException, waiting
        // 100 ms, 500 ms and then 5 s, which gives four attempts in all.
        Task.Run(() => Policy
            .Handle<TimeoutException>()
            .WaitAndRetry([100.ms(), 500.ms(), 5.s()])
            .Execute(() => StartDevice(_device)))
            .ForgetAsync();

        _dataStreamControl = new DataStreamControl
        {
            syncPinMode = DataStreamControl.SyncPinMode.OFF,
            auxPinMode = DataStreamControl.AuxPinMode.OUTPUT,
            internalClockSource = 0,
            internalClockFrequency = 1000,
            deviceFilterBitmask = 0
        };

        // The emptiness check reads the SDK-backed list, so the startup redetect only fires when
        // the SDK reported no plates.
        _disposables.Add(SubscribeRedetectOnUsbChange(
            windowsDeviceModel.CreateDeviceChangeSet(DeviceInterfaceClasses.UsbDevice, FilterDevice),
            schedulers.Default,
            () => _device.RedetectConnectedDevices(),
            () => _devicesList.Count == 0));

        // Acquisition reads the generation through a volatile read, so frames are tagged with the
        // layout the sort handler last published.
        _acquisition = new Acquisition(
            _device,
            clockFactory,
            () => Volatile.Read(ref _layoutGeneration));
    }

    /// <summary>
    /// Reacts to USB changes for this ForcePlate SDK. The device watcher replays existing USB devices as adds
    /// when subscribed; skipping that replay avoids one spurious redetect at startup. When a real device is
    /// added, redetect shortly afterward in case the SDK did not enumerate it on the connect event.
    /// </summary>
    /// <remarks>
    /// Virtual USB COM ports may appear and disappear even when plates are plugged in continuously, so
    /// removals also trigger a redetect. If the SDK has no devices while USB still indicates a Torbetro port
    /// at startup, call RedetectConnectedDevices.
    /// </remarks>
    internal static IDisposable SubscribeRedetectOnUsbChange(
        IObservable<IChangeSet<UsbDeviceInfo>> usbDeviceChanges,
        IScheduler scheduler,
        Action redetect,
        Func<bool> sdkFoundNoPlates)
    {
        // SerialDisposable keeps at most one pending startup check; disposing the result cancels
        // it.
        var startupCheck = new SerialDisposable();
        var subscription = SkipReplayOnSubscribe(
                usbDeviceChanges,
                replay =>
                {
                    // A replay with no adds means no USB port was present at subscribe time, so no
                    // startup check is needed.
                    if (replay.Adds <= 0)
                        return;

                    // Runs once, 5 s after subscribe, giving the SDK time to enumerate before
                    // falling back to an explicit redetect.
                    startupCheck.Disposable = scheduler.Schedule(
                        RedetectDelayAfterAdd,
                        () =>
                        {
                            if (sdkFoundNoPlates())
                                redetect();
                        });
                })
            .ObserveOn(scheduler)
            .OnItemRemoved(_ => redetect(), false)
            .Delay(RedetectDelayAfterAdd, scheduler)
            .OnItemAdded(_ => redetect())
            .Subscribe();

        // Both the live subscription and any pending startup check are released together.
        return new CompositeDisposable(subscription, startupCheck);
    }

    /// <summary>
    /// Skips all items delivered synchronously at subscribe time, invoking the callback for each skipped item.
    /// </summary>
    internal static IObservable<T> SkipReplayOnSubscribe<T>(IObservable<T> source, Action<T> onReplay) =>
        Observable.Create<T>(observer =>
        {
            // Replay is detected by timing: anything the source emits before Subscribe returns
            // counts as replay.
            var isSubscribing = true;
            var subscription = source.Subscribe(
                value =>
                {
                    if (!Volatile.Read(ref isSubscribing))
                        observer.OnNext(value);
                    else
                        onReplay(value);
                },
                observer.OnError,
                observer.OnCompleted);
            // Cleared only after Subscribe returns, so later items from any thread pass through.
            Volatile.Write(ref isSubscribing, false);

            return subscription;
        });

    public IObservableList<Device> Devices => _devicesWrapperList;

    public void Dispose()
    {
        // Teardown runs under the SDK lock so that it cannot interleave with a sort or status
        // handler.
        lock (_device)
        {
            // USB watching and acquisition stop before the SDK does, so no redetect or clock call
            // reaches a stopped device.
            _disposables.Dispose();
            _acquisition.Dispose();
            _device.Stop();
            _device.OnStatus -= HandleDeviceStatus;
            _device.OnDeviceSort -= HandleDeviceSort;
            _device.Dispose();
            _devicesWrapperList.Dispose();
            _devicesList.Dispose();
        }
    }

    /// <summary>
    /// Delivers the requested channels for one device. The hardware stream is shared and only runs
    /// while at least one identifier is subscribed. This layer also serializes the TorbetroDevice SDK access.
    /// </summary>
    public IObservable<DataEventForDevice> Start(ForcePlateIdentifier identifier, string[] desiredChannelLayout)
    {
        // Throws ArgumentException when the identifier or its cache is unknown, for example before
        // the first sort.
        var (device, deviceInfoCache, channelLayout) = ResolveLayout();

        // Every plate shares one acquisition clock, so a plate at any other rate cannot be
        // streamed.
        if (device.SamplingFreq != _acquisition.SamplingFreq)
            throw new InvalidOperationException("Device SamplingFreq is not as expected")
                .AddData(device.SamplingFreq, "deviceInfo.SamplingFreq")
                .AddData(_acquisition.SamplingFreq, "_acquisition.SamplingFreq");

        // An identity layout is null, and then the channel count comes from the requested names.
        var channelCount = channelLayout?.Length ?? desiredChannelLayout.Length;

        return ProjectToDevice(GetSharedDataStream(), ResolveCache, channelLayout, channelCount);

        // Looked up on every frame from the lock-free map, so a later sort is seen without calling
        // Start again.
        DeviceInfoCache? ResolveCache() =>
            _currentCacheByIdentifier.TryGetValue(identifier, out var liveCache) ? liveCache : null;

        // Resolved once at Start: the returned observable snapshots the channel layout, so the same
        // observable subscribed again reports the same channels. Plugging a device in or out later requires
        // starting a new observable (which re-resolves) rather than re-subscribing the old one.
        (Device device, DeviceInfoCache deviceInfoCache, int[]? channelLayout) ResolveLayout()
        {
            Device device;
            DeviceInfoCache deviceInfoCache;
            lock (_device)
            {
                if (!_mapIdentifierToDevice.TryGetValue(identifier, out device!))
                    throw new ArgumentException("Could not find device", nameof(identifier)).AddData(identifier, nameof(identifier));

                // _deviceInfoCached is rebuilt under this same lock, together with _mapIdentifierToDevice.
                if (!_deviceInfoCached.TryGetValue(device, out deviceInfoCache!))
                    throw new ArgumentException("Could not find device index", nameof(identifier)).AddData(identifier, nameof(identifier));
            }

            // GetChannelIndex throws when a requested name is missing, so Start fails fast rather
            // than skipping frames.
            var layout = desiredChannelLayout.Select(i => GetChannelIndex(deviceInfoCache, i)).ToArray();
            var identityLayout = true;
            // Requesting exactly the leading channels in order allows a plain Array.Copy; for
            // example ["Fx","Fy"] on a device listing Fx, Fy, Fz gives [0,1] and so null.
            for (var i = 0; i < layout.Length; i++)
            {
                if (layout[i] != i)
                {
                    identityLayout = false;
                    break;
                }
            }

            return (device, deviceInfoCache, identityLayout ? null : layout);
        }
    }

    /// <summary>
    /// Projects shared per-device data frames to one identifier's channels, tolerant of device layout churn.
    /// The layout is re-resolved at delivery time from the cache the sort path last published: the device
    /// index, the layout generation and the channels the frame must hold are all checked together, so a data
    /// event never indexes a frame that disagrees with the cache it was read with. A frame tagged with a
    /// different layout generation than the current cache is dropped outright. Every rejection is counted and
    /// logged (the first occurrence, then periodically) so skipped frames are never silent.
    /// </summary>
    internal static IObservable<DataEventForDevice> ProjectToDevice(
        IObservable<(float[][] Data, TimeSpan FrameTime, long LayoutGeneration)> source,
        Func<DeviceInfoCache?> resolveCache,
        int[]? channelLayout,
        int channelCount)
    {
        // The counter is shared by every subscription to this observable, which is why it is
        // incremented atomically.
        long skippedFrames = 0;

        return source
            .Select(v =>
            {
                var cache = resolveCache();
                float[]? sourceData;
                // All checks are made against one cache read, so the index, bounds and generation
                // agree with each other.
                if (cache is { } c && c.DeviceIndex >= 0 && c.DeviceIndex < v.Data.Length && c.LayoutGeneration == v.LayoutGeneration)
                    sourceData = v.Data[c.DeviceIndex];
                else
                    sourceData = null;

                var delivered = sourceData != null && FitsChannels(sourceData, channelLayout, channelCount);
                if (!delivered)
                {
                    var skipped = Interlocked.Increment(ref skippedFrames);
                    // Logs on the 1st skip and then every 10,000th, so a persistent mismatch
                    // cannot flood the log.
                    if (skipped == 1 || skipped % 10_000 == 0)
                    {
                        var cacheDescription = cache is { } cachedCache
                            ? $"DeviceIndex {cachedCache.DeviceIndex}, cache FrameLength {cachedCache.FrameLength}, cache generation {cachedCache.LayoutGeneration}"
                            : "no device cache";
                        var fits = sourceData == null ? "not checked" : delivered.ToString();
                        Log.Collect.Warn($"Skipped Torbetro force frame: {cacheDescription}, frame length {v.Data.Length}, frame generation {v.LayoutGeneration}, channels fit: {fits}; total skipped: {skipped}");
                    }

                    return (DataEventForDevice?)null;
                }

                var channels = new float[channelCount];
                if (channelLayout != null)
                {
                    for (var i = 0; i < channelLayout.Length; i++)
                        channels[i] = sourceData![channelLayout[i]];
                }
                else
                    Array.Copy(sourceData!, channels, channels.Length);

                return (DataEventForDevice?)new DataEventForDevice(channels, v.FrameTime);
            })
            .Where(e => e.HasValue)
            .Select(e => e!.Value);
    }

    /// <summary>
    /// With no layout the frame only needs enough leading channels; with a layout every source
    /// index must be in range.
    /// </summary>
    private static bool FitsChannels(float[] sourceData, int[]? channelLayout, int channelCount)
    {
        if (channelLayout == null)
            return sourceData.Length >= channelCount;

        foreach (var source in channelLayout)
        {
            if (source < 0 || source >= sourceData.Length)
                return false;
        }

        return true;
    }

    private readonly Acquisition _acquisition;
    private readonly Lock _sharedDataStreamLock = new();
    private readonly DataStreamControl _dataStreamControl;
    private IObservable<(float[][] Data, TimeSpan FrameTime, long LayoutGeneration)>? _sharedDataStream;

    #region private instance methods

    private IObservable<(float[][] Data, TimeSpan FrameTime, long LayoutGeneration)> GetSharedDataStream()
    {
        lock (_sharedDataStreamLock)
        {
            // Created once and shared: RefCount starts the hardware for the first subscriber and
            // stops it after the last one leaves.
            return _sharedDataStream ??= Observable
                .Using(
                    () =>
                    {
                        // Start the shared prerequisites before the acquisition hook so a failure on any
                        // step releases the previous ones.
                        _acquisition.EnsureClockStarted();
                        // If starting the stream fails, the clock started just before is stopped
                        // again, so no step is left half-started.
                        try
                        {
                            lock (_device)
                                _device.StartDataStream(_dataStreamControl);
                            Log.Collect.Trace("Started data stream (first subscriber)");
                        }
                        catch
                        {
                            _acquisition.StopClock();
                            throw;
                        }

                        return Disposable.Create(() =>
                        {
                            Log.Collect.Trace("Last subscriber disconnected, stopping data stream");
                            // The clock is stopped even when StopDataStream throws.
                            try
                            {
                                lock (_device)
                                    _device.StopDataStream();
                            }
                            finally
                            {
                                _acquisition.StopClock();
                            }
                        });
                    },
                    _ => _acquisition.DataWithTimeObs)
                .Publish()
                .RefCount();
        }
    }

    /// <summary>
    /// Only USB ports whose friendly name matches this text, ignoring case, count as plate
    /// adapters.
    /// </summary>
    private static bool FilterDevice(UsbDeviceInfo deviceInfo) => deviceInfo.FriendlyNameOrDescription.Equals("USB Serial Converter", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Blocks until the SDK reports either of its two terminal startup statuses, and times out
    /// after 10 s so the retry policy can try again.
    /// </summary>
    private static void StartDevice(TorbetroDevice device)
    {
        using var statusUpdated = new ManualResetEvent(false);

        // A local handler on the same event; it only signals the wait, while the instance handler
        // does the list update.
        void HandleDeviceStatus(StatusErrors status)
        {
            if (status == StatusErrors.NO_DEVICES_CONNECTED || status == StatusErrors.UNEXPECTED_DATA_PACKET_SIZE)
                statusUpdated.Set();
        }

        try
        {
            device.OnStatus += HandleDeviceStatus;
            device.Start();

            if (!statusUpdated.WaitOne(TimeSpan.FromSeconds(10)))
            {
                device.Stop();
                throw new TimeoutException("Can't start TorbetroDevice. Timed out waiting for Torbetro to update its status.");
            }
        }
        finally
        {
            // Detached on every path, including a timeout, so retries do not stack handlers.
            device.OnStatus -= HandleDeviceStatus;
        }
    }

    private Device[] DevicesToList(DeviceList devicesList)
    {
        var devices = new Device[devicesList.Count];

        for (var i = 0; i < devicesList.Count; i++)
            devices[i] = new Device(devicesList[i]);

        return devices;
    }

    private int GetChannelIndex(DeviceInfoCache deviceInfoCache, string channelName)
    {
        for (var i = 0; i < deviceInfoCache.ChannelNames.Length; i++)
        {
            if (deviceInfoCache.ChannelNames[i].Equals(channelName, StringComparison.InvariantCultureIgnoreCase))
                return i;
        }

        throw new ArgumentException("Could not find device index", nameof(deviceInfoCache)).AddData(deviceInfoCache, nameof(deviceInfoCache));
    }

    /// <summary>
    /// orderArray[i] is taken as the frame slot of the i-th listed device.
    /// </summary>
    private void HandleDeviceSort(DeviceList pInfos, ref int[] orderArray)
    {
        ArgumentNullException.ThrowIfNull(pInfos);

        // Both locked maps are rebuilt before the new generation is published, so Start never sees
        // a half-built map.
        lock (_device)
        {
            _mapIdentifierToDevice.Clear();
            var devices = DevicesToList(pInfos);

            var newMap = new Dictionary<ForcePlateIdentifier, DeviceInfoCache>();
            var newGeneration = Volatile.Read(ref _layoutGeneration) + 1;

            for (var i = 0; i < devices.Length; i++)
            {
                var device = devices[i];
                _mapIdentifierToDevice.Add(device.ToIdentifier(), device);

                var deviceIndex = orderArray[i];
                // FrameLength is the device count, which is the length of the outer frame array.
                var cache = new DeviceInfoCache(deviceIndex, device.ChannelNames, devices.Length, newGeneration);
                _deviceInfoCached[device] = cache;
                newMap[device.ToIdentifier()] = cache;
            }

            // Swapping the map before bumping the generation lets in-flight frames that carry the
            // old generation be rejected.
            _currentCacheByIdentifier = newMap;
            Volatile.Write(ref _layoutGeneration, newGeneration);
            _devicesList.EditDiff(pInfos.Cast<DeviceInfo>(), Device.EqualityComparerDeviceInfo);
        }
    }

    private void HandleDeviceStatus(StatusErrors statusCode)
    {
        switch (statusCode)
        {
            case StatusErrors.NO_DEVICES_CONNECTED:
            case StatusErrors.UNEXPECTED_DATA_PACKET_SIZE:
                // These two statuses signal the end of enumeration, so the device list is resynced
                // from the SDK.
                lock (_device)
                    _devicesList.EditDiff(_device.Devices.Cast<DeviceInfo>(), Device.EqualityComparerDeviceInfo);

                Log.Collect.Info($"Status code: {statusCode}");
                break;
            case StatusErrors.UNPLUGGED_ADAPTER:
            case StatusErrors.UNPLUGGED_PLATFORM:
                Log.Collect.Warn($"Status code: {statusCode}");
                break;
            case StatusErrors.CHANNEL_FAILURE:
            case StatusErrors.NO_ERROR:
                break;
            default:
                Log.Collect.Info($"Status code: {statusCode}");
                break;
        }
    }

    #endregion

    /// <summary>
    /// One device's slot and channel names in the frame, valid only for frames that carry the same
    /// LayoutGeneration.
    /// </summary>
    public readonly struct DeviceInfoCache : IEquatable<DeviceInfoCache>
    {
        public int DeviceIndex { get; }
        public string[] ChannelNames { get; }
        public int FrameLength { get; }
        public long LayoutGeneration { get; }

        public DeviceInfoCache(int deviceIndex, string[] channelNames, int frameLength, long layoutGeneration)
        {
            DeviceIndex = deviceIndex;
            ChannelNames = channelNames;
            FrameLength = frameLength;
            LayoutGeneration = layoutGeneration;
        }

        public bool Equals(DeviceInfoCache other)
        {
            return DeviceIndex == other.DeviceIndex &&
                   FrameLength == other.FrameLength &&
                   LayoutGeneration == other.LayoutGeneration &&
                   Equals(ChannelNames, other.ChannelNames);
        }

        public override bool Equals(object? obj)
        {
            return obj is DeviceInfoCache other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var h = DeviceIndex;
                h = (h * 397) ^ FrameLength;
                h = (h * 397) ^ LayoutGeneration.GetHashCode();
                h = (h * 397) ^ (ChannelNames != null ? ChannelNames.GetHashCode() : 0);
                return h;
            }
        }
    }
}
