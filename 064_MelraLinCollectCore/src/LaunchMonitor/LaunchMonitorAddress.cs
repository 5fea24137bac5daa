/*
 * Holds a launch monitor's address text and its device type as an immutable value. Equality,
 * hashing and both text forms are built from those two fields, so it can serve as a dictionary key
 * and be compared with any other implementation of the hardware address interface.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using System;
using System.Diagnostics;

namespace MelraLin.Collect.Core.LaunchMonitor
{
    [DebuggerDisplay("{Type} {Address}")]
    public readonly struct LaunchMonitorAddress : IHardwareDeviceAddress<string, LaunchMonitorTypeEnum>, IEquatable<LaunchMonitorAddress>
    {
        public LaunchMonitorAddress(string address, LaunchMonitorTypeEnum type)
        {
            Address = address;
            Type = type;
        }

        public string Address { get; }

        public LaunchMonitorTypeEnum Type { get; }

        public bool Equals(LaunchMonitorAddress other)
        {
            return string.Equals(Address, other.Address) && Type == other.Type;
        }

        /// <summary>
        /// When other is null the result is false: the lifted comparison of Type with a null value
        /// is false, whatever Address holds.
        /// </summary>
        public bool Equals(IHardwareDeviceAddress<string, LaunchMonitorTypeEnum>? other)
        {
            return string.Equals(Address, other?.Address) && Type == other?.Type;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            return obj is LaunchMonitorAddress other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // With a null Address the hash is just the numeric value of Type.
                return (Address?.GetHashCode() ?? 0) * 397 ^ (int)Type;
            }
        }

        public override string ToString()
        {
            return $"{Type} - {Address}";
        }
    }
}
