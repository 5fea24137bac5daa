/*
 * Describes one GenApi port as a plain object whose properties the LiquidTechnologies XmlObjects
 * attributes bind to child elements and XML attributes of a PortType entry in the GenApi
 * Version_1_0 namespace. The class holds no logic and no shared state, so reading and writing
 * depend only on those attribute declarations. Each property is optional except Name. Optional
 * enum settings are nullable, so an absent element stays distinguishable from one set to its
 * schema default. Several string properties carry regular-expression patterns that constrain their
 * text without converting it.
 */
using System;
using System.Diagnostics;
using System.Xml.Schema;
using LiquidTechnologies.XmlObjects;
using System.ComponentModel;
using LiquidTechnologies.XmlObjects.Attribution;


namespace MelraLin.Video.GenICam.GenApi1 {
    /// <summary>
    /// This complex type is used to describe ports in the device
    /// 
    /// schema name: GenApi
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("PortType", "http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplay("{Name}")]
    public class PortTypeCt {
        /// <summary>
        /// The pattern accepts only whole pairs of hex digits: "0A1B" matches as two pairs, while
        /// "ABC" fails because its third digit has no partner; the value is kept as text, not
        /// parsed into a number.
        /// </summary>
        [LxElementValueAttribute("ChunkID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string ChunkID { get; set; }
        [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }
        [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
        public string DisplayName { get; set; }
        /// <summary>
        /// Uses the same even-length hex-pair pattern as ChunkID, so an identifier such as "F0" is
        /// valid but "F" is not.
        /// </summary>
        [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }
        [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }
        /// <summary>
        /// Null means the element was not present; the "RW" default is only declared in the
        /// attribute, and nothing in this class assigns it.
        /// </summary>
        [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
        public Access_TEnum? ImposedAccessMode { get; set; }
        /// <summary>
        /// An empty namespace string binds this to an unqualified XML attribute on the element
        /// rather than to a child element; unlike NameSpace_ it declares no default.
        /// </summary>
        [LxAttributeAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
        public MergePriority_T1Enum? MergePriority { get; set; }
        /// <summary>
        /// Declared default is "Custom", with whitespace collapsed before the token is matched to
        /// the enum.
        /// </summary>
        [LxAttributeAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// This and the other p-prefixed strings share the identifier pattern
        /// "[A-Za-z][0-9A-Za-z_]*", so a value like "Port_1" fits and "1Port" does not, because the
        /// first character must be a letter.
        /// </summary>
        [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }
        [LxElementValueAttribute("pChunkID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PChunkID { get; set; }
        [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }
        [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }
        /// <summary>
        /// Null when absent; the attribute declares "No" as the schema default.
        /// </summary>
        [LxElementValueAttribute("SwapEndianess", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
        public YesNo_TEnum? SwapEndianess { get; set; }
        [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }
        [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
        public Visibility_TEnum? Visibility { get; set; }
        /// <summary>
        /// The only required member. It starts as an empty string rather than null, and the
        /// identifier pattern needs at least one letter, so "" does not satisfy it until a real
        /// name is assigned.
        /// </summary>
        [LxAttributeAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";
    }
}
