using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Utilities.Crypto;

public static class MD5Hash
{
    /// <summary>
    /// Create an MD5 of a string.
    /// </summary>
    /// <param name="toEncode">the string to run thorugh the encoder.</param>
    /// <returns>the md5 string.</returns>
    public static string FromString(string toEncode)
    {
        // ASCII maps every non-ASCII character to '?', so strings differing only there hash alike.
        // The output is 32 lowercase hex characters.
        return Convert.ToHexStringLower(MD5.HashData(Encoding.ASCII.GetBytes(toEncode)));
    }

    /// <summary>
    /// Hashes from the stream's current position to its end, and leaves the stream open.
    /// </summary>
    public static string FromStream(Stream stream)
    {
        return Convert.ToHexStringLower(MD5.HashData(stream));
    }

    public static string FromFile(FileInfo fileName)
    {
        using var stream = File.OpenRead(fileName.FullName);
        return FromStream(stream);
    }
}
