// Stand-in for iTin.Hardware.Specification.Dmi: reads the raw SMBIOS table of this machine
// (Windows: GetSystemFirmwareTable 'RSMB'; Linux: /sys/firmware/dmi/tables/DMI) and looks up
// string properties in its structures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using iTin.Hardware.Specification.Dmi.Property;

namespace iTin.Hardware.Specification
{
    public sealed class DMI
    {
        public DmiStructureCollection Structures { get; }

        DMI(byte[] table)
        {
            Structures = new DmiStructureCollection(table);
        }

        public static DMI CreateInstance()
        {
            return new DMI(ReadTable());
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GetSystemFirmwareTable(uint firmwareTableProviderSignature, uint firmwareTableId,
            byte[] firmwareTableBuffer, uint bufferSize);

        static byte[] ReadTable()
        {
            if (OperatingSystem.IsWindows())
            {
                const uint rsmb = 0x52534D42; // 'RSMB'
                uint size = GetSystemFirmwareTable(rsmb, 0, null, 0);
                if (size == 0)
                    return Array.Empty<byte>();
                var raw = new byte[size];
                GetSystemFirmwareTable(rsmb, 0, raw, size);
                // RawSMBIOSData header: 4 version bytes, then the table length (DWORD), then the table.
                int length = BitConverter.ToInt32(raw, 4);
                var table = new byte[Math.Min(length, raw.Length - 8)];
                Array.Copy(raw, 8, table, 0, table.Length);
                return table;
            }

            const string linuxTable = "/sys/firmware/dmi/tables/DMI";
            try
            {
                return File.Exists(linuxTable) ? File.ReadAllBytes(linuxTable) : Array.Empty<byte>();
            }
            catch (UnauthorizedAccessException)
            {
                return Array.Empty<byte>();
            }
        }
    }

    public sealed class DmiStructureCollection
    {
        readonly List<(byte Type, byte[] Formatted, List<string> Strings)> _structures = new();

        internal DmiStructureCollection(byte[] table)
        {
            int pos = 0;
            while (pos + 4 <= table.Length)
            {
                byte type = table[pos];
                byte length = table[pos + 1];
                if (length < 4 || pos + length > table.Length)
                    break;
                var formatted = new byte[length];
                Array.Copy(table, pos, formatted, 0, length);

                // The string set follows the formatted area and ends with two zero bytes.
                var strings = new List<string>();
                int s = pos + length;
                while (s < table.Length && table[s] != 0)
                {
                    int end = Array.IndexOf(table, (byte)0, s);
                    if (end < 0) end = table.Length;
                    strings.Add(Encoding.ASCII.GetString(table, s, end - s).Trim());
                    s = end + 1;
                }
                s = s < table.Length && strings.Count == 0 ? s + 2 : s + 1;
                _structures.Add((type, formatted, strings));
                pos = s;
                if (type == 127) // end-of-table
                    break;
            }
        }

        /// <summary>
        /// The string of the property in the first structure of its type, or null when the
        /// structure or the string is not there.
        /// </summary>
        public object GetProperty(PropertyKey key)
        {
            foreach (var structure in _structures)
            {
                if (structure.Type != key.StructureType)
                    continue;
                if (key.Offset >= structure.Formatted.Length)
                    return null;
                int index = structure.Formatted[key.Offset];
                return index >= 1 && index <= structure.Strings.Count ? structure.Strings[index - 1] : null;
            }

            return null;
        }
    }
}
