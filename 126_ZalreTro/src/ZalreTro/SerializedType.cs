namespace ZalreTro
{
    /// <summary>
    /// Kind of a serialized value. Written as one byte before each named value of the binary
    /// format; EndObject (1) followed by an empty name closes an object.
    /// </summary>
    public enum SerializedType : byte
    {
        Null,
        EndObject,
        Object,
        SerializableGuidObject,
        SerializableGuidObject2,
        Boolean,
        Char,
        DateTime,
        TimeSpan,
        Decimal,
        Double,
        Single,
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        String,
        Enum,
        Array
    }
}
