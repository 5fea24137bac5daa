/*
 * Wraps a mobile camera as a model video device. IsConnected comes from polling the device state
 * every 500 ms and changes only when the state actually flips. IsEnabled mirrors the video
 * source's own flag and writes straight through to it. An error in either stream is logged and
 * ends that stream, so the property keeps its last value. Dispose releases both property helpers
 * and the subscription group before the base device, and equality and hashing go only by
 * VideoSource.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Video.MobileCamera;
using MelraLin.Video.MobileCamera.Models;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Collect.Video;

public sealed class VideoDeviceModelDeviceMobileCamera : VideoDeviceMobileCamera, IVideoDeviceModelDevice
{
    private readonly MobileDevice _device;
    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;
    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;
    private readonly DisposableGroup _subscriptions = new();
    private bool _isDisposed;


    public VideoDeviceModelDeviceMobileCamera(
        MobileDevice device,
        HwSystem hwSystem,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulers) : base(device, hwSystem, clockFactory, schedulers)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));

        // The state is polled, not observed, so a change shows up within one 500 ms tick.
        // DistinctUntilChanged drops repeats, so the samples Connected, Connected, Disconnected
        // raise only true and then false.
        _isConnectedProp = Observable
            .Interval(TimeSpan.FromMilliseconds(500))
            .Select(_ => _device.State == MobileDeviceState.Connected)
            .DistinctUntilChanged()
            .Catch((Exception e) =>
            {
                Log.Model.Error(e, "Error when determining whether the mobile device is connected or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.IsConnected);

        _isEnabledProp = VideoSource
            .WhenAnyValue(v => v.IsEnabled)
            .Catch((Exception e) =>
            {
                Log.Model.Error(e, "Error when determining whether the mobile device is enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.IsEnabled);
    }

    #region IVideoDeviceModelDevice

    public DeviceType DeviceType => DeviceType.MobileCamera;

    public string DeviceTypeName => "Mobile Camera";

    public bool IsDisposed => _isDisposed;

    public bool IsConnected => _isConnectedProp.Value;

    public bool IsEnabled
    {
        get => _isEnabledProp.Value
            ;
        // Setting writes to VideoSource; the getter shows the new value only once WhenAnyValue
        // pushes it into _isEnabledProp.
        set => VideoSource.IsEnabled = value;
    }

    public override void Dispose()
    {
        // Makes any later call a no-op, so the helpers and the base device are released just once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _isConnectedProp.Dispose();
            _isEnabledProp.Dispose();

            _subscriptions.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
    #endregion

    #region IEquatable<IVideoDeviceModelDevice>
    /// <summary>
    /// The cast sends the call to the IVideoDevice overload instead of back into this method.
    /// </summary>
    public bool Equals(IVideoDeviceModelDevice? other) => Equals((IVideoDevice?)other);

    /// <summary>
    /// Any model wrapping an equal VideoSource counts as equal, whatever its concrete type.
    /// </summary>
    public bool Equals(IDataDeviceModel? other)
        => other is IVideoDeviceModelDevice other2 && Equals(VideoSource, other2.VideoSource)
        ;

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Unlike the interface overloads, this one also requires the other object to be a
        // VideoDeviceModelDeviceMobileCamera.
        return obj is VideoDeviceModelDeviceMobileCamera other && Equals(VideoSource, other.VideoSource);
    }

    /// <summary>
    /// Hashes the same VideoSource that equality compares, so equal devices get equal hash codes.
    /// </summary>
    public override int GetHashCode() => VideoSource.GetHashCode();
    #endregion
}
