/*
 * Writes and reads arrays through the StreamHolder protocol. On store, WriteTypeInfo runs before
 * WriteObject. On read, Retrieve calls OnInitialize, which reads the rank, lengths and element
 * type into fields, and then ReadObject rebuilds the array from those fields.
 */
using System;
using System.IO;
using ZalreTro;

/// <summary>
/// Binary form of an array: rank, lengths and element kind (with the element type's GUID or
/// name where needed), then every element in row-major order as an unnamed value.
/// </summary>
internal sealed class TypedStreamHolder : StreamHolder
{
	internal TypedStreamHolder(Stream stream) : base(stream)
	{
	}

	/// <summary>
	/// Set by OnInitialize and used by ReadObject; a null value falls back to an object array.
	/// </summary>
	private Type valueType;

	private int[] lengths;

	protected override void WriteTypeInfo(object value)
	{
		Array array = (Array)value;
		BaseStream.Write(BitConverter.GetBytes(array.Rank), 0, 4);
		for (int i = 0; i < array.Rank; i++)
		{
			BaseStream.Write(BitConverter.GetBytes(array.GetLength(i)), 0, 4);
		}
		Type elementType = array.GetType().GetElementType();
		SerializedType kind = SerializationHelper.GetSerializedTypeOf(elementType);
		BaseStream.WriteByte((byte)kind);
		// Kinds tagged with a GUID store the element type's 16-byte GUID, Object stores the full
		// type name and the assembly's simple name, and every other kind needs only the kind byte.
		if (kind == SerializedType.SerializableGuidObject || kind == SerializedType.SerializableGuidObject2)
		{
			SerializeAssemblyObjectType(SerializationHelper.GetTypeGuid(elementType));
		}
		else if (kind == SerializedType.Object)
		{
			SerializeAssemblyObjectType(elementType);
		}
	}

	protected override void WriteObject(object value)
	{
		foreach (object element in (Array)value)
		{
			// Each element gets a holder chosen from its own runtime value, so elements of mixed
			// types are each typed separately.
			Placeholder2.CreateForValue(element, BaseStream).Store(element);
		}
	}

	protected override void OnInitialize()
	{
		int rank = BitConverter.ToInt32(ReadBytes(4), 0);
		lengths = new int[rank];
		for (int i = 0; i < rank; i++)
		{
			lengths[i] = BitConverter.ToInt32(ReadBytes(4), 0);
		}
		SerializedType kind = (SerializedType)FieldSerializer.ReadTypeCode(BaseStream);
		if (kind == SerializedType.SerializableGuidObject || kind == SerializedType.SerializableGuidObject2)
		{
			valueType = SerializationHelper.FindTypeByGuid(ReadAssemblyType());
		}
		else if (kind == SerializedType.Object)
		{
			valueType = ReadAssemblyObjectType();
		}
		else
		{
			valueType = SerializationHelper.ToClrType(kind);
		}
	}

	protected override object ReadObject()
	{
		Array array = Array.CreateInstance(valueType ?? typeof(object), lengths);
		int[] indices = new int[lengths.Length];
		for (int n = 0; n < array.Length; n++)
		{
			int rest = n;
			// Splits a flat position into indices with the last dimension varying fastest, which
			// matches the order foreach stored them in. Example: with lengths [2, 3], n = 4 gives
			// [1, 1].
			for (int i = lengths.Length - 1; i >= 0; i--)
			{
				indices[i] = rest % lengths[i];
				rest /= lengths[i];
			}
			string name;
			// The element's name is read and discarded; Store wrote it empty.
			SerializedType kind = ReadNextDataType(out name);
			array.SetValue(Placeholder2.CreateForType(kind, BaseStream).Retrieve(), indices);
		}
		return array;
	}

	private byte[] ReadBytes(int count)
	{
		return ReadExactly(count);
	}
}
