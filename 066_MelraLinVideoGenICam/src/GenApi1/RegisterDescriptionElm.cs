/*
 * Models the root RegisterDescription element of a GenApi Version_1_0 register description. The
 * LiquidTechnologies XmlObjects attributes map required header values to XML attributes and each
 * kind of feature node to its own list of child elements. Every list is get-only and created empty
 * at construction, so a missing element type yields an empty list instead of null, and callers add
 * items rather than replace the list. Header strings default to "" except the schema version
 * fields. The class also implements IRegisterDescriptionElm, which is declared elsewhere.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Schema;
using LiquidTechnologies.XmlObjects;
using System.ComponentModel;
using LiquidTechnologies.XmlObjects.Attribution;
using MelraLin.Video.GenICam.GenApi;


namespace MelraLin.Video.GenICam.GenApi1 {
    /// <summary>
    /// This is the root element for the register description file
    /// 
    /// schema name: GenApi
    /// </summary>
    [LxSimpleElementDefinitionAttribute("RegisterDescription", "http://www.genicam.org/GenApi/Version_1_0", ElementScopeType.Global)]
    [DebuggerDisplay("{VendorName} {ModelName}")]
    public class RegisterDescriptionElm
        : IRegisterDescriptionElm {
        /// <summary>
        /// Required and non-nullable, so an unset value is the enum's default member rather than
        /// "absent". The enum type comes from the GenApi2 namespace even though this class belongs
        /// to GenApi1.
        /// </summary>
        [LxAttributeAttribute("StandardNameSpace", "", LxValueType.Enum, XsdType.XsdToken, Required = true, WhiteSpace = WhiteSpaceType.Collapse)]
        public GenApi2.StandardNameSpace_TEnum StandardNameSpace { get; set; }
        [LxAttributeAttribute("ToolTip", "", LxValueType.Value, XsdType.XsdString)]
        public string ToolTip { get; set; }
        /// <summary>
        /// A MaxOccurs of 0x7fffffff equals int.MaxValue, which serves as an unbounded count. This
        /// holds for every list below, and MinOccurs = 0 lets each list stay empty.
        /// </summary>
        [LxElementCtAttribute("AdvFeatureLock", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<DcamLockTypeCt> AdvFeatureLocks { get; } = new List<DcamLockTypeCt>();
        [LxElementCtAttribute("Boolean", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<BooleanTypeCt> Booleans { get; } = new List<BooleanTypeCt>();
        [LxElementCtAttribute("Category", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<CategoryTypeCt> Categories { get; } = new List<CategoryTypeCt>();
        [LxElementCtAttribute("Command", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<CommandTypeCt> Commands { get; } = new List<CommandTypeCt>();
        [LxElementCtAttribute("ConfRom", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<ConfRomTypeCt> ConfRoms { get; } = new List<ConfRomTypeCt>();
        [LxElementCtAttribute("Converter", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<ConverterTypeCt> Converters { get; } = new List<ConverterTypeCt>();
        [LxElementCtAttribute("EnumEntry", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<EnumEntryTypeCt> EnumEntries { get; } = new List<EnumEntryTypeCt>();
        [LxElementCtAttribute("Enumeration", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<EnumerationTypeCt> Enumerations_ { get; } = new List<EnumerationTypeCt>();
        [LxElementCtAttribute("FloatReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<FloatRegTypeCt> FloatRegs { get; } = new List<FloatRegTypeCt>();
        [LxElementCtAttribute("Float", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<FloatTypeCt> Floats { get; } = new List<FloatTypeCt>();
        [LxElementCtAttribute("Group", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<GroupTypeCt> Groups { get; } = new List<GroupTypeCt>();
        [LxElementCtAttribute("IntConverter", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<IntConverterTypeCt> IntConverters { get; } = new List<IntConverterTypeCt>();
        [LxElementCtAttribute("Integer", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<IntegerTypeCt> Integers { get; } = new List<IntegerTypeCt>();
        [LxElementCtAttribute("IntKey", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<IntKeyTypeCt> IntKeys { get; } = new List<IntKeyTypeCt>();
        [LxElementCtAttribute("IntReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<IntRegTypeCt> IntRegs { get; } = new List<IntRegTypeCt>();
        /// <summary>
        /// IntSwissKnife and SwissKnife are different element names that share SwissKnifeTypeCt, so
        /// the element name alone decides which of the two lists receives an item.
        /// </summary>
        [LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();
        /// <summary>
        /// Version numbers stay strings so that hex and decimal forms both survive unchanged:
        /// "0x1A" matches the first alternative and "26" the second, while "1.2" fails both.
        /// </summary>
        [LxAttributeAttribute("MajorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string MajorVersion { get; set; } = "";
        [LxElementCtAttribute("MaskedIntReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<MaskedIntRegTypeCt> MaskedIntRegs { get; } = new List<MaskedIntRegTypeCt>();
        [LxAttributeAttribute("MinorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string MinorVersion { get; set; } = "";
        [LxAttributeAttribute("ModelName", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string ModelName { get; set; } = "";
        [LxElementCtAttribute("Node", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<NodeTypeCt> Nodes { get; } = new List<NodeTypeCt>();
        [LxElementCtAttribute("Port", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<PortTypeCt> Ports { get; } = new List<PortTypeCt>();
        /// <summary>
        /// Required but declared with no pattern, so this attribute places no format on the GUID
        /// text; it starts as "".
        /// </summary>
        [LxAttributeAttribute("ProductGuid", "", LxValueType.Value, XsdType.XsdString, Required = true)]
        public string ProductGuid { get; set; } = "";
        [LxElementCtAttribute("Register", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<RegisterTypeCt> Registers { get; } = new List<RegisterTypeCt>();
        /// <summary>
        /// Unlike the other required header strings, the schema major and minor versions start as
        /// "1" and "0", which already satisfy the decimal alternative of the version pattern.
        /// </summary>
        [LxAttributeAttribute("SchemaMajorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string SchemaMajorVersion { get; set; } = "1";
        [LxAttributeAttribute("SchemaMinorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string SchemaMinorVersion { get; set; } = "0";

        /// <summary>
        /// Starts empty, and "" matches neither alternative of the version pattern, so a caller
        /// must set this before the object holds a valid value.
        /// </summary>
        [LxAttributeAttribute("SchemaSubMinorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string SchemaSubMinorVersion { get; set; } = "";
        [LxElementCtAttribute("SmartFeature", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<SmartFeatureAdrTypeCt> SmartFeatures { get; } = new List<SmartFeatureAdrTypeCt>();
        [LxElementCtAttribute("StringReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<StringRegTypeCt> StringRegs { get; } = new List<StringRegTypeCt>();
        [LxElementCtAttribute("StructReg", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<StructRegTypeCt> StructRegs { get; } = new List<StructRegTypeCt>();
        [LxAttributeAttribute("SubMinorVersion", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string SubMinorVersion { get; set; } = "";
        /// <summary>
        /// Plain SwissKnife elements land here, kept apart from IntSwissKnives even though both
        /// lists hold the same item type.
        /// </summary>
        [LxElementCtAttribute("SwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<SwissKnifeTypeCt> SwissKnives { get; } = new List<SwissKnifeTypeCt>();
        [LxElementCtAttribute("TextDesc", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 0x7fffffff)]
        public List<TextDescTypeCt> TextDescs { get; } = new List<TextDescTypeCt>();
        /// <summary>
        /// VendorName and ModelName use the identifier pattern, so names containing spaces or
        /// hyphens are rejected; these two values also form the debugger display text.
        /// </summary>
        [LxAttributeAttribute("VendorName", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string VendorName { get; set; } = "";
        /// <summary>
        /// Like ProductGuid, this is required but unpatterned, and it starts as "".
        /// </summary>
        [LxAttributeAttribute("VersionGuid", "", LxValueType.Value, XsdType.XsdString, Required = true)]
        public string VersionGuid { get; set; } = "";
    }
}
