/*
 * Loads the XML from GenICamXml through GenApiDescriptionFactory and checks the node model it
 * builds. For schema 1.1, node attributes and references are kept as text; schema 1.0 is read into
 * its own model types. Other schema versions and other document roots are refused. An unknown name
 * and a node of the wrong kind fail in different ways, and so do missing or duplicate node names.
 * DeserializeCached reuses a description when the bytes have the same content.
 */
using System.Text;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MelraLin.Video.GenICam.GenApi;
using Xunit;

namespace MotionCatalyst.Tests.GenICam;

public class GenApiDescriptionTests
{
    /// <summary>
    /// Every test except the cache test goes through Reader, which wraps the string in a UTF-8
    /// stream.
    /// </summary>
    private static IGenApiDescription Load(string xml) => GenApiDescriptionFactory.Deserialize(GenICamXml.Reader(xml));

    [Fact]
    public void Schema11_NodesOfEveryKindAreFoundByNameWithTheirValues()
    {
        var description = Load(GenICamXml.Camera11());

        // These values come from the root's header attributes, so MinorVersion is the device's "2"
        // and not the schema's minor version.
        Assert.Equal("TestCam", description.Description.ModelName);
        Assert.Equal("Acme", description.Description.VendorName);
        Assert.Equal("2", description.Description.MinorVersion);

        var width = Assert.IsType<MelraLin.Video.GenICam.GenApi2.IntegerType>(description.GetInteger("Width"));
        // Numbers stay as text, and the p-prefixed references stay as node names; they are not
        // resolved to nodes.
        Assert.Equal(("16", "16", "WidthMax", "WidthReg", "TLParamsLocked", "Image width"),
            (width.Min, width.Inc, width.PMax, width.PValue, width.PIsLocked, width.ToolTip));

        var register = description.GetIntReg("WidthReg");
        // Address is a list, of which this register has one. The text "RW" maps to AccessT.Rw.
        Assert.Equal(("0x100", "4", "Device", AccessT.Rw, EndianessT.BigEndian, SignT.Unsigned),
            (register.Address.Single(), register.Length, register.PPort, register.AccessMode, register.Endianess, register.Sign));

        var pixelFormat = description.GetEnumeration("PixelFormat");
        // Entries keep their document order, with the symbolic name paired with the value text.
        Assert.Equal(new[] { ("Mono8", "17301505"), ("BayerRG8", "17301513") },
            pixelFormat.Entries.Select(e => (e.Symbolic, e.Value)));
        Assert.Equal("ColorAvailable", pixelFormat.Entries[1].PIsAvailable);
        Assert.Equal(new[] { "Width" }, pixelFormat.PSelected);

        Assert.True(description.GetBoolean("ColorAvailable").Value);

        var start = description.GetCommand("AcquisitionStart");
        Assert.Equal(("1", "AcqStartReg"), (start.CommandValue, start.PValue));

        var category = description.Get<MelraLin.Video.GenICam.GenApi2.CategoryType>("Root");
        Assert.Equal(new[] { "Width", "PixelFormat", "AcquisitionStart" }, category.PFeature);

        // Declared two groups deep: still indexed like a root node.
        var formula = description.GetIntSwissKnife("WidthTimesTwo");
        Assert.Equal("W*2", formula.Formula);
        Assert.Equal(("W", "Width"), (formula.PVariable.Single().Name, formula.PVariable.Single().Value));

        Assert.NotNull(description.Get("Device"));
        // The 13 named nodes are Root, Width, WidthMax, TLParamsLocked, WidthReg, PixelFormat,
        // ColorAvailable, AcquisitionStart, AcquisitionStop, StopValue, AcqStartReg, WidthTimesTwo
        // and Device. Enum entries and groups are not counted.
        Assert.Equal(13, description.Nodes.Count);
    }

    [Fact]
    public void Schema10_IsReadIntoTheVersion10Model()
    {
        // The Version_1_0 namespace with schema 1.0.0 selects the older model. Offset sits inside
        // a group to show that nesting is flattened here too.
        var xml = GenICamXml.Document("Version_1_0", "1.0.0", """
  <Integer Name="Gain"><Value>3</Value><Min>0</Min><Max>24</Max></Integer>
  <Group Comment="G"><Integer Name="Offset"><Value>1</Value></Integer></Group>
""");

        var description = Load(xml);

        var gain = Assert.IsType<MelraLin.Video.GenICam.GenApi1.IntegerType>(description.GetInteger("Gain"));
        Assert.Equal(("0", "24"), (gain.Min, gain.Max));
        Assert.NotNull(description.GetInteger("Offset"));
    }

    [Theory]
    [InlineData("Version_1_1", "1.2.0")]
    [InlineData("Version_1_1", "2.1.0")]
    [InlineData("Version_1_1", "")]
    public void UnsupportedSchemaVersion_Throws(string ns, string version)
    {
        // Each case uses the 1.1 namespace. With an empty version, the split gives one part, so no
        // schema version attributes are written; this case throws as well.
        var xml = GenICamXml.Document(ns, version, "<Integer Name=\"Gain\"><Value>3</Value></Integer>");

        Assert.Throws<NotImplementedException>(() => Load(xml));
    }

    [Fact]
    public void DocumentWithAnotherRoot_IsRejected()
    {
        // The root element is Camera rather than RegisterDescription, which is refused with
        // NotSupportedException, not NotImplementedException.
        var xml = "<?xml version=\"1.0\"?><Camera SchemaMajorVersion=\"1\" SchemaMinorVersion=\"1\"/>";

        Assert.Throws<NotSupportedException>(() => Load(xml));
    }

    [Fact]
    public void Lookup_UnknownNameOrWrongKind_FailsDistinctly()
    {
        var description = Load(GenICamXml.Camera11());

        // A missing name throws GenICamNodeNotFoundException and carries the name in
        // Data["nodeName"]. A name that exists with the wrong type throws
        // InvalidOperationException naming the node. TryGet returns null in both cases.
        var notFound = Assert.Throws<GenICamNodeNotFoundException>(() => description.GetInteger("Height"));
        Assert.Equal("Height", notFound.Data["nodeName"]);
        var wrongKind = Assert.Throws<InvalidOperationException>(() => description.GetInteger("PixelFormat"));
        Assert.Contains("PixelFormat", wrongKind.Message);
        Assert.Null(description.TryGet<IIntegerType>("PixelFormat"));
        Assert.Null(description.TryGet<IIntegerType>("Height"));
    }

    [Theory]
    [InlineData("<Boolean Name=\"Width\"><Value>false</Value></Boolean>", "Duplicate GenICam node name 'Width'")]
    [InlineData("<Group Comment=\"G\"><Integer Name=\"WidthMax\"><Value>1</Value></Integer></Group>", "Duplicate GenICam node name 'WidthMax'")]
    [InlineData("<Integer><Value>1</Value></Integer>", "is missing a Name")]
    public void BadNodeNames_FailTheLoad(string extraNode, string message)
    {
        // The extra node is appended after the standard nodes. A duplicate is caught even inside a
        // group, and a node without a Name fails the whole load.
        var error = Assert.Throws<InvalidOperationException>(() => Load(GenICamXml.Camera11(extraNode)));

        Assert.Contains(message, error.Message);
    }

    [Fact]
    public void DeserializeCached_SameBytesGiveTheSameDescription()
    {
        var bytes = Encoding.UTF8.GetBytes(GenICamXml.Camera11());
        var other = Encoding.UTF8.GetBytes(GenICamXml.Camera11("<Integer Name=\"Extra\"><Value>1</Value></Integer>"));

        var first = GenApiDescriptionFactory.DeserializeCached(bytes);
        // The clone has equal content but is a different array, so getting the same object back
        // shows the cache compares contents, not references.
        var again = GenApiDescriptionFactory.DeserializeCached((byte[])bytes.Clone());
        var different = GenApiDescriptionFactory.DeserializeCached(other);

        Assert.Same(first, again);
        Assert.NotSame(first, different);
        Assert.NotNull(different.TryGet<IIntegerType>("Extra"));
    }
}
