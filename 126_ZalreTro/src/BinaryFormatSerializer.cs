using ZalreTro;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

internal class BinaryFormatSerializer : StreamHolder
{
    protected Type valueType;

    protected SerializedType serializedType;

    internal BinaryFormatSerializer(Stream stream, SerializedType type)
        : base(stream)
    {
        serializedType = type;
    }

    protected override void WriteObject(object value)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(BaseStream, value);
    }

    protected override void WriteTypeInfo(object value)
    {
        Type type = value.GetType();
        bu(type.FullName);
        bu(new AssemblyName(type.Assembly.FullName).Name);
    }

    protected override object ReadObject()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        return formatter.Deserialize(BaseStream);
    }

    protected override void OnInitialize()
    {
        string typeName = mw();
        string assemblyName = mw();
        valueType = SerializationHelper.FindTypeByName(typeName, assemblyName);
    }
}
