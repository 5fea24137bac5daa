// Stand-in for Vanara.PInvoke.Ole (Ole32): the property key that names a property of a property store
// (laid out as the Windows PROPERTYKEY, so it passes through COM calls).
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class Ole32
    {
        /// <summary>A property of a property store: the GUID of its property set and its number in that set.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public readonly struct PROPERTYKEY : IEquatable<PROPERTYKEY>
        {
            public PROPERTYKEY(Guid key, uint id)
            {
                Key = key;
                Id = id;
            }

            public Guid Key { get; }

            public uint Id { get; }

            public bool Equals(PROPERTYKEY other) => Key.Equals(other.Key) && Id == other.Id;

            public override bool Equals(object obj) => obj is PROPERTYKEY other && Equals(other);

            public override int GetHashCode() => HashCode.Combine(Key, Id);

            public override string ToString() => $"{Key:B} {Id}";
        }
    }
}
