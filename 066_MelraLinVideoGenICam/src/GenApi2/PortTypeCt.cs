/*
 * Maps one port element of a schema 1.1 device description to an object through LiquidTechnologies
 * XmlObjects attributes. It has five optional child elements and the required Name attribute, and
 * each is read and written as a plain string.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    /// <summary>
    /// Maps the schema's PortType: a port of the device, named by Name, optionally tied to a chunk.
    /// </summary>
    [LxSimpleComplexTypeDefinition("PortType", "http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class PortTypeCt
    {
        /// <summary>
        /// Must be one or more pairs of hex digits: "0A1B" (two pairs) matches, but "ABC" (odd
        /// count) does not.
        /// </summary>
        [LxElementValue("ChunkID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string ChunkID { get; set; }

        /// <summary>
        /// Optional, but if present it must hold at least one character.
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }

        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Takes an identifier of the same form as Name, not hex digit pairs like ChunkID.
        /// </summary>
        [LxElementValue("pChunkID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PChunkID { get; set; }

        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null. A valid value begins with a letter, followed
        /// by letters, digits or underscores, such as "Device_1".
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";
    }
}
