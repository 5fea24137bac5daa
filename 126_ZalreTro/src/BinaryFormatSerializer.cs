/*
 * Serializes objects with BinaryFormatter on the held stream, alongside a header of the value's
 * type full name and assembly simple name. WriteTypeInfo hands both names to bu. OnInitialize
 * takes two strings from mw in that same order and keeps them in valueType and valueAssemblyName.
 * ReadObject then limits deserialization to assemblies matching those names.
 */
using ZalreTro;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

internal class BinaryFormatSerializer : StreamHolder
{
    protected Type valueType;

    protected SerializedType serializedType;

    private string valueAssemblyName;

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
        // The binder uses fields set in OnInitialize, so OnInitialize must run before ReadObject.
        formatter.Binder = new RestrictedBinder(valueType, valueAssemblyName);
        return formatter.Deserialize(BaseStream);
    }

    internal sealed class RestrictedBinder : SerializationBinder
    {
        private readonly Type allowed;

        private readonly string allowedAssemblyName;

        internal RestrictedBinder(Type allowed, string allowedAssemblyName)
        {
            this.allowed = allowed;
            this.allowedAssemblyName = allowedAssemblyName;
        }

        /// <summary>
        /// Returning null leaves type resolution to the formatter's default binding. Any other
        /// assembly throws SerializationException with the type name.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            string name = new AssemblyName(assemblyName).Name;
            if (name == "mscorlib" || name == typeof(object).Assembly.GetName().Name
                || name == allowedAssemblyName
                || (allowed != null && name == allowed.Assembly.GetName().Name))
            {
                return null;
            }
            throw new SerializationException(typeName);
        }
    }

    protected override void OnInitialize()
    {
        string typeName = mw();
        string assemblyName = mw();
        // Stored apart from valueType so the binder can still match the recorded assembly when
        // FindTypeByName yields null.
        valueAssemblyName = assemblyName;
        valueType = SerializationHelper.FindTypeByName(typeName, assemblyName);
    }
}
