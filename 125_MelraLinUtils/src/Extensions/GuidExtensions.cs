/*
 * Converts a Guid to a 22-character URL-friendly Base64 string and back: the 16 bytes encode to 24
 * characters, the two trailing '=' pads are dropped, and parsing restores them.
 */
using System;

namespace MelraLin.Utils.Extensions
{
    public static class GuidExtensions
    {
        public static string ToShortGuid(this Guid newGuid)
        {
            return Convert.ToBase64String(newGuid.ToByteArray())
                          .Replace('+', '-')
                          .Replace('/', '_')
                          .Substring(0, 22);
        }

        public static Guid ParseShortGuid(string shortGuid)
        {
            return new Guid(Convert.FromBase64String(shortGuid.Replace('-', '+').Replace('_', '/') + "=="));
        }
    }
}
