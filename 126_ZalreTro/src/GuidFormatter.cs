/*
 * Writes and reads IMxSerializable objects in a binary format, naming each object's type by a GUID
 * that SerializationHelper supplies. On write, WriteTypeInfo emits that GUID, then WriteObject
 * fills an MxSerializationInfo with a version entry plus the object's own data and stores each
 * named value to the shared stream. On read, OnInitialize turns the stored GUID back into
 * valueType. ReadObject then gathers named values and builds the instance from them.
 */
using System;
using System.Drawing.Design;
using System.IO;
using ZalreTro;

internal sealed class GuidFormatter : BinaryFormatSerializer
{
    internal GuidFormatter(Stream stream, SerializedType currentType) : base(stream, currentType)
    {
    }

    protected override void WriteTypeInfo(object obj)
    {
        Type objType = obj.GetType();
        Guid guidValue = SerializationHelper.GetTypeGuid(objType);
        // A type whose GUID is empty could not be found again on reading, so it is refused before
        // anything reaches the stream.
        if (Guid.Empty.Equals(guidValue))
        {
            throw new NotSupportedException("Serialization of IMxSerializable object must include ClassGuidAttribute and Guid guidValue must not be empty");
        }

        SerializeAssemblyObjectType(guidValue);
    }

    protected override void WriteObject(object obj)
    {
        // Only IMxSerializable objects have a write path here; anything else, including null,
        // throws.
        if (obj is IMxSerializable)
        {
            SerializeIMxSerializableOjbect(obj as IMxSerializable);
        }
        else
        {
            throw new ArgumentException("obj is supposed to be an IMxSerializable object");
        }
    }

    private void SerializeIMxSerializableOjbect(IMxSerializable obj)
    {
        MxSerializationInfo serializationInfo = new MxSerializationInfo();
        // The serialization version is added under a looked-up key before GetObjectData runs, so
        // it is stored along with the object's own values.
        serializationInfo.AddValue(ResourceStrings.LookupString(1965459813), SerializationHelper.GetSerializationVersion(obj.GetType()));

        obj.GetObjectData(serializationInfo, MxSerializationType.Binary);

        MxSerializationInfo.ValueEnumerator enumerator = serializationInfo.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Each value's store is picked from the runtime value itself, and the value is written
            // with its key as its name.
            IValueStore bh = Placeholder2.CreateForValue(enumerator.GetCurrent().Value, _stream);
            bh.StoreNamed(enumerator.GetCurrent().Value, enumerator.GetCurrent().Key);
        }

        // Two fixed bytes, 1 then 0, follow the last named value.
        _stream.WriteByte(1);
        _stream.WriteByte(0);
    }

    protected override void OnInitialize()
    {
        Guid objectType = ReadAssemblyType();
        // If no type matches the GUID, valueType stays null and ReadObject returns null after
        // reading the values.
        valueType = SerializationHelper.FindTypeByGuid(objectType);
    }

    protected override object ReadObject()
    {
        string varName;
        MxSerializationInfo serializationInfo = new MxSerializationInfo();

        SerializedType dataType = ReadNextDataType(out varName);

        // Name and type pairs are read until EndObject, and each value is read by a store chosen
        // from its data type.
        while (dataType != SerializedType.EndObject)
        {
            IValueStore bh = Placeholder2.CreateForType(dataType, _stream);
            serializationInfo.AddValue(varName, bh.Retrieve());
            dataType = ReadNextDataType(out varName);

        }

        if (valueType != null)
        {
            return SerializationHelper.CreateInstance(valueType, serializationInfo, MxSerializationType.Binary);
        }

        return null;
    }
}
