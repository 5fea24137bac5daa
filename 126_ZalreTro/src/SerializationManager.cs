/*
 * Converts object graphs to and from XML and supplies the text those converters use.
 * SerializerFactory maps a SerializedType, a runtime Type or a value to one serializer class per
 * kind. Primitives and strings go into one attribute. IMxSerializable objects write a type GUID
 * header and then a wrapper element holding one child per named value, each child handled by a
 * serializer the factory picks again, so nested objects recurse. Element names, attribute names
 * and messages come from ResourceStrings.LookupString, which opens an embedded resource on demand,
 * locates an entry from the id and a seed, deciphers it with ByteCipher, may decompress it, and
 * caches the result under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.IO;
using System.Globalization;
using ZalreTro;

#region Value Serializer

/// <summary>
/// Writes one primitive as a single attribute and reads it back. The SerializedType given at
/// construction tells the read side which parser to use, because the attribute text alone does not
/// say.
/// </summary>
internal sealed class PrimitiveSerializer : XmlSerializerBase
{
	private SerializedType serializedType;
	internal PrimitiveSerializer(XmlWriter output, SerializedType type) : base(output)
	{
		serializedType = type;
	}
	internal PrimitiveSerializer(XmlReader input, SerializedType type) : base(input)
	{
		serializedType = type;
	}
	/// <summary>
	/// TimeSpan and DateTime are stored as their tick count, so ParsePrimitive rebuilds them from a
	/// long. A DateTime read back this way has DateTimeKind.Unspecified, whatever kind it had when
	/// written.
	/// </summary>
	protected override void WriteBody(object value)
	{
		if(value is TimeSpan)
		{
			writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), ((TimeSpan)value).Ticks.ToString());
		}
		else if(value is DateTime)
		{
			writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), ((DateTime)value).Ticks.ToString());
		}
		else if(value is double)
		{
			// double and float use the format string from the resource table, and decimal uses
			// the invariant culture. Every other primitive uses plain ToString(), which follows
			// the current culture, as the Parse calls in ParsePrimitive do.
			writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), ((double)value).ToString(ResourceStrings.LookupString(1965463152)));
		}
		else if(value is float)
		{
			writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), ((float)value).ToString(ResourceStrings.LookupString(1965463152)));
		}
		else
		{
			// Decimal is formatted with the invariant culture, matching the first parse
			// ParsePrimitive tries. Booleans, chars and integers use plain ToString.
			writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), value is decimal ? ((decimal)value).ToString(CultureInfo.InvariantCulture) : value.ToString());
		}
	}
	/// <summary>
	/// Primitives carry no metadata and no header; the kind passed to the constructor takes their
	/// place.
	/// </summary>
	protected override void WriteMetadata(object value)
	{
	}
	/// <summary>
	/// Reads the attribute while the reader is still on the element, then calls Read to move past
	/// it, so the value must live only in that attribute.
	/// </summary>
	protected override object ReadBody()
	{
		object value = ParsePrimitive(reader.GetAttribute(ResourceStrings.LookupString(1965459521)), serializedType);
		reader.Read();
		return value;
	}
	protected override void ReadHeader()
	{
	}
	/// <summary>
	/// Dispatches on the declared kind to the matching Parse. Malformed or out-of-range text throws
	/// that Parse's format or overflow exception. Enum is refused, and a kind with no case here,
	/// such as String, falls through to the ArgumentException.
	/// </summary>
	internal static object ParsePrimitive(string text, SerializedType type)
	{
		SerializedType kind = type;
		switch(kind)
		{
			case SerializedType.Boolean:
				return Boolean.Parse(text);
			case SerializedType.Char:
				return Char.Parse(text);
			case SerializedType.DateTime:
				return new DateTime(long.Parse(text));
			// Tries the invariant culture first, as WriteBody formats decimals. If that fails, it
			// falls back to the current culture, which throws when it also rejects the text.
			case SerializedType.Decimal:
				decimal number;
				if(Decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					return number;
				}
				return Decimal.Parse(text);
			// Double and Single parse with the current culture, so their text reads back only
			// under a culture with the same number format as the writer's.
			case SerializedType.Double:
				return Double.Parse(text);
			case SerializedType.Single:
				return Single.Parse(text);
			case SerializedType.Int8:
				return SByte.Parse(text);
			case SerializedType.UInt8:
				return Byte.Parse(text);
			case SerializedType.Int16:
				return Int16.Parse(text);
			case SerializedType.UInt16:
				return UInt16.Parse(text);
			case SerializedType.Int32:
				return Int32.Parse(text);
			case SerializedType.UInt32:
				return UInt32.Parse(text);
			case SerializedType.Int64:
				return Int64.Parse(text);
			case SerializedType.UInt64:
				return UInt64.Parse(text);
			case SerializedType.TimeSpan:
				return new TimeSpan(long.Parse(text));
			case SerializedType.Enum:
				throw new NotSupportedException(ResourceStrings.LookupString(1965464021));
		}
		throw new ArgumentException(ResourceStrings.LookupString(1965463433), ResourceStrings.LookupString(1965459521));		
	}
}

#endregion

#region Serializer Manager
/// <summary>
/// Chooses the serializer class for a value kind. The Type and object overloads first map their
/// argument to a SerializedType through SerializationHelper and then use the kind-based switch.
/// </summary>
internal sealed class SerializerFactory
{
	public SerializerFactory()
	{
	}
	/// <summary>
	/// Null gets the bare XmlSerializerBase and Enum throws. Every kind not listed, dates and
	/// numbers included, goes to PrimitiveSerializer, with the kind kept for parsing.
	/// </summary>
	internal static IValueStore CreateSerializer(SerializedType type, XmlWriter writer)
	{
		SerializedType kind = type;
		switch(kind)
		{
			case SerializedType.Null:
				return new XmlSerializerBase(writer);
			case SerializedType.String:
				return new StringSerializer(writer);
			case SerializedType.Array:
				return new ArraySerializer(writer);
			case SerializedType.Object:
				return new BinaryObjectSerializer(writer);
			case SerializedType.SerializableGuidObject:
				return new GuidObjectSerializer(writer);
			case SerializedType.SerializableGuidObject2:
				return new MultiGuidObjectSerializer(writer);
			case SerializedType.Enum:
				throw new NotSupportedException(ResourceStrings.LookupString(1965464021));
			default:
				return new PrimitiveSerializer(writer, type);
		}
	}
	internal static IValueStore CreateSerializer(Type type, XmlWriter writer)
	{
		return CreateSerializer(SerializationHelper.GetSerializedTypeOf(type), writer);
	}
	internal static IValueStore CreateSerializer(object value, XmlWriter writer)
	{
		return CreateSerializer(SerializationHelper.GetSerializedType(value), writer);
	}
	/// <summary>
	/// Mirrors the writer switch case for case, so whatever class wrote a kind is the class that
	/// reads it back.
	/// </summary>
	internal static IValueStore CreateSerializer(SerializedType type, XmlReader reader)
	{
		SerializedType kind = type;
		switch(kind)
		{
			case SerializedType.Null:
				return new XmlSerializerBase(reader);
			case SerializedType.String:
				return new StringSerializer(reader);
			case SerializedType.Array:
				return new ArraySerializer(reader);
			case SerializedType.Object:
				return new BinaryObjectSerializer(reader);
			case SerializedType.SerializableGuidObject:
				return new GuidObjectSerializer(reader);
			case SerializedType.SerializableGuidObject2:
				return new MultiGuidObjectSerializer(reader);
			case SerializedType.Enum:
				throw new NotSupportedException(ResourceStrings.LookupString(1965464021));
			default:
				return new PrimitiveSerializer(reader, type);
		}
	}
	internal static IValueStore CreateSerializer(Type type, XmlReader reader)
	{
		return CreateSerializer(SerializationHelper.GetSerializedTypeOf(type), reader);
	}
	internal static IValueStore CreateSerializer(object value, XmlReader reader)
	{
		return CreateSerializer(SerializationHelper.GetSerializedType(value), reader);
	}
}
#endregion

#region serializers

// write and read IMxSerializable with knowntype attribute 

internal sealed class GuidObjectSerializer : XmlSerializerBase
{
	/// <summary>
	/// The type resolved from the GUID in the header. ReadBody builds an instance of it, or returns
	/// null when it stayed unresolved.
	/// </summary>
	private Type knownType;
	internal GuidObjectSerializer(XmlWriter output) : base(output)
	{
	}
	internal GuidObjectSerializer(XmlReader input) : base(input)
	{
	}
	/// <summary>
	/// Writes the runtime type name as an XML comment and then the type's GUID as an element. A
	/// type whose GUID is Guid.Empty cannot be written and throws NotSupportedException.
	/// </summary>
	protected override void WriteMetadata(object value)
	{
		Type type = value.GetType();
		writer.WriteComment(type.Name);

		Guid typeGuid = SerializationHelper.GetTypeGuid(type);
		Guid empty = Guid.Empty;
		if(empty.Equals(typeGuid))
		{
			throw new NotSupportedException(ResourceStrings.LookupString(1965459689));
		}
		writer.WriteElementString(ResourceStrings.LookupString(1965461239), typeGuid.ToString());
	}
	/// <summary>
	/// Only IMxSerializable values can be written; anything else throws ArgumentException.
	/// </summary>
	protected override void WriteBody(object value)
	{
		if(value is IMxSerializable)
		{
			WriteObjectData(value as IMxSerializable);
		}
		else
		{
			throw new ArgumentException(ResourceStrings.LookupString(1965459819));
		}
	}
	/// <summary>
	/// Collects the object's named values into an MxSerializationInfo, with the type's
	/// serialization version added first under its own key. It then writes them inside one wrapper
	/// element. Each value gets a serializer chosen from that value, so nested IMxSerializable
	/// objects recurse through this same method.
	/// </summary>
	private void WriteObjectData(IMxSerializable value)
	{
		MxSerializationInfo info = new MxSerializationInfo();
		info.AddValue(ResourceStrings.LookupString(1965459813), SerializationHelper.GetSerializationVersion(value.GetType()));
		value.GetObjectData(info, MxSerializationType.Xml);

		MxSerializationInfo.ValueEnumerator values = info.GetEnumerator();
		writer.WriteStartElement(ResourceStrings.LookupString(1965462109));
		while(values.MoveNext())
		{
			IValueStore serializer;
			KeyValuePair<string, object> entry = values.GetCurrent();
			serializer = SerializerFactory.CreateSerializer(entry.Value, writer);
			serializer.StoreNamed(values.GetCurrent().Value, values.GetCurrent().Key);
		}
		writer.WriteEndElement();
	}
	/// <summary>
	/// Consumes the outer start element and the GUID element, then resolves the GUID to a type. A
	/// malformed GUID or a failed lookup is caught, so on a fresh serializer knownType stays null
	/// and ReadBody returns null instead of throwing.
	/// </summary>
	protected override void ReadHeader()
	{

		reader.ReadStartElement(ResourceStrings.LookupString(1965461214));
		try
		{
			Guid typeGuid = new Guid(reader.ReadElementString(ResourceStrings.LookupString(1965461239)));
			knownType = SerializationHelper.FindTypeByGuid(typeGuid);
		}
		catch(Exception)
		{
			reader = reader;
		}
	}
	/// <summary>
	/// Rebuilds the named values in document order. Each child's type attribute gives the kind, the
	/// factory gives a serializer for it, and Retrieve consumes that child. After the wrapper, the
	/// reader must stand on the outer element's end, or an exception is thrown.
	/// </summary>
	protected override object ReadBody()
	{
		// read into mxserial info
		MxSerializationInfo info = new MxSerializationInfo();
		reader.ReadStartElement(ResourceStrings.LookupString(1965462109));

		string name;
		while(reader.IsStartElement(ResourceStrings.LookupString(1965461214)))
		{
			SerializedType kind = ReadTypeAttributes(out name);
			// Object-like and Null children written as empty elements have no body to read, so
			// they become null entries and are skipped.
			if(kind == SerializedType.SerializableGuidObject || kind == SerializedType.Object || kind == SerializedType.Null)
			{
				if(reader.IsEmptyElement)
				{
					info.AddValue(name, null);
					reader.Skip();
					continue;
				}
			}
			IValueStore serializer = SerializerFactory.CreateSerializer(kind, reader);
			NamedValue2 entry = new NamedValue2(name, null);
			info.AddValue(name, serializer.Retrieve());
		}

		// The wrapper's end tag is consumed only when the reader stands on it, which covers a
		// wrapper written as an empty element.
		if(reader.Name.Equals(ResourceStrings.LookupString(1965462109)))
		{
			reader.ReadEndElement();
		}
		if(!reader.Name.Equals(ResourceStrings.LookupString(1965461214)))
		{
			throw new Exception(ResourceStrings.LookupString(1965461144));
		}
		reader.ReadEndElement();
		// use knowntyperead
		if(knownType != null)
		{
			// CreateInstance gets the collected values and the same Xml serialization type that
			// GetObjectData received on the write side.
			return SerializationHelper.CreateInstance(knownType, info, MxSerializationType.Xml);
		}
		return null;
	}
}

// write and read serilaizable object, with knowntype attribute collection

internal sealed class MultiGuidObjectSerializer : XmlSerializerBase
{
	/// <summary>
	/// The first type, in index order, that FindTypeByGuid resolves from the written GUID list.
	/// </summary>
	private Type knownType;
	internal MultiGuidObjectSerializer(XmlWriter output) : base(output)
	{
	}
	internal MultiGuidObjectSerializer(XmlReader input) : base(input)
	{
	}
	/// <summary>
	/// Writes every GUID that GetBaseTypeGuids returns, each tagged with its position as an index
	/// attribute; three GUIDs get indexes 0, 1 and 2. A type with no GUIDs throws
	/// NotSupportedException. The list lets a reader that cannot resolve one GUID try the next.
	/// </summary>
	protected override void WriteMetadata(object value)
	{
		Type type = value.GetType();
		writer.WriteComment(type.Name);

		ICollection<System.Guid> typeGuids = SerializationHelper.GetBaseTypeGuids(type);
		if(typeGuids.Count == 0)
		{
			throw new NotSupportedException(ResourceStrings.LookupString(1965463686));
		}
		writer.WriteStartElement(ResourceStrings.LookupString(1965461339));
		int index = 0;
		foreach(System.Guid typeGuid in typeGuids)
		{
			writer.WriteStartElement(ResourceStrings.LookupString(1965461239));
			writer.WriteAttributeString(ResourceStrings.LookupString(1965461290), index.ToString());
			writer.WriteString(typeGuid.ToString());
			writer.WriteEndElement();
			index++;
		}
		writer.WriteEndElement();
		typeGuids.Clear();
	}
	protected override void WriteBody(object value)
	{
		if(value is IMxSerializable)
		{
			WriteObjectData(value as IMxSerializable);
		}
		else
		{
			throw new ArgumentException(ResourceStrings.LookupString(1965459819));
		}
	}
	/// <summary>
	/// Uses the same body layout as GuidObjectSerializer, so both read it with the same loop.
	/// </summary>
	private void WriteObjectData(IMxSerializable value)
	{
		MxSerializationInfo info = new MxSerializationInfo();
		info.AddValue(ResourceStrings.LookupString(1965459813), SerializationHelper.GetSerializationVersion(value.GetType()));
		value.GetObjectData(info, MxSerializationType.Xml);

		MxSerializationInfo.ValueEnumerator values = info.GetEnumerator();
		writer.WriteStartElement(ResourceStrings.LookupString(1965462109));
		while(values.MoveNext())
		{
			IValueStore serializer;
			KeyValuePair<string, object> entry = values.GetCurrent();
			serializer = SerializerFactory.CreateSerializer(entry.Value, writer);
			serializer.StoreNamed(values.GetCurrent().Value, values.GetCurrent().Key);
		}
		writer.WriteEndElement();
	}
	/// <summary>
	/// Descends to the GUID list and reads every consecutive GUID element into a SortedList keyed
	/// by index, so the order of the elements in the document does not matter. A repeated index
	/// makes SortedList.Add throw. The first GUID in index order that resolves sets knownType; if
	/// either descendant is missing, knownType stays null.
	/// </summary>
	protected override void ReadHeader()
	{

		SortedList<int, Guid> typeGuids;
		knownType = null;
		if(reader.ReadToDescendant(ResourceStrings.LookupString(1965461339)) && reader.ReadToDescendant(ResourceStrings.LookupString(1965461239)))
		{
			typeGuids = new SortedList<int, System.Guid>();
			do
			{
				// A missing index attribute yields null, which Convert.ToInt32 turns into 0.
				int index = System.Convert.ToInt32(reader.GetAttribute(ResourceStrings.LookupString(1965461290)));
				typeGuids.Add(index, new System.Guid(reader.ReadElementContentAsString()));
			}
			while(reader.NodeType == XmlNodeType.Element && reader.Name == ResourceStrings.LookupString(1965461239));
			foreach(System.Guid typeGuid in typeGuids.Values)
			{
				knownType = SerializationHelper.FindTypeByGuid(typeGuid);
				if(knownType != null)
				{
					break;
				}
			}
			typeGuids.Clear();
		}
		reader.ReadEndElement();
	}
	/// <summary>
	/// Same value loop as GuidObjectSerializer.ReadBody. The result is null when no GUID in the
	/// header resolved to a type.
	/// </summary>
	protected override object ReadBody()
	{
		// read into mxserial info
		MxSerializationInfo info = new MxSerializationInfo();
		reader.ReadStartElement(ResourceStrings.LookupString(1965462109));

		string name;
		while(reader.IsStartElement(ResourceStrings.LookupString(1965461214)))
		{
			SerializedType kind = ReadTypeAttributes(out name);
			if(kind == SerializedType.SerializableGuidObject || kind == SerializedType.Object || kind == SerializedType.Null)
			{
				if(reader.IsEmptyElement)
				{
					info.AddValue(name, null);
					reader.Skip();
					continue;
				}
			}
			IValueStore serializer = SerializerFactory.CreateSerializer(kind, reader);
			NamedValue2 entry = new NamedValue2(name, null);
			info.AddValue(name, serializer.Retrieve());
		}

		if(reader.Name.Equals(ResourceStrings.LookupString(1965462109)))
		{
			reader.ReadEndElement();
		}
		if(!reader.Name.Equals(ResourceStrings.LookupString(1965461214)))
		{
			throw new Exception(ResourceStrings.LookupString(1965461144));
		}
		reader.ReadEndElement();
		// use knowntyperead
		System.Console.WriteLine(knownType);
		if(knownType != null)
		{
			return SerializationHelper.CreateInstance(knownType, info, MxSerializationType.Xml);
		}
		return null;
	}
}

// write and read object child as attribute

internal sealed class StringSerializer : XmlSerializerBase
{
	/// <summary>
	/// Stores a string in the same value attribute that PrimitiveSerializer uses, with no
	/// conversion.
	/// </summary>
	internal StringSerializer(XmlWriter output) : base(output)
	{
	}
	internal StringSerializer(XmlReader input) : base(input)
	{
	}
	/// <summary>
	/// A value that is not a string becomes null through the as cast.
	/// </summary>
	protected override void WriteBody(object value)
	{
		WriteString(value as string);
	}
	internal void WriteString(string value)
	{
		writer.WriteAttributeString(ResourceStrings.LookupString(1965459521), value);
	}
	/// <summary>
	/// GetAttribute returns null when the attribute is absent, so a missing value reads back as
	/// null; Read then moves past the element.
	/// </summary>
	protected override object ReadBody()
	{
		string value = reader.GetAttribute(ResourceStrings.LookupString(1965459521));
		reader.Read();
		return value;
	}
}

#endregion

internal static partial class ResourceStrings
{
	/// <summary>
	/// Flags set by the static constructor from the frame that triggered type initialization;
	/// LookupString tests them while it derives state.
	/// </summary>
	private static CallerKind callerKind;
	/// <summary>
	/// Fixed key size for every entry, read from the resource header. The value -1 makes each entry
	/// read its own size before its key.
	/// </summary>
	private static short keyLength;
	/// <summary>
	/// One key read from the header and used for every entry; while it is null, each entry supplies
	/// its own key.
	/// </summary>
	private static byte[] sharedKey;
	/// <summary>
	/// Mixed once from callerCheck and the integrity key. It shifts every entry position and masks
	/// every per-entry key.
	/// </summary>
	private static int seed;
	/// <summary>
	/// Accumulated by the static constructor and zeroed once LookupString folds it into the seed.
	/// </summary>
	private static int callerCheck;
	private static ResourceStreamReader resourceReader;
	private static byte[] publicKeyToken;
	/// <summary>
	/// Built from the caller checks during initialization. Particular values make LookupString
	/// return a fixed text or replace decoded text with a formatted number.
	/// </summary>
	private static int state;
	private static StringCache cache;

	/// <summary>
	/// Runs on first use of the class and classifies the frame that triggered it: reached through
	/// reflection, with no frame, from another assembly, or from this assembly. Each branch sets
	/// one CallerKind flag and folds a different constant into callerCheck. The seed LookupString
	/// later derives, and so every entry position, therefore depends on which caller initialized
	/// the class. NoInlining keeps this method as its own frame.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static ResourceStrings()
	{
		int skip;
		int baseValue = 641196402;
		Type callerType;
		System.Diagnostics.StackFrame frame;
		System.Diagnostics.StackTrace trace;
		MethodBase method;
		int check;
		int mask = -2025826327 ^ baseValue;
		// The cache has to exist before any lookup, because LookupString locks on it.
		cache = new StringCache(baseValue + 944793833 + mask);
		skip = 1;
		// Skipping one frame and taking frame 0 gives the method that triggered initialization
		// rather than this constructor.
		trace = new System.Diagnostics.StackTrace(skip, false);
		skip--;
		frame = trace.GetFrame(skip);
		check = -~-~~-~-~-~((baseValue ^ -2009874324) - mask) ^ ~-(-~~-~-(-~~(1912982769 - baseValue + mask)));
		method = frame == null ? null : frame.GetMethod();
		if(frame != null)
		{
			check ^= -~-~~-(-~~(637130024 + baseValue ^ mask));
		}
		callerType = method == null ? null : method.DeclaringType;
		if(callerType == typeof(System.RuntimeMethodHandle))
		{
			check ^= -2067780098 - baseValue + mask + skip;
			callerKind |= CallerKind.ReflectionInvoke;
		}
		else if(callerType == null)
		{
			callerKind = CallerKind.NoCaller | callerKind;
			check ^= -~-~~-(-~-~~((-2025798507 ^ baseValue) - mask));
		}
		else if(callerType.Assembly != typeof(ResourceStrings).Assembly)
		{
			callerKind = CallerKind.ExternalAssembly | callerKind;
			check ^= 1680204544 + baseValue ^ mask;
		}
		else
		{
			check ^= ~-(-~~-(-~-~~((baseValue ^ -2025801275) - mask))) - skip;
			callerKind |= CallerKind.OwnAssembly;
		}
		// Added rather than assigned, so the value waits until LookupString consumes it.
		callerCheck = check + callerCheck;
	}
	/// <summary>
	/// Expands back-reference compressed bytes from source, starting at offset, until target is
	/// full. Flag bytes say, bit by bit, whether the next item is a literal byte or a two-byte copy
	/// of earlier output.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int written = 0;
		int flags = 0;
		int bit = 128;
		int length = target.Length;
		while(written < length)
		{
			// The mask shifts left each step and reaches 256 after eight steps, so a fresh flag
			// byte is read and its bits are used lowest first. Starting at 128 makes the very
			// first step read a flag byte.
			if((bit = bit << 1) == 256)
			{
				bit = 1;
				flags = source[offset++];
			}
			if((flags & bit) != 0)
			{
				// The first byte's upper six bits give the count plus 3, and its low two bits with
				// the second byte give a 10-bit distance. For bytes 0x0C and 0x05, that is 6 bytes
				// copied from 5 back.
				int count = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 1023;
				offset += 2;
				int from = written - distance;
				// A distance reaching before the start of the output stops decoding and leaves the
				// remaining target bytes zero.
				if(from < 0)
				{
					return;
				}
				// Copying byte by byte lets a copy overlap its own output: distance 1 with count 4
				// repeats the last byte four times.
				while(--count >= 0 && written < length)
				{
					target[written++] = target[from++];
				}
			}
			else
			{
				target[written++] = source[offset++];
			}
		}
	}
	/// <summary>
	/// Returns the text for an id while holding a lock on the shared cache. A cache hit returns at
	/// once. Otherwise, when no reader is open, the resource is opened and seed and state are
	/// derived first. The id and the seed then give a stream position; the entry there is either a
	/// redirect, which replaces id and loops, or a header followed by ciphered bytes.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static string LookupString(int id)
	{
		byte[] redirect;
		long integrityKey;
		int baseValue = 1745393735;
		bool compressed;
		Type callerType;
		Stream resourceStream;
		byte[] data;
		Assembly assembly;
		System.Diagnostics.StackTrace stackTrace;
		byte[] key;
		byte tokenByte;
		bool ascii;
		int position;
		int i, j, length, mixedSeed, formatted;
		Assembly executing;
		System.Diagnostics.StackFrame frame;
		StringCache lockObject;
		StringBuilder builder;
		bool reflected;
		int header;
		char[] chars;
		string text;
		int nameChunk;
		MethodBase method;
		int check, skip;
		bool noCache;
		int offset = -794389250 - baseValue;
		// lockObject keeps the locked instance, so the finally block releases the same one.
		Monitor.Enter(lockObject = cache);
		try
		{
			char[] asciiChars;
			short keyHeader;
			AssemblyName assemblyName;
			short keySize;
			byte[] plain;
			while(true)
			{
				text = cache.GetValue(id);
				if(text != null)
				{
					return text;
				}
				if(resourceReader == null)
				{
					executing = Assembly.GetExecutingAssembly();
					assembly = Assembly.GetCallingAssembly();
					state |= (baseValue ^ -9302644) + offset;
					Assembly owner = executing;
					builder = new StringBuilder();
					nameChunk = -256920313 - baseValue - offset;
					// The resource name is assembled two characters at a time from the low and
					// high halves of computed ints, some pairs in reversed order.
					builder.Append((char)nameChunk).Append((char)(nameChunk >> 16));
					nameChunk = 546784501 ^ baseValue ^ offset;
					builder.Append((char)nameChunk).Append((char)(nameChunk >> 16));
					nameChunk = baseValue + 546669685 - offset;
					builder.Append((char)nameChunk).Append((char)(nameChunk >> 16));
					nameChunk = 527743890 - baseValue + offset;
					builder.Append((char)(nameChunk >> 16)).Append((char)nameChunk);
					nameChunk = baseValue ^ 546391290 ^ offset;
					builder.Append((char)nameChunk).Append((char)(nameChunk >> 16));
					nameChunk = 527678360 - baseValue + offset;
					builder.Append((char)(nameChunk >> 16)).Append((char)nameChunk);
					resourceStream = owner.GetManifestResourceStream(builder.ToString());
					skip = 1;
					// Repeats the caller classification for the method that called LookupString,
					// folding the outcome into state.
					stackTrace = new System.Diagnostics.StackTrace(skip, false);
					state ^= 9797046 ^ baseValue ^ offset | skip;
					skip--;
					frame = stackTrace.GetFrame(skip);
					method = frame == null ? null : frame.GetMethod();
					state ^= skip + (-9790448 - baseValue + offset);
					callerType = method == null ? null : method.DeclaringType;
					if(frame == null)
					{
						state ^= 9845827 ^ baseValue ^ offset;
					}
					reflected = callerType == typeof(System.RuntimeMethodHandle);
					state ^= 794389410 + baseValue + offset;
					if(!reflected)
					{
						reflected = callerType == null;
						if(reflected)
						{
							state ^= -794169967 - baseValue - offset;
						}
					}
					if(reflected == !(stackTrace == null))
					{
						state ^= 32;
					}
					state ^= 794395752 + baseValue + offset | 1 + skip;
					resourceReader = new ResourceStreamReader(resourceStream);
					// The first header value, once unmasked, picks the key mode. Zero means a key
					// length follows, for per-entry keys; any other value is the byte count of one
					// key shared by every entry.
					keyHeader = (short)(resourceReader.ReadInt16() ^ (short)(-~-~-~~-(-~~(baseValue ^ -9780233 ^ offset))));
					if(keyHeader == 0)
					{
						keyLength = (short)(resourceReader.ReadInt16() ^ (short)(-~-~-~~-(-~~(-794370852 - baseValue - offset))));
					}
					else
					{
						sharedKey = resourceReader.ReadBytes(keyHeader);
					}
					assembly = executing;
					try
					{
						// If GetName throws, the name is rebuilt by parsing FullName, which still
						// carries the public key token.
						assemblyName = assembly.GetName();
					}
					catch
					{
						assemblyName = new AssemblyName(assembly.FullName);
					}
					publicKeyToken = assemblyName.GetPublicKeyToken();
					// An unsigned assembly gives an empty token, which is treated as no token.
					if(publicKeyToken != null && publicKeyToken.Length == 0)
					{
						publicKeyToken = null;
					}
					// callerCheck is consumed and cleared, so it is folded into the seed only
					// once.
					mixedSeed = callerCheck;
					callerCheck = 0;
					mixedSeed ^= baseValue ^ 1094885063 ^ offset;
					integrityKey = IntegrityCheck.GetIntegrityKey();
					// Only the low 32 bits of the integrity key take part in the seed.
					mixedSeed ^= (int)((uint)integrityKey);
					mixedSeed ^= 999614296 + baseValue + offset;
					mixedSeed ^= -741848040 - baseValue ^ offset;
					mixedSeed ^= (baseValue ^ 10517934) - offset + -~-~-~~-~(-9790881 - baseValue + offset);
					mixedSeed ^= -~-~~-(-~~((baseValue ^ 287523619) - offset));
					seed = mixedSeed;
					state = state & 1062824564 + baseValue + offset ^ -794382462 - baseValue - offset;
					// If none of the tested CallerKind flags is set, state is forced to one fixed
					// value.
					if(((int)callerKind & ~-~-(-~-~~-~(794389232 + baseValue + offset))) == 0)
					{
						state = (9842742 ^ baseValue) - offset;
					}
				}
				else
				{
					// Later calls reuse the stored seed without repeating the caller checks.
					mixedSeed = seed;
				}
				// This state returns a fixed three-character string without touching the stream.
				if(state == -9746614 - baseValue + offset)
				{
					chars = new char[3];
					chars[0] = (char)((baseValue | 9790632) ^ offset);
					chars[1] = '0';
					chars[2] = (char)(-794389162 - baseValue - offset);
					text = new string(chars);
					return text;
				}
				// The entry position is the id XORed with the seed and constants, so the same id
				// lands elsewhere whenever the seed differs.
				position = id ^ (baseValue + -294669275 ^ offset) ^ mixedSeed;
				position ^= 616935587 - baseValue - offset;
				resourceReader.GetStream().Position = position;
				if(sharedKey != null)
				{
					key = sharedKey;
				}
				else
				{
					if(keyLength == -1)
					{
						// The per-entry key size is masked with the position as well, so it
						// decodes correctly only at the intended offset.
						keySize = (short)(resourceReader.ReadInt16() ^ (baseValue ^ -9788010 ^ offset) ^ position);
					}
					else
					{
						keySize = keyLength;
					}
					if(keySize == 0)
					{
						key = null;
					}
					else
					{
						key = resourceReader.ReadBytes(keySize);
						// Each key byte is XORed with one byte of the seed, cycling upward through
						// its four bytes; key byte 5 uses seed >> 8.
						for(int k = 0; k != key.Length; ++k)
						{
							key[k] ^= (byte)(seed >> ((3 & k) << 3));
						}
					}
				}
				// One particular header value marks a redirect. Its four bytes give a new id, and
				// the loop starts over, checking the cache again for that id.
				header = resourceReader.ReadInt32() ^ position ^ -~~-~-~-~(-1207623326 - baseValue + offset) ^ mixedSeed;
				if(header != (baseValue ^ -9790706 ^ offset))
				{
					break;
				}
				redirect = resourceReader.ReadBytes(4);
				id = 403443497 - baseValue - offset ^ mixedSeed;
				// The redirect bytes are combined in the order 2, 0, 3, 1 from lowest to highest
				// byte before the XOR.
				id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
			}
			// Three header bits are flags for no caching, compression and one-byte characters; the
			// bits left after the mask are the stored byte count.
			noCache = (header & (546661616 ^ baseValue ^ offset)) != 0;
			compressed = (header & (1353094398 - baseValue - offset)) != 0;
			ascii = (header & (1868131074 + baseValue + offset)) != 0;
			header &= -525953795 - baseValue - offset;
			// Deciphers in place. ApplyCipher reads key bytes 0 to 2, so the key needs at least
			// three bytes.
			data = ByteCipher.ApplyCipher(key, resourceReader.ReadBytes(header));
			// Whether the token is mixed in depends on both its presence and state. Each byte is
			// XORed with a token byte, cycling through the first eight, rotated left by three
			// bits: 0x81 becomes 0x0C.
			if((publicKeyToken != null) != (state != (baseValue ^ -9301112) + offset))
			{
				for(i = 0; i < header; i++)
				{
					tokenByte = publicKeyToken[7 & i];
					tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
					data[i] ^= tokenByte;
				}
			}
			// check is derived from state and decides both the character width and whether the
			// text is replaced below.
			check = state - 12;
			if(!compressed)
			{
				length = header;
				plain = data;
			}
			else
			{
				// Compressed data begins with the plain length in bytes 2, 0, 3, 1 from lowest to
				// highest. Bytes 01 02 03 04 give 0x02010403; decompression starts after these
				// four bytes.
				length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				plain = new byte[length];
				Decompress(data, 4, plain);
			}
			// One-byte text is widened per byte only when check has the expected value; otherwise
			// the bytes are read as UTF-16 little-endian.
			if(ascii && check == (-795996908 - baseValue ^ offset))
			{
				asciiChars = new char[length];
				for(j = 0; j < length; ++j)
				{
					asciiChars[j] = (char)plain[j];
				}
				text = new string(asciiChars);
			}
			else
			{
				text = System.Text.Encoding.Unicode.GetString(plain, 0, plain.Length);
			}
			check += baseValue + 9790703 - offset + (check & 3) << 5;
			// When check has any other value, the text is replaced by a number derived from id and
			// header, formatted with a one-character format string.
			if(check != (9305194 ^ baseValue ^ offset))
			{
				formatted = id + header ^ 795325818 + baseValue + offset ^ check & (baseValue ^ 9789949 ^ offset);
				builder = new StringBuilder();
				nameChunk = -9790488 - baseValue + offset;
				builder.Append((char)(byte)nameChunk);
				text = formatted.ToString(builder.ToString());
			}
			// Entries flagged as not cacheable are decoded again on every call. Cached text is
			// interned, so each lookup of that id returns the same instance.
			if(!noCache)
			{
				text = string.Intern(text);
				cache.SetValue(id, text);
				// At one set cache count, the stream and key material are released. A later miss
				// finds resourceReader null and initializes again.
				if(cache.GetCount() == baseValue + 9790822 - offset)
				{
					resourceReader.CloseStream();
					resourceReader = null;
					publicKeyToken = null;
					sharedKey = null;
				}
			}
			return text;
		}
		finally
		{
			Monitor.Exit(lockObject);
		}
	}

	/// <summary>
	/// Reads little-endian values from the resource stream through a reused four-byte buffer.
	/// </summary>
	private sealed class ResourceStreamReader
	{
		
		private Stream stream;
		private byte[] buffer;
		public ResourceStreamReader(Stream input)
		{
			stream = input;
			buffer = new byte[4];
		}
		public Stream GetStream()
		{
			return stream;
		}
		/// <summary>
		/// Bytes 0x34 then 0x12 give 0x1234.
		/// </summary>
		public short ReadInt16()
		{
			FillBuffer(2);
			return (short)(buffer[0] | (buffer[1] << 8));
		}
		public int ReadInt32()
		{
			FillBuffer(4);
			return (buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
		}
		private void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}
		/// <summary>
		/// Loops until exactly count bytes are buffered, because one Read may return fewer. An end
		/// of stream before that throws EndOfStreamException; a single byte goes through ReadByte
		/// instead.
		/// </summary>
		private void FillBuffer(int count)
		{
			int filled = 0;
			int read = 0;
			if(count == 1)
			{
				read = stream.ReadByte();
				if(read == -1)
				{
					ThrowEndOfStream();
				}
				buffer[0] = (byte)read;
				return;
			}
			do
			{
				read = stream.Read(buffer, filled, count - filled);
				if(read == 0)
				{
					ThrowEndOfStream();
				}
				filled += read;
			}while(filled < count);
		}
		/// <summary>
		/// The fields are cleared before Close, so this reader no longer refers to the stream.
		/// </summary>
		public void CloseStream()
		{
			Stream current = stream;
			stream = null;
			if(current != null)
			{
				current.Close();
			}
			buffer = null;
		}
		/// <summary>
		/// Unlike FillBuffer, a short stream does not throw here. The result is trimmed to the
		/// bytes actually read, so asking for 10 bytes with 6 left returns 6.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			if(count < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] result = new byte[count];
			int total = 0;
			do
			{
				int read = stream.Read(result, total, count);
				if(read == 0)
				{
					break;
				}
				total += read;
				count -= read;
			}while(count > 0);
			if(total != result.Length)
			{
				byte[] shortened = new byte[total];
				Buffer.BlockCopy(result, 0, shortened, 0, total);
				result = shortened;
			}
			return result;
		}
	}

	/// <summary>
	/// Maps int ids to strings in an open-addressing table with linear probing. Slots start at key
	/// &amp; (size - 1), so the size must stay a power of two, and a null Value marks an empty
	/// slot. Entries are never removed, so probe chains stay unbroken.
	/// </summary>
	[System.Reflection.DefaultMember("Item")]
	internal sealed class StringCache
	{
		internal struct CacheEntry
		{
			public int Key;
			public string Value;
		}
		
		
		private CacheEntry[] entries;
		private int count;
		public StringCache()
		{
			entries = new CacheEntry[16];
		}
		/// <summary>
		/// Doubles from 16 until the size reaches twice the capacity; a capacity of 20 gives 64. If
		/// doubling overflows to a negative size, 16 is used instead.
		/// </summary>
		public StringCache(int capacity)
		{
			int size = 16;
			capacity <<= 1;
			for(; size < capacity && size > 0; size <<= 1)
			{
			}
			if(size < 0)
			{
				size = 16;
			}
			entries = new CacheEntry[size];
		}
		public int GetCount()
		{
			return count;
		}
		/// <summary>
		/// Doubles the table and reinserts every occupied slot at its new home, recounting entries
		/// as it goes. If doubling overflows, the table is left as it is.
		/// </summary>
		private void Grow()
		{
			CacheEntry[] oldEntries = entries;
			int oldSize = oldEntries.Length;
			int newSize = oldSize * 2;
			if(newSize <= 0)
			{
				return;
			}
			CacheEntry[] newEntries = new CacheEntry[newSize];
			int newCount = 0;
			for(int i = 0; i < oldSize; i++)
			{
				string value = oldEntries[i].Value;
				if(value != null)
				{
					int key = oldEntries[i].Key;
					int slot = key & (newSize - 1);
					while(true)
					{
						if(newEntries[slot].Value == null)
						{
							newEntries[slot].Value = value;
							newEntries[slot].Key = key;
							newCount++;
							break;
						}
						slot++;
						if(slot >= newSize)
						{
							slot = 0;
						}
					}
				}
			}
			entries = newEntries;
			count = newCount;
		}
		/// <summary>
		/// Probes from the home slot until it finds the key or an empty slot. The table is never
		/// more than half full, so the loop always stops.
		/// </summary>
		public string GetValue(int key)
		{
			CacheEntry[] table = entries;
			int size = table.Length;
			int slot = key & (size - 1);
			string value = null;
			while(true)
			{
				if(table[slot].Key == key)
				{
					value = table[slot].Value;
					break;
				}
				if(table[slot].Value == null)
				{
					break;
				}
				slot++;
				if(slot >= size)
				{
					slot = 0;
				}
			}
			return value;
		}
		/// <summary>
		/// Overwrites an existing key in place or fills the first empty slot. Only a new key raises
		/// the count, and passing half the table calls Grow, so a 16-slot table grows to 32 when
		/// the ninth key arrives.
		/// </summary>
		public void SetValue(int key, string value)
		{
			CacheEntry[] table = entries;
			int size = table.Length;
			int limit = size >> 1;
			int slot = key & (size - 1);
			while(true)
			{
				int existingKey = table[slot].Key;
				bool empty = table[slot].Value == null;
				if(existingKey == key || empty)
				{
					table[slot].Value = value;
					if(empty)
					{
						table[slot].Key = key;
						count++;
						if(count > limit)
						{
							Grow();
						}
					}
					return;
				}
				slot++;
				if(slot >= size)
				{
					slot = 0;
				}
			}
		}
	}

}

internal static class ByteCipher
{
	
	/// <summary>
	/// Deciphers data in place and returns the same array. Each byte is XORed with key[1], the
	/// previous input byte plus 3, and one byte from a linear congruential stream seeded from
	/// key[0], key[2] and the length. Feedback uses each byte before it is changed.
	/// </summary>
	public static byte[] ApplyCipher(byte[] key, byte[] data)
	{
		byte mix = key[1];
		int length = data.Length;
		// Precedence makes this (length + 11) ^ (mix + 7); length 5 with mix 0 gives 16 ^ 7 = 23.
		byte previous = (byte)(length + 11 ^ mix + 7);
		uint state = (uint)(key[0] | ((uint)key[2] << 8)) + ((uint)previous << 3);
		ushort stream = 0;
		for(int i = 0; i < length; i++)
		{
			if((i & 1) == 0)
			{
				// A linear congruential step modulo 2^32 whose top 16 bits feed two data bytes,
				// low byte first, because the low bits of such a generator repeat quickly.
				state = state * 214013U + 2531011U;
				stream = (ushort)(state >> 16);
			}
			byte streamByte = (byte)stream;
			stream >>= 8;
			byte current = data[i];
			data[i] = (byte)(current ^ mix ^ (previous + 3) ^ streamByte);
			previous = current;
		}
		return data;
	}

}
