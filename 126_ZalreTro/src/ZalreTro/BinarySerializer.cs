using System;
using System.IO;

namespace ZalreTro
{
    /// <summary>
    /// Binary form of a value: its kind byte, an empty name, then the value as its store writes
    /// it (see Placeholder2).
    /// </summary>
    public class BinarySerializer : ISerializeService
    {
        public Boolean Serialize(Stream stream, Object entry)
        {
            Placeholder2.CreateForValue(entry, stream).Store(entry);
            return true;
        }

        public Object Deserialize(Stream stream)
        {
            SerializedType type = (SerializedType)FieldSerializer.ReadTypeCode(stream);
            FieldSerializer.ReadName(stream);
            return Placeholder2.CreateForType(type, stream).Retrieve();
        }
    }
}
