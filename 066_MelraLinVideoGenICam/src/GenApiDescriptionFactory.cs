/*
 * Turns GenICam XML into a description object. The root element's schema attributes are read
 * first, the stream is rewound, and the version picks the XmlSerializer and wrapper type: 1.0 uses
 * GenApi1 and 1.1 uses the GenApi2 model aliased as MeParam. DeserializeCached adds a process-wide
 * cache keyed by the exact bytes, so equal inputs return the same shared instance.
 */
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Serialization;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.GenICam.GenApi1;
using MeParam = MelraLin.Video.GenICam.GenApi2;

namespace MelraLin.Video.GenICam;

public static class GenApiDescriptionFactory
{
    private static readonly XmlSerializer DeserializerGenApi2 = new(typeof(MeParam.RegisterDescription));
    private static readonly XmlSerializer DeserializerGenApi1 = new(typeof(GenApi1.RegisterDescription));

    // Caching by exact XML bytes avoids re-parsing categories for repeated camera attaches/reconnects.
    private static readonly ConcurrentDictionary<XmlBytesKey, IGenApiDescription> DescriptionCache = new();

    /// <summary>
    /// Cache key that compares XML by content. The hash is computed once from all bytes, and
    /// equality checks the hash before doing a full byte comparison.
    /// </summary>
    private sealed class XmlBytesKey : IEquatable<XmlBytesKey>
    {
        internal readonly byte[] Bytes;
        private readonly int _hash;

        public XmlBytesKey(byte[] bytes, bool copyBytes)
        {
            // Lookup keys borrow the caller's array, while stored keys take a copy so later
            // changes to that buffer cannot alter a key already in the dictionary.
            Bytes = copyBytes ? (byte[])bytes.Clone() : bytes;
            var h = new HashCode();
            h.AddBytes(Bytes);
            _hash = h.ToHashCode();
        }

        public bool Equals(XmlBytesKey? other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (other is null) return false;
            if (_hash != other._hash) return false;
            return Bytes.AsSpan().SequenceEqual(other.Bytes);
        }

        public override bool Equals(object? obj) => Equals(obj as XmlBytesKey);

        public override int GetHashCode() => _hash;
    }

    public static IGenApiDescription Deserialize(string cameraXML)
    {
        // The string is opened as a file path, not parsed as XML text.
        using var streamReader = new StreamReader(cameraXML);
        return Deserialize(streamReader);
    }
    public static IGenApiDescription Deserialize(StreamReader streamReader)
    {
        var schemaVersion = ParseSchemaVersion(streamReader);
        streamReader.BaseStream.Seek(0, SeekOrigin.Begin); //it is important to move back to beginning of stream since the reader advanced to read schema version
        // The StreamReader still holds characters buffered during the version read. Without
        // discarding them, the serializer would start mid-document.
        streamReader.DiscardBufferedData();

        // Example: SchemaMajorVersion 1 and SchemaMinorVersion 1 give Version(1,1,0) and the
        // GenApi2 path. Missing attributes give 0.0.0 and fall through to the exception below, as
        // does 1.2.
        if (schemaVersion != null && schemaVersion.Major == 1)
        {
            switch (schemaVersion.Minor)
            {
                case 0:
                    {
                        var genApiXml = (GenApi1.RegisterDescription)DeserializerGenApi1.Deserialize(streamReader) ?? throw new NullReferenceException();
                        return new GenApi1Description(genApiXml);
                    }
                case 1:
                    {
                        var genApiXml = (MeParam.RegisterDescription)DeserializerGenApi2.Deserialize(streamReader) ?? throw new NullReferenceException();
                        return new GenApi2Description(genApiXml);
                    }
            }
        }
        throw new NotImplementedException($"The provided camera schema has a version that is not supported").AddData(schemaVersion, "schemaVersion");
    }

    /// <summary>
    /// Deserializes a GenICam description from raw UTF-8 XML bytes, using a bytes-keyed cache.
    /// Identical feature lists (same camera model / same XML bytes) reuse one immutable instance
    /// instead of re-walking every category on each attach.
    /// </summary>
    public static IGenApiDescription DeserializeCached(byte[] xmlBytes)
    {
        ArgumentNullException.ThrowIfNull(xmlBytes);

        var lookupKey = new XmlBytesKey(xmlBytes, copyBytes: false);
        if (DescriptionCache.TryGetValue(lookupKey, out var cached))
            return cached;

        // Only copy bytes that we actually store on miss (SDK buffers are ephemeral).
        var storeKey = new XmlBytesKey(xmlBytes, copyBytes: true);
        using var ms = new MemoryStream(storeKey.Bytes, writable: false);
        using var sr = new StreamReader(ms);
        var desc = Deserialize(sr);
        // If another thread stored the same bytes first, GetOrAdd returns that instance and this
        // parse is dropped, so all callers share one object.
        return DescriptionCache.GetOrAdd(storeKey, desc);
    }

    /// <summary>Test helper: clears the bytes-keyed description cache.</summary>
    internal static void ClearDescriptionCacheForTesting()
        => DescriptionCache.Clear();

    private static Version? ParseSchemaVersion(StreamReader streamReader)
    {
        var xmlReader = XmlReader.Create(streamReader);
        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element)
                break;
        }

        // If the document has no element at all, the loop ends with an empty Name and this check
        // rejects it.
        if (xmlReader.Name != "RegisterDescription")
            throw new NotSupportedException("The given stream does not contain a RegisterDescription root node");

        // A non-numeric attribute value makes int.Parse throw FormatException.
        var major = int.Parse(xmlReader.GetAttribute("SchemaMajorVersion") ?? "0");
        var minor = int.Parse(xmlReader.GetAttribute("SchemaMinorVersion") ?? "0");
        var subMinor = int.Parse(xmlReader.GetAttribute("SchemaSubMinorVersion") ?? "0");
        return new Version(major, minor, subMinor);
    }

}
