using System;

namespace TelnoRen.Utilities.Audio
{
    /// <summary>
    /// An audio input device, known by the system's device ID and its display name. Two instances
    /// with the same ID are the same device, so a device list read again matches the earlier one.
    /// </summary>
    public class AudioDevice : IEquatable<AudioDevice>
    {
        public AudioDevice(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public bool Equals(AudioDevice other)
        {
            return other != null && string.Equals(ID, other.ID, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AudioDevice);
        }

        public override int GetHashCode()
        {
            return ID == null ? 0 : ID.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
