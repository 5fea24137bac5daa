/*
 * Base class for XML serializers. Store and StoreNamed wrap each value in an "Object" element with
 * UniqueName and ObjectType attributes and let subclasses write metadata and body inside it;
 * Retrieve calls ReadHeader and then ReadBody. Which constructor is used decides whether an
 * instance holds a reader or a writer, so each instance works in one direction.
 */
using System;
using System.Xml;
using ZalreTro;

internal class XmlSerializerBase : IValueStore
{
    protected XmlReader reader;
    protected XmlWriter writer;

    internal XmlSerializerBase(XmlReader rdr)
    {
        this.reader = rdr;
        this.writer = null;
    }

    internal XmlSerializerBase(XmlWriter wrt)
    {
        this.reader = null;
        this.writer = wrt;
    }

    public void Store(object obj)
    {
        this.StoreNamed(obj, string.Empty);
    }

    /// <summary>
    /// Attributes are written before WriteMetadata, because XmlWriter accepts attributes only
    /// before any child content.
    /// </summary>
    public void StoreNamed(object obj, string unique)
    {
        this.writer.WriteStartElement("Object");
        this.WriteTypeAttributes(unique, obj);
        this.WriteMetadata(obj);
        this.WriteBody(obj);
        this.writer.WriteEndElement();
    }

    /// <summary>
    /// ArraySerializer, for example, opens the Object element in ReadHeader and closes it in
    /// ReadBody.
    /// </summary>
    public object Retrieve()
    {
        this.ReadHeader();
        return this.ReadBody();
    }

    protected virtual void WriteBody(object data)
    {
    }

    protected virtual void WriteMetadata(object obj)
    {
    }

    protected virtual object ReadBody()
    {
        return null;
    }

    protected virtual void ReadHeader()
    {
    }

    public void WriteGuid(Guid guid)
    {
        this.writer.WriteElementString("Guid", guid.ToString());
    }

    public Guid ReadGuid()
    {
        return new Guid(this.reader.ReadElementString("Guid"));
    }

    protected Type GetTypeHint()
    {
        return null;
    }

    /// <summary>
    /// A null name is written as an empty UniqueName, and a null object gets the Null kind.
    /// </summary>
    private SerializedType WriteTypeAttributes(string name, object obj)
    {
        this.writer.WriteAttributeString("UniqueName", (name != null) ? name.ToString() : string.Empty);
        SerializedType type = SerializationHelper.GetSerializedType(obj);
        this.writer.WriteAttributeString("ObjectType", SerializationHelper.GetSerializedTypeName(type));
        return type;
    }

    /// <summary>
    /// Reads attributes from the element the reader is on without moving it, so call it before that
    /// element is consumed.
    /// </summary>
    public SerializedType ReadTypeAttributes(out string name)
    {
        SerializedType type = SerializationHelper.ParseSerializedType(this.reader.GetAttribute("ObjectType"));
        name = this.reader.GetAttribute("UniqueName");
        return type;
    }
}
