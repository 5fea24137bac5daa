using System;
using System.IO;
using System.Reflection;
using System.Text;
using ZalreTro;

/// <summary>
/// Keeps the stream for derived value stores.
/// </summary>
internal class StreamHolder : IValueStore
{
	internal StreamHolder(Stream stream)
	{
		this.BaseStream = stream;
	}

	protected Stream BaseStream;

	protected Stream _stream
	{
		get { return BaseStream; }
	}

	/// <summary>
	/// Writes the value with an empty name.
	/// </summary>
	public void Store(object value)
	{
		StoreNamed(value, string.Empty);
	}

	/// <summary>
	/// Writes the kind byte and the null-terminated name (FieldSerializer), then the type
	/// information and the value itself.
	/// </summary>
	public void StoreNamed(object value, string name)
	{
		FieldSerializer.WriteNamedField(name, value, BaseStream);
		WriteTypeInfo(value);
		WriteObject(value);
	}

	/// <summary>
	/// Reads the type information and the value; the kind byte and name are already read.
	/// </summary>
	public object Retrieve()
	{
		OnInitialize();
		return ReadObject();
	}

	protected virtual void WriteObject(object value)
	{
	}

	protected virtual void WriteTypeInfo(object value)
	{
	}

	protected virtual object ReadObject()
	{
		return null;
	}

	protected virtual void OnInitialize()
	{
	}

	/// <summary>
	/// Writes a string as its UTF-8 byte count (4 bytes, -1 for null) and bytes.
	/// </summary>
	protected void bu(string value)
	{
		if (value == null)
		{
			BaseStream.Write(BitConverter.GetBytes(-1), 0, 4);
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		BaseStream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
		BaseStream.Write(bytes, 0, bytes.Length);
	}

	/// <summary>
	/// Reads a string written by <see cref="bu"/>.
	/// </summary>
	protected string mw()
	{
		int length = BitConverter.ToInt32(ReadExactly(4), 0);
		if (length < 0)
		{
			return null;
		}
		return Encoding.UTF8.GetString(ReadExactly(length));
	}

	protected void WriteBase64(string value, Encoding encoding)
	{
		bu(value == null ? null : Convert.ToBase64String(encoding.GetBytes(value)));
	}

	protected string ReadBase64(Encoding encoding)
	{
		string base64 = mw();
		return base64 == null ? null : encoding.GetString(Convert.FromBase64String(base64));
	}

	protected void SerializeAssemblyObjectType(Guid typeGuid)
	{
		BaseStream.Write(typeGuid.ToByteArray(), 0, 16);
	}

	protected void SerializeAssemblyObjectType(Type type)
	{
		bu(type.FullName);
		bu(new AssemblyName(type.Assembly.FullName).Name);
	}

	protected Guid ReadAssemblyType()
	{
		return new Guid(ReadExactly(16));
	}

	protected Type ReadAssemblyObjectType()
	{
		string typeName = mw();
		string assemblyName = mw();
		return SerializationHelper.FindTypeByName(typeName, assemblyName);
	}

	/// <summary>
	/// Reads the kind byte and name of the next value.
	/// </summary>
	protected SerializedType ReadNextDataType(out string name)
	{
		SerializedType type = (SerializedType)FieldSerializer.ReadTypeCode(BaseStream);
		name = FieldSerializer.ReadName(BaseStream);
		return type;
	}

	protected byte[] ReadExactly(int count)
	{
		byte[] buffer = new byte[count];
		int total = 0;
		while (total < count)
		{
			int read = BaseStream.Read(buffer, total, count - total);
			if (read <= 0)
			{
				throw new EndOfStreamException();
			}
			total += read;
		}
		return buffer;
	}
}
