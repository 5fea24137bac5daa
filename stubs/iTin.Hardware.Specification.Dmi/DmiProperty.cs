// Stand-in for iTin.Hardware.Specification.Dmi: the SMBIOS properties the callers read, each
// named by its structure type and its offset in the formatted area of that structure.
namespace iTin.Hardware.Specification.Dmi.Property
{
    public sealed class PropertyKey
    {
        public byte StructureType { get; }
        public byte Offset { get; }
        public string Name { get; }

        public PropertyKey(byte structureType, byte offset, string name)
        {
            StructureType = structureType;
            Offset = offset;
            Name = name;
        }

        public override string ToString() => Name;
    }

    public static class DmiProperty
    {
        /// <summary>BIOS information (structure type 0).</summary>
        public static class Bios
        {
            public static readonly PropertyKey Vendor = new PropertyKey(0, 0x04, "Vendor");
            public static readonly PropertyKey BiosVersion = new PropertyKey(0, 0x05, "BiosVersion");
            public static readonly PropertyKey BiosReleaseDate = new PropertyKey(0, 0x08, "BiosReleaseDate");
        }

        /// <summary>System information (structure type 1).</summary>
        public static class System
        {
            public static readonly PropertyKey Manufacturer = new PropertyKey(1, 0x04, "Manufacturer");
            public static readonly PropertyKey ProductName = new PropertyKey(1, 0x05, "ProductName");
            public static readonly PropertyKey SerialNumber = new PropertyKey(1, 0x07, "SerialNumber");
        }
    }
}
