/*
 * Writes an array as one XML "Object" element holding its rank, the length of each dimension, its
 * element kind and then its elements, and reads such an element back into an array of the same
 * shape. On writing, the base class's StoreNamed calls WriteMetadata and then WriteBody. On
 * reading, Retrieve calls ReadHeader, which fills the three readable fields, and then ReadBody,
 * which uses them to build and fill the array. Primitive elements go into one semicolon-separated
 * ArrayData element, and every other element is written as its own nested element by a serializer
 * from SerializerFactory.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using ZalreTro;

internal sealed class ArraySerializer : XmlSerializerBase
{
    /// <summary>
    /// Element type resolved by ReadHeader; when it stays null, ReadBody returns null instead of
    /// building an array.
    /// </summary>
    private Type readableType_;
    /// <summary>
    /// Length of each dimension in rank order, as read by ReadHeader; used both to create the array
    /// and to step through its indices.
    /// </summary>
    private int[] readableDimensions_;
    /// <summary>
    /// Element kind read from the ObjectType element; the primitive reader passes it to
    /// PrimitiveSerializer to choose how each text value is parsed.
    /// </summary>
    private SerializedType readableEnumType_;

    internal ArraySerializer(XmlWriter wrt) : base(wrt)
    {
    }

    internal ArraySerializer(XmlReader rdr) : base(rdr)
    {
    }

    protected override void WriteBody(object obj)
    {
        this.WriteArray(obj as Array);
    }

    protected void WriteArray(Array array)
    {
        // Primitive element types such as int, double, bool or char take the compact text path;
        // decimal, string, DateTime and object elements take the per-element path.
        if (array.GetType().GetElementType().IsPrimitive)
        {
            this.PrimitiveArrayWriter(array);
            return;
        }
        this.ObjectArrayWriter(array);
    }

    protected override void WriteMetadata(object obj)
    {
        // Every array type is a subclass of Array; any other object is rejected with
        // ArgumentException.
        if (obj.GetType().IsSubclassOf(typeof(Array)))
        {
            Array array = (Array) obj;
            this.writer.WriteElementString("RankCount", array.Rank.ToString());
            for (int i = 0; i < array.Rank; i++)
            {
                // For an int[2,3] this writes RankCount 2, Dimension0 2 and Dimension1 3.
                this.writer.WriteElementString("Dimension" + i, array.GetLength(i).ToString());
            }
            Type elementType = array.GetType().GetElementType();
            SerializedType type = SerializationHelper.GetSerializedTypeOf(elementType);
            this.writer.WriteElementString("ObjectType", SerializationHelper.GetSerializedTypeName(type));
            // Guid-tagged element types record their ClassId guid so the reader can find the type
            // again with FindTypeByGuid.
            if (type == SerializedType.SerializableGuidObject2)
            {
                Guid guid = SerializationHelper.GetTypeGuid(elementType);
                if (Guid.Empty == guid)
                {
                    throw new Exception("Array contents is not serializable: " + elementType.ToString());
                }
                this.writer.WriteElementString("Guid", guid.ToString());
            }
            else if (type == SerializedType.Object)
            {
                // Full type name and simple assembly name are the two values FindTypeByName needs
                // on the read side.
                this.writer.WriteElementString("ClassName", elementType.FullName);
                this.writer.WriteElementString("AssemblyName", new AssemblyName(elementType.Assembly.FullName).Name);
            }
        }
        else
        {
            throw new ArgumentException("The XMLArrayReaderWriter can only serialize array objects");
        }
    }

    protected override object ReadBody()
    {
        if (this.readableType_ == null)
        {
            return null;
        }
        // Creates a zero-based array with the shape read from the header.
        Array a = Array.CreateInstance(this.readableType_, this.readableDimensions_);
        if (this.readableType_.IsPrimitive)
        {
            this.PrimitiveArrayReader(a, this.readableDimensions_);
        }
        else
        {
            this.ObjectArrayReader(a, this.readableDimensions_);
        }
        // Closes the Object element that ReadHeader opened; the element readers have consumed
        // everything inside it.
        this.reader.ReadEndElement();
        return a;
    }

    protected override void ReadHeader()
    {
        // Reads in exactly the order WriteMetadata writes, because ReadElementString expects each
        // named element in sequence.
        this.reader.ReadStartElement("Object");
        int rankCount = int.Parse(this.reader.ReadElementString("RankCount"));
        int[] dimensions = new int[rankCount];
        for (int i = 0; i < rankCount; i++)
        {
            dimensions[i] = int.Parse(this.reader.ReadElementString("Dimension" + i));
        }
        this.readableEnumType_ = this.ReadElementType();
        if (this.readableEnumType_ == SerializedType.SerializableGuidObject2)
        {
            Guid g = this.ReadGuid();
            this.readableType_ = SerializationHelper.FindTypeByGuid(g);
        }
        else if (this.readableEnumType_ == SerializedType.Object)
        {
            string typeName = this.reader.ReadElementString("ClassName");
            string assemblyName = this.reader.ReadElementString("AssemblyName");
            this.readableType_ = SerializationHelper.FindTypeByName(typeName, assemblyName);
        }
        else
        {
            // Remaining kinds map to fixed CLR types; an Enum kind makes ToClrType throw
            // NotSupportedException.
            this.readableType_ = SerializationHelper.ToClrType(this.readableEnumType_);
        }
        this.readableDimensions_ = dimensions;
    }

    private void PrimitiveArrayWriter(Array array)
    {
        StringBuilder builder = new StringBuilder();
        // foreach over a multidimensional array runs in row-major order, with the last index
        // changing fastest; ComputeDimensionIndices reproduces that order when reading.
        foreach (object element in array)
        {
            builder.Append(element.ToString() + ';');
        }
        if (builder.Length > 0)
        {
            // Drops the trailing separator, so {1,2,3} becomes "1;2;3"; an empty array writes an
            // empty ArrayData element.
            builder.Remove(builder.Length - 1, 1);
        }
        this.writer.WriteElementString("ArrayData", builder.ToString());
    }

    private void ObjectArrayWriter(Array array)
    {
        foreach (object element in array)
        {
            // Each element gets a serializer chosen from its own value and writes its own nested
            // Object element.
            IValueStore serializer = SerializerFactory.CreateSerializer(element, this.writer);
            serializer.Store(element);
        }
    }

    private void PrimitiveArrayReader(Array array, int[] dims)
    {
        string data = this.reader.ReadElementString("ArrayData");
        // The ArrayData element is consumed even when the array has no elements, so the reader
        // stays in step.
        if (array.Length == 0)
        {
            return;
        }
        int[] indices = new int[array.Rank];
        int index = 0;
        string[] values = data.Split(new char[] { ';' });
        foreach (string s in values)
        {
            array.SetValue(PrimitiveSerializer.ParsePrimitive(s, this.readableEnumType_), indices);
            // Moves the target indices on to the next row-major position before the next value is
            // set.
            this.ComputeDimensionIndices(indices, dims, ++index);
        }
    }

    private void ObjectArrayReader(Array array, int[] dims)
    {
        int[] indices = new int[array.Rank];
        int index = 0;
        // The loop only counts the slots; each pass reads one nested element from the XML,
        // whatever the slot holds.
        foreach (object element in array)
        {
            string attribute;
            IValueStore serializer;
            object total = null;
            // Reads the kind from the current nested element's attributes; a Null kind leaves the
            // slot null without creating a serializer.
            SerializedType type = this.ReadTypeAttributes(out attribute);
            if (type != SerializedType.Null)
            {
                serializer = SerializerFactory.CreateSerializer(type, this.reader);
                total = serializer.Retrieve();
            }
            array.SetValue(total, indices);
            this.ComputeDimensionIndices(indices, dims, ++index);
        }
    }

    /// <summary>
    /// Turns a flat row-major position into per-dimension indices, with the last dimension first.
    /// With dims {2,3} and index 4: i=1 gives 4%3=1 and index 1; i=0 gives 1%2=1, so the result is
    /// [1,1]. Index 6 wraps to [0,0].
    /// </summary>
    private void ComputeDimensionIndices(int[] indices, int[] dims, int index)
    {
        for (int i = indices.Length - 1; i > -1; i--)
        {
            indices[i] = index % dims[i];
            index = index / dims[i];
        }
    }

    /// <summary>
    /// Reads the element kind from an ObjectType child element, unlike ReadTypeAttributes, which
    /// reads it from an attribute.
    /// </summary>
    public SerializedType ReadElementType()
    {
        return SerializationHelper.ParseSerializedType(this.reader.ReadElementString("ObjectType"));
    }
}
