/*
 * Writes and reads IMxSerializable objects in the same binary layout as the GUID-based formatter,
 * but records the object's Type directly instead of a GUID. Writing stores the type, then the
 * version entry and the object's named values, then two closing bytes. Reading resolves valueType
 * in OnInitialize, and ReadObject uses it to rebuild the instance.
 */
using System;
using System.IO;
using ZalreTro;

internal sealed class TypeFormatter : BinaryFormatSerializer
{
    internal TypeFormatter(Stream stream, SerializedType currentType) : base(stream, currentType)
    {
    }

    protected override void WriteTypeInfo(object obj)
    {
        // No GUID check is made here; the runtime type itself is written.
        SerializeAssemblyObjectType(obj.GetType());
    }

    protected override void WriteObject(object obj)
    {
        // Non-IMxSerializable input throws rather than being written.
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
        // The version entry goes in before the object adds its own values.
        serializationInfo.AddValue(ResourceStrings.LookupString(1965459813), SerializationHelper.GetSerializationVersion(obj.GetType()));
        obj.GetObjectData(serializationInfo, MxSerializationType.Binary);

        MxSerializationInfo.ValueEnumerator enumerator = serializationInfo.GetEnumerator();
        while (enumerator.MoveNext())
        {
            IValueStore bh = Placeholder2.CreateForValue(enumerator.GetCurrent().Value, _stream);
            bh.StoreNamed(enumerator.GetCurrent().Value, enumerator.GetCurrent().Key);
        }
        // These two bytes follow the last stored value.
        _stream.WriteByte(1);
        _stream.WriteByte(0);
    }

    protected override void OnInitialize()
    {
        // ReadObject needs this type; when it is null, ReadObject returns null.
        valueType = ReadAssemblyObjectType();
    }

    protected override object ReadObject()
    {
        string varName;
        MxSerializationInfo serializationInfo = new MxSerializationInfo();

        SerializedType dataType = ReadNextDataType(out varName);

        // Values are collected under their names until the EndObject marker is read.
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
