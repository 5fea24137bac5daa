/*
 * Builds GenICam register description XML for the tests. Document wraps node markup in a
 * RegisterDescription root with a schema namespace suffix, the shared header attributes and the
 * schema version attributes. Camera11 fills that root with Camera11Nodes plus any extra nodes, and
 * Reader turns the string into a UTF-8 stream reader for the factory.
 */
using System.Text;

namespace MotionCatalyst.Tests.GenICam;

/// <summary>Small GenICam device descriptions written for the tests.</summary>
internal static class GenICamXml
{
    /// <summary>
    /// The description tests assert these values: ModelName TestCam, VendorName Acme and
    /// MinorVersion 2.
    /// </summary>
    private const string Header =
        "ModelName=\"TestCam\" VendorName=\"Acme\" StandardNameSpace=\"None\" MajorVersion=\"1\" MinorVersion=\"2\" SubMinorVersion=\"3\" ProductGuid=\"p\" VersionGuid=\"v\"";

    /// <summary>Schema 1.1 description: Integer, IntReg, Enumeration, Boolean, Command, Category, Port and a
    /// formula node inside a nested group.</summary>
    public const string Camera11Nodes = """
  <Category Name="Root">
    <pFeature>Width</pFeature>
    <pFeature>PixelFormat</pFeature>
    <pFeature>AcquisitionStart</pFeature>
  </Category>
  <Integer Name="Width">
    <ToolTip>Image width</ToolTip>
    <pIsLocked>TLParamsLocked</pIsLocked>
    <pValue>WidthReg</pValue>
    <Min>16</Min>
    <pMax>WidthMax</pMax>
    <Inc>16</Inc>
  </Integer>
  <Integer Name="WidthMax"><Value>1920</Value></Integer>
  <Integer Name="TLParamsLocked"><Value>0</Value></Integer>
  <IntReg Name="WidthReg">
    <Address>0x100</Address>
    <Length>4</Length>
    <AccessMode>RW</AccessMode>
    <pPort>Device</pPort>
    <Sign>Unsigned</Sign>
    <Endianess>BigEndian</Endianess>
  </IntReg>
  <Enumeration Name="PixelFormat">
    <EnumEntry Name="EnumEntry_PixelFormat_Mono8"><Value>17301505</Value><Symbolic>Mono8</Symbolic></EnumEntry>
    <EnumEntry Name="EnumEntry_PixelFormat_BayerRG8"><pIsAvailable>ColorAvailable</pIsAvailable><Value>17301513</Value><Symbolic>BayerRG8</Symbolic></EnumEntry>
    <Value>17301505</Value>
    <pSelected>Width</pSelected>
  </Enumeration>
  <Boolean Name="ColorAvailable"><Value>true</Value></Boolean>
  <Command Name="AcquisitionStart"><pValue>AcqStartReg</pValue><CommandValue>1</CommandValue></Command>
  <Command Name="AcquisitionStop"><pValue>AcqStartReg</pValue><pCommandValue>StopValue</pCommandValue></Command>
  <Integer Name="StopValue"><Value>2</Value></Integer>
  <IntReg Name="AcqStartReg">
    <Address>0x200</Address>
    <Length>4</Length>
    <AccessMode>WO</AccessMode>
    <pPort>Device</pPort>
    <Sign>Unsigned</Sign>
    <Endianess>BigEndian</Endianess>
  </IntReg>
  <Group Comment="Outer">
    <Group Comment="Inner">
      <IntSwissKnife Name="WidthTimesTwo">
        <pVariable Name="W">Width</pVariable>
        <Formula>W*2</Formula>
      </IntSwissKnife>
    </Group>
  </Group>
  <Port Name="Device"/>
""";

    public static string Document(string schemaNamespace, string schemaVersion, string nodes)
    {
        // Only a version with three parts gives attributes. For example, "1.1.0" gives major 1,
        // minor 1 and sub-minor 0. An empty string or any other part count leaves the version
        // attributes out.
        var parts = schemaVersion.Split('.');
        var versions = parts.Length == 3
            ? $"SchemaMajorVersion=\"{parts[0]}\" SchemaMinorVersion=\"{parts[1]}\" SchemaSubMinorVersion=\"{parts[2]}\""
            : "";
        // The node markup is inserted verbatim inside the root, and the namespace suffix selects
        // which schema model the factory uses.
        return $"""
<?xml version="1.0" encoding="utf-8"?>
<RegisterDescription xmlns="http://www.genicam.org/GenApi/{schemaNamespace}" {Header} {versions}>
{nodes}
</RegisterDescription>
""";
    }

    /// <summary>
    /// Extra nodes go after the Port and inside the same root, so they can reuse or refer to the
    /// standard node names.
    /// </summary>
    public static string Camera11(string extraNodes = "") => Document("Version_1_1", "1.1.0", Camera11Nodes + extraNodes);

    /// <summary>
    /// The reader owns its MemoryStream. UTF-8 here matches the encoding declared in the XML
    /// header.
    /// </summary>
    public static StreamReader Reader(string xml) => new(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
}
