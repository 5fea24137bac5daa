/*
 * Finds a type name embedded in raw serialized bytes by a known prefix. It returns the name
 * through the closing "]]" of its generic argument list, or null when the prefix is absent.
 */
using System.Text;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers.Helpers
{
    public static class LegacyTypeSerializationHelpers
    {
        public static string TryGetFullTypeName(byte[] bytes, string typeSearchName)
        {
            var stringAsBytes = Encoding.ASCII.GetBytes(typeSearchName);

            var foundIndex = bytes.LocateOne(stringAsBytes, 0);

            if (foundIndex < 0) return null;
            var arryIndex = bytes.LocateOne(Encoding.ASCII.GetBytes("]]"), foundIndex);

            return Encoding.ASCII.GetString(bytes.Slice(foundIndex, arryIndex + 2));
        }
    }
}
