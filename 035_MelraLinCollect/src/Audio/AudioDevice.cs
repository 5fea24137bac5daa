/*
 * Wraps an audio device identifier together with the streamer that the connectivity model creates
 * for it, so a device object only exists once a streamer is available. The constructor asks the
 * model for a streamer and throws DeviceUnavailableException when none comes back. Name is read
 * from that streamer. Disposing the device disposes the streamer and the error subject.
 */
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;

namespace MelraLin.Collect.Audio;

/// <summary>
/// Audio device DTO, enriched with the platform-created audio streamer
/// </summary>
public sealed class AudioDevice :
    IAudioDevice
{
    /// <summary>
    /// Starts with an empty string, so each subscriber to Error receives that value as soon as it
    /// subscribes.
    /// </summary>
    readonly BehaviorSubject<string> _error = new(string.Empty);

    /// <summary>
    /// Initializes a new instance of the <see cref="AudioDevice" /> class.
    /// </summary>
    public AudioDevice(AudioDeviceIdentifier          identifier,
                       IAudioDeviceConnectivityModel deviceConnectivityModel)
    {
        ArgumentNullException.ThrowIfNull(identifier);

        Identifier = identifier;

        IAudioDeviceStreamer? streamer = deviceConnectivityModel.TryCreateStreamer(identifier);

        Streamer = streamer
                   ?? throw new
                       DeviceUnavailableException($"No streamer could be created for {identifier}.");
    }

    public AudioDeviceAddress Address { get; set; }

    public IObservable<string> Error => _error;

    public AudioDeviceIdentifier Identifier { get; set; }

    public string Name => Streamer.Name;

    public IAudioDeviceStreamer Streamer { get; }

    public void Dispose()
    {
        Streamer?.Dispose();
        _error?.Dispose();
    }

    /// <summary>
    /// Compares only the identifier, whereas the IAudioDevice overload also requires the addresses
    /// to match.
    /// </summary>
    public bool Equals(AudioDeviceIdentifier other) { return Identifier.Equals(other); }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj)) return true;

        return obj is IAudioDevice other && Equals(other);
    }

    /// <summary>
    /// Two devices are equal only when both Address and Identifier match, which is consistent with
    /// GetHashCode combining the same two values.
    /// </summary>
    public bool Equals(IAudioDevice? other)
    {
        if (other is not null)
            return Address.Equals(other.Address) && Equals(Identifier, other.Identifier);

        return false;
    }

    public override int GetHashCode() { return HashCode.Combine(Address, Identifier); }
}
