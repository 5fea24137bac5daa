/*
 * Writes and reads single primitive values as raw bytes on the stream held by the StreamHolder
 * base. Writing picks its encoding from the runtime type of the value. Reading picks it from the
 * SerializedType given to the constructor. No type information goes into the stream, so the reader
 * must be built with the same SerializedType that matches the written value. Enum values are
 * rejected in both directions.
 */
using ZalreTro;
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

internal sealed class PrimitiveSerializer2 : StreamHolder
{
    private SerializedType serializedType;

    internal PrimitiveSerializer2(Stream stream, SerializedType type)
        : base(stream)
    {
        serializedType = type;
    }

    /// <summary>
    /// Decimal goes through BinaryWriter, which writes 16 bytes, and then returns early so that
    /// GetPrimitiveBytes never sees it. Every other type is turned into bytes by GetPrimitiveBytes
    /// and written in one call.
    /// </summary>
    protected override void WriteObject(object value)
    {
        byte[] bytes;

        if (value is decimal)
        {
            BinaryWriter writer = new BinaryWriter(BaseStream);
            writer.Write((decimal)value);
            return;
        }
        bytes = GetPrimitiveBytes(value);
        BaseStream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Writes nothing, so the stream holds only the value bytes and reading depends entirely on the
    /// stored serializedType.
    /// </summary>
    protected override void WriteTypeInfo(object value)
    {
    }

    /// <summary>
    /// Decimal is read back through BinaryReader, mirroring the write path. All other types are
    /// decoded by ReadPrimitive.
    /// </summary>
    protected override object ReadObject()
    {
        object value;

        if (serializedType != SerializedType.Decimal)
        {
            value = ReadPrimitive(BaseStream, serializedType);
        }
        else
        {
            BinaryReader reader = new BinaryReader(BaseStream);
            value = reader.ReadDecimal();
        }
        return value;
    }

    protected override void OnInitialize()
    {
    }

    /// <summary>
    /// Sizes come from BitConverter in machine byte order: 1 byte for byte, sbyte and bool; 2 for
    /// short, ushort and char; 4 for int, uint and float; 8 for long, ulong, double, DateTime and
    /// TimeSpan. For example, int 258 gives {2,1,0,0} on a little-endian machine.
    /// </summary>
    private static byte[] GetPrimitiveBytes(object value)
    {
        if (value is byte)
        {
            return new byte[] { (byte)value };
        }
        if (value is sbyte)
        {
            // The bit pattern is kept as it is, so -1 is written as the byte 255.
            return new byte[] { unchecked((byte)(sbyte)value) };
        }
        if (value is short)
        {
            return BitConverter.GetBytes((short)value);
        }
        if (value is int)
        {
            return BitConverter.GetBytes((int)value);
        }
        if (value is long)
        {
            return BitConverter.GetBytes((long)value);
        }
        if (value is ushort)
        {
            return BitConverter.GetBytes((ushort)value);
        }
        if (value is uint)
        {
            return BitConverter.GetBytes((uint)value);
        }
        if (value is ulong)
        {
            return BitConverter.GetBytes((ulong)value);
        }
        if (value is float)
        {
            return BitConverter.GetBytes((float)value);
        }
        if (value is double)
        {
            return BitConverter.GetBytes((double)value);
        }
        if (value is char)
        {
            return BitConverter.GetBytes((char)value);
        }
        if (value is bool)
        {
            return BitConverter.GetBytes((bool)value);
        }
        // Only Ticks are stored, so reading back with new DateTime(ticks) gives an Unspecified
        // Kind.
        if (value is DateTime)
        {
            return BitConverter.GetBytes(((DateTime)value).Ticks);
        }
        if (value is TimeSpan)
        {
            return BitConverter.GetBytes(((TimeSpan)value).Ticks);
        }
        // A boxed enum does not match the primitive checks above, so it reaches this branch. Any
        // other unmatched type throws ArgumentException.
        if (value is Enum)
        {
            throw new NotSupportedException(ResourceStrings.LookupString(1965464021));
        }
        throw new ArgumentException(ResourceStrings.LookupString(1965463433), ResourceStrings.LookupString(1965459521));
    }

    internal static object ReadPrimitive(Stream stream, SerializedType type)
    {
        // Eight bytes covers the widest value decoded here. Each case reads into the start of the
        // buffer.
        byte[] buffer = new byte[8];
        switch (type)
        {
			case SerializedType.Boolean:
				{
					stream.ReadExactly(buffer, 0, 1);
					return BitConverter.ToBoolean(buffer, 0);
				}

			case SerializedType.Char:
				{
					stream.ReadExactly(buffer, 0, 2);
					return BitConverter.ToChar(buffer, 0);
				}

			case SerializedType.DateTime:
				{
					stream.ReadExactly(buffer, 0, 8);
					return new DateTime(BitConverter.ToInt64(buffer, 0));
				}

			case SerializedType.Double:
				{
					stream.ReadExactly(buffer, 0, 8);
					return BitConverter.ToDouble(buffer, 0);
				}

			case SerializedType.Single:
				{
					stream.ReadExactly(buffer, 0, 4);
					return BitConverter.ToSingle(buffer, 0);
				}

			// The read byte is cast directly. The unchecked conversion turns 255 back into -1,
			// reversing the write side.
			case SerializedType.Int8:
				{
					return (sbyte)stream.ReadByte();
				}

			case SerializedType.UInt8:
				{
					return (byte)stream.ReadByte();
				}

			case SerializedType.Int16:
				{
					stream.ReadExactly(buffer, 0, 2);
					return BitConverter.ToInt16(buffer, 0);
				}

			case SerializedType.UInt16:
				{
					stream.ReadExactly(buffer, 0, 2);
					return BitConverter.ToUInt16(buffer, 0);
				}

			case SerializedType.Int32:
				{
					stream.ReadExactly(buffer, 0, 4);
					return BitConverter.ToInt32(buffer, 0);
				}

			case SerializedType.UInt32:
				{
					stream.ReadExactly(buffer, 0, 4);
					return BitConverter.ToUInt32(buffer, 0);
				}

			case SerializedType.Int64:
				{
					stream.ReadExactly(buffer, 0, 8);
					return BitConverter.ToInt64(buffer, 0);
				}

			case SerializedType.UInt64:
				{
					stream.ReadExactly(buffer, 0, 8);
					return BitConverter.ToUInt64(buffer, 0);
				}

			case SerializedType.TimeSpan:
				{
					stream.ReadExactly(buffer, 0, 8);
					return new TimeSpan(BitConverter.ToInt64(buffer, 0));
				}

			// Enum is refused on read, matching the refusal on write.
			case SerializedType.Enum:
				{
					throw new NotSupportedException(ResourceStrings.LookupString(1965464021));
				}

			default:
				{
					throw new ArgumentException(ResourceStrings.LookupString(1965463433), ResourceStrings.LookupString(1965459521));
				}
        }
    }
}
