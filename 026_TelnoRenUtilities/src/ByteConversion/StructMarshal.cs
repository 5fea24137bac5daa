/*
 * Copies a byte buffer into a struct by pinning it for the marshaller; the big-endian variant
 * first reshapes the bytes with DataConverter, then takes the same path.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace TelnoRen.Utilities.ByteConversion
{
    public static class StructMarshal
    {
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            var structPin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var stuff = (T)Marshal.PtrToStructure(structPin.AddrOfPinnedObject(), typeof(T));

            structPin.Free();

            return stuff;
        }

        public static T ByteArrayToStructureBigEndian<T>(byte[] bytes, string description) where T : struct
        {
            var pinnedBytes = bytes;
            // Reads the fields under the '^' form of the description, then repacks them under the
            // '!' form before the copy.
            IList unpacked = DataConverter.Unpack("^" + description, pinnedBytes, 0);
            pinnedBytes = DataConverter.PackEnumerable("!" + description, unpacked);

            return ByteArrayToStructure<T>(pinnedBytes);
        }
    }
}
