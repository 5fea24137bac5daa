/*
 * Keeps an audio device as a persistable string id, turns it back into an AudioDeviceIdentifier by
 * implicit conversion, and compares itself with identifiers through that string form.
 */
namespace MotionCatalyst.Settings.Hardware;

using MelraLin.Collect.Core.Audio;
using System;

public sealed class AudioDeviceSettings : IEquatable<AudioDeviceIdentifier>
{
    public AudioDeviceSettings()
    {
    }

    public AudioDeviceSettings(AudioDeviceIdentifier id) 
        : this()
    {
        this.Id = id.ToStringId()!;
    }

    public string? Id { get; set; }

    public static implicit operator AudioDeviceIdentifier?(AudioDeviceSettings fpSettings)
    {
        return AudioDeviceIdentifier.FromStringId(fpSettings.Id);
    }

    public bool Equals(AudioDeviceIdentifier? other)
    {
        if (other == null)
        {
            return false;
        }

        // Equality is by string id, so a settings object whose Id is null never equals an
        // identifier.
        return other.ToStringId().Equals(Id);
    }
}
