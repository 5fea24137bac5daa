/*
 * Maps a serialized kind to the binary value store that writes or reads it. BinarySerializer uses
 * CreateForValue when storing and CreateForType after reading the kind byte back.
 */
using System;
using System.IO;
using ZalreTro;

/// <summary>
/// Picks the binary value store for a kind of value, as SerializerFactory does for XML.
/// </summary>
internal sealed class Placeholder2
{
    internal Placeholder2()
    {
    }

    /// <summary>
    /// Gets the kind from SerializationHelper.GetSerializedType, so storing and reading go through
    /// the same mapping in CreateForType.
    /// </summary>
    internal static IValueStore CreateForValue(object value, Stream stream)
    {
        return CreateForType(SerializationHelper.GetSerializedType(value), stream);
    }

    internal static IValueStore CreateForType(SerializedType type, Stream stream)
    {
        switch (type)
        {
            case SerializedType.Null:
                return new StreamHolder(stream);
            case SerializedType.String:
                return new UnicodeTextSerializer(stream);
            case SerializedType.Array:
                return new TypedStreamHolder(stream);
            case SerializedType.Object:
                return new BinaryFormatSerializer(stream, type);
            // Both GUID-object kinds share GuidFormatter, which receives the kind so it can tell
            // them apart.
            case SerializedType.SerializableGuidObject:
            case SerializedType.SerializableGuidObject2:
                return new GuidFormatter(stream, type);
            // Enum and EndObject have no store here, so storing or reading either kind throws
            // NotSupportedException.
            case SerializedType.Enum:
            case SerializedType.EndObject:
                throw new NotSupportedException("Values of kind " + SerializationHelper.GetSerializedTypeName(type) + " cannot be stored.");
            // Takes the remaining kinds, Boolean through UInt64, along with any byte value outside
            // the enum, and passes each kind on to PrimitiveSerializer2.
            default:
                return new PrimitiveSerializer2(stream, type);
        }
    }
}
