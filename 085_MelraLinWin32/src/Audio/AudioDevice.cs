using System;

namespace MelraLin.Win32.Audio;

/// <summary>
/// An audio capture device of the system, known by its device ID and its display name. Two devices
/// with the same ID are the same device, and a device also equals its ID string, so a device ID kept
/// in the settings finds the device in a list read again.
/// </summary>
public class AudioDevice : IEquatable<AudioDevice>, IEquatable<string>
{
    /// <summary>
    /// For the XML serializer: the hardware settings file stores the chosen device.
    /// </summary>
    public AudioDevice()
    {
    }

    public AudioDevice(string id, string name)
    {
        ID = id;
        Name = name;
    }

    public string ID { get; set; }

    public string Name { get; set; }

    public bool Equals(AudioDevice other)
    {
        return other != null && string.Equals(ID, other.ID, StringComparison.Ordinal);
    }

    /// <summary>
    /// True when <paramref name="deviceId"/> is this device's ID.
    /// </summary>
    public bool Equals(string deviceId)
    {
        return deviceId != null && string.Equals(ID, deviceId, StringComparison.Ordinal);
    }

    public override bool Equals(object obj)
    {
        return obj switch
        {
            AudioDevice device => Equals(device),
            string deviceId => Equals(deviceId),
            _ => false,
        };
    }

    public override int GetHashCode()
    {
        return ID == null ? 0 : StringComparer.Ordinal.GetHashCode(ID);
    }

    public override string ToString()
    {
        return Name;
    }
}
