/*
 * Specializes the shared streamer-based connectivity model for audio devices. It hands the given
 * hardware systems to the base class and owns a group of subscriptions that is released on
 * disposal.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Collect.Audio;

/// <summary>
/// Normalized audio device connectivity and streamer factory.
/// </summary>
public sealed class AudioDeviceConnectivityModel :
    DeviceConnectivityStreamerBaseModel<AudioDeviceTypeEnum,
        AudioDeviceIdentifier,
        AudioDeviceAddress,
        IAudioDeviceStreamer>,
    IAudioDeviceConnectivityModel
{
    readonly DisposableGroup _subs;

    bool _isDisposed;

    public AudioDeviceConnectivityModel(IHardwareSystem<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress>[] hardwareSystems)
        : base(hardwareSystems)
    {
        _subs = new DisposableGroup();
    }

    public override void Dispose()
    {
        if (_isDisposed) return;

        // The flag turns repeated Dispose calls into no-ops. The finally block makes sure the base
        // model is disposed and the flag is set even if releasing the subscription group throws.
        try
        {
            _subs.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
