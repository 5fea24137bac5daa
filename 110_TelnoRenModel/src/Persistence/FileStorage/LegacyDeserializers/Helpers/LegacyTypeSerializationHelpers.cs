/*
 * Searches raw serialized bytes for the ASCII form of a type name and returns the text from that
 * match through the next "]]", the closing brackets of a generic type name's argument list, or
 * null when the name is absent.
 */
using System.Text;
using MelraLin.Utils.Extensions;

#nullable enable

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    public static class LegacyTypeSerializationHelpers
    {
        public static string? TryGetFullTypeName(byte[] bytes, string typeSearchName)
        {
            var indexOfLegacyDataType =
                bytes.LocateOne(Encoding.ASCII.GetBytes(typeSearchName));

            if (indexOfLegacyDataType < 0)
            {
                return null;
            }

            var indexOfLegacyDataTypeEnd =
                bytes.LocateOne(Encoding.ASCII.GetBytes("]]"), indexOfLegacyDataType);

            var nameSlice = bytes.Slice(indexOfLegacyDataType, indexOfLegacyDataTypeEnd + 2);
            var name = Encoding.ASCII.GetString(nameSlice);
            return name;
        }
    }
}
