using ZalreTro;
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

/// <summary>
/// An internal class used to encode and decode named fields in binary format.
/// </summary>
internal sealed class FieldSerializer
{
    private Placeholder2 context;

    internal FieldSerializer(Placeholder2 context) {
        this.context = context;
    }

    /// <summary>
    /// Encode the entry into the given stream.
    /// </summary>
    /// <param name="entry">
    /// The entry to encode.
    /// </param>
    /// <param name="stream">
    /// The stream to encode to.
    /// </param>
    /// <returns>
    /// The type code that was encoded.
    /// </returns>
    internal ZalreTro.SerializedType WriteField(NamedValue2 entry, Stream stream)
    {
        // The header is one type-code byte, then the ASCII name, then a zero terminator. The value
        // itself is not written here.
        SerializedType type = SerializationHelper.GetSerializedType(entry.Value);
        stream.WriteByte((byte)type);
        // Encoding.ASCII turns characters outside ASCII into '?'. A name containing '\0' ends
        // early when read back.
        byte[] name = Encoding.ASCII.GetBytes(entry.Name);
        stream.Write(name, 0, name.Length);
        stream.WriteByte(0);
        return type;
    }

    /// <summary>
    /// Writes the same header as WriteField, for a name and value that are not wrapped in
    /// NamedValue2.
    /// </summary>
    internal static SerializedType WriteNamedField(string name, object value, Stream stream)
    {
        SerializedType type = SerializationHelper.GetSerializedType(value);
        stream.WriteByte((byte)type);
        byte[] bytes = Encoding.ASCII.GetBytes(name);
        stream.Write(bytes, 0, bytes.Length);
        stream.WriteByte(0);
        return type;
    }

    /// <summary>
    /// Decodes a single entry from a stream.
    /// </summary>
    /// <param name="stream">
    /// The input stream positioned at the start of a new entry.
    /// </param>
    /// <param name="name">
    /// The field name.
    /// </param>
    /// <returns>
    /// The type code (a SerializedType value).
    /// </returns>
    public byte ReadField(Stream stream, out string name)
    {
        byte typeCode = ReadTypeCode(stream);
        name = ReadName(stream);
        return typeCode;
    }

    internal static byte ReadTypeCode(Stream stream)
    {
        int value = stream.ReadByte();
        // An end of stream before the type byte is an error, unlike ReadName.
        if (value == -1)
        {
            throw new SerializationException(ResourceStrings.LookupString(1965463918));
        }

        // Only codes defined in SerializedType are accepted.
        if (!Enum.IsDefined(typeof(SerializedType), (byte)value))
        {
            throw new SerializationException(ResourceStrings.LookupString(1965463886));
        }

        return (byte)value;
    }

    /// <summary>
    /// Reads a null terminated string from the stream
    /// </summary>
    /// <param name="stream">
    /// The input stream.
    /// </param>
    /// <returns></returns>
    internal static string ReadName(Stream stream)
    {
        StringBuilder builder = new StringBuilder();
        // Reading stops at a zero byte or at end of stream. End of stream returns the partial name
        // without an error, and each byte becomes the char with the same code.
        for (int c = stream.ReadByte(); c != '\0' && c != -1; c = stream.ReadByte())
        {
            builder.Append(Convert.ToChar(c));
        }
        return builder.ToString();
    }
}
