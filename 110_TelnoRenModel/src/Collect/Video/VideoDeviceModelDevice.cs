using System.Reactive.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using DeviceType = MelraLin.Collect.Core.DeviceType;

namespace TelnoRen.Model.Collect.Video;

/// <summary>
/// A camera as the device models list it: the collect-level video device of one video source,
/// with the connected and enabled flags taken from that source. Enabling or disabling the device
/// switches the source's own IsEnabled, which the video capture settings keep.
/// </summary>
public sealed class VideoDeviceModelDevice : VideoDevice, IVideoDeviceModelDevice
{
    private readonly DisposableGroup _subscriptions = new();
    private bool _isDisposed;

    public VideoDeviceModelDevice(
        VideoSource videoSource,
        IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> streamerFactory,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulers) : base(videoSource, streamerFactory, clockFactory, schedulers)
    {
        // The flags are read straight from the source; only the change notifications are passed
        // on, so a filter that refreshes on them sees the new value at once.
        _subscriptions.Add(VideoSource.WhenAnyValue(v => v.IsConnected).Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsConnected))));
        _subscriptions.Add(VideoSource.WhenAnyValue(v => v.IsEnabled).Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsEnabled))));
    }

    #region IVideoDeviceModelDevice

    public DeviceType DeviceType => DeviceType.VideoCapture;

    public string DeviceTypeName => DeviceType.GetStringValue();

    public bool IsConnected => VideoSource.IsConnected;

    public bool IsEnabled
    {
        get => VideoSource.IsEnabled;
        set => VideoSource.IsEnabled = value;
    }

    public override void Dispose()
    {
        // Repeated Dispose calls return early, so the base is disposed only once.
        if (_isDisposed)
        {
            return;
        }

        try
        {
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
    // Equal when both wrap the same video source, as the base's Equals(object) and GetHashCode.
    public bool Equals(IVideoDeviceModelDevice other) => Equals((IVideoDevice)other);

    public bool Equals(IDataDeviceModel other)
        => other is IVideoDeviceModelDevice other2 && Equals(VideoSource, other2.VideoSource);
    #endregion
}
