/*
 * Maps GenICam GenApi Version_1_1 XML nodes onto plain C# objects for the LiquidTechnologies
 * XmlObjects library. Each property's Lx attribute names its XML element or attribute and
 * namespace, and gives occurrence bounds, regex patterns, whitespace handling and schema defaults.
 * NodeTypeCt holds the fields shared by general nodes. MaskedIntRegTypeCt repeats those fields
 * instead of inheriting them, and adds register data such as port, addresses, length and bit
 * positions. Repeating elements are get-only lists that start empty, so callers add items to them
 * rather than replacing them. Required strings start as "" while optional ones stay null, and
 * optional enums are nullable, so a missing element can be told apart from its declared default.
 */
using LiquidTechnologies.XmlObjects;
using LiquidTechnologies.XmlObjects.Attribution;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace MelraLin.Video.GenICam.GenApi2 
{
    /// <summary>
    /// Built-in complex type '{http://www.genicam.org/GenApi/Version_1_1}NodeType' definition
    /// </summary>
    [LxSimpleComplexTypeDefinition("NodeType", "http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplay("{Name}")]
    public class NodeTypeCt
    {
        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Description'
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}DisplayName'
        /// </summary>
        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}DocuURL'
        /// </summary>
        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
        public string DocuURL { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}EventID'
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }

        /// <summary>
        /// Attribute 'ExposeStatic'
        /// </summary>
        [LxAttribute("ExposeStatic", "", LxValueType.EnumerationValue, XsdType.XsdNmToken, WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Extension'
        /// </summary>
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}ImposedAccessMode'
        /// </summary>
        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="RW", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}IsDeprecated'
        /// </summary>
        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="No", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

        /// <summary>
        /// Attribute 'MergePriority'
        /// </summary>
        [LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.XsdNmToken)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        /// <summary>
        /// Attribute 'NameSpace'
        /// </summary>
        [LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.XsdNmToken, Default="Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pAlias'
        /// </summary>
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pBlockPolling'
        /// </summary>
        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pCastAlias'
        /// </summary>
        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsAvailable'
        /// </summary>
        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsImplemented'
        /// </summary>
        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsLocked'
        /// </summary>
        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}ToolTip'
        /// </summary>
        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Visibility'
        /// </summary>
        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

        /// <summary>
        /// Attribute 'Name'
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pError'
        /// </summary>
        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pInvalidator'
        /// </summary>
        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();
    }

    /// <summary>
    /// Built-in complex type '{http://www.genicam.org/GenApi/Version_1_1}MaskedIntRegType'
    /// </summary>
    [LxSimpleComplexTypeDefinition("MaskedIntRegType", "http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplay("{Name}")]
    public class MaskedIntRegTypeCt : MelraLin.Video.GenICam.GenApi.IMaskedIntRegTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtInvalidators
    {
        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}AccessMode'
        /// </summary>
        [LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 1, MaxOccurs = 1, Default="RO", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Address'
        /// </summary>
        [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public List<string> Addresses { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Bit'
        /// </summary>
        [LxElementValue("Bit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string Bit { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Cachable'
        /// </summary>
        [LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Description'
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}DisplayName'
        /// </summary>
        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}DocuURL'
        /// </summary>
        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
        public string DocuURL { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Endianess'
        /// </summary>
        [LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 1, MaxOccurs = 1, Default="LittleEndian", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}EventID'
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }

        /// <summary>
        /// Attribute 'ExposeStatic'
        /// </summary>
        [LxAttribute("ExposeStatic", "", LxValueType.EnumerationValue, XsdType.XsdNmToken, WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Extension'
        /// </summary>
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}ImposedAccessMode'
        /// </summary>
        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="RW", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Representation'
        /// </summary>
        [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
        public IntRepresentation_TEnum? Representation { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Sign'
        /// </summary>
        [LxElementValue("Sign", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="Unsigned", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Sign_TEnum? Sign { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}IntSwissKnife'
        /// </summary>
        [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
        public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}IsDeprecated'
        /// </summary>
        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="No", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Length'
        /// </summary>
        [LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        public string Length { get; set; } = "";

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}LSB'
        /// </summary>
        [LxElementValue("LSB", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string LSB { get; set; }

        /// <summary>
        /// Attribute 'MergePriority'
        /// </summary>
        [LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.XsdNmToken)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}MSB'
        /// </summary>
        [LxElementValue("MSB", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string MSB { get; set; }

        /// <summary>
        /// Attribute 'NameSpace'
        /// </summary>
        [LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.XsdNmToken, Default="Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// Unlike the properties around it, PLength has no Lx element or attribute mapping of its
        /// own, so this declaration does not tie it to any named XML item or pattern. It is a plain
        /// string that stays null until code sets it, while the element-mapped Length above starts
        /// as "".
        /// </summary>
        public string PLength { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pAddress'
        /// </summary>
        [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PAddresses { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pAlias'
        /// </summary>
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pBlockPolling'
        /// </summary>
        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pCastAlias'
        /// </summary>
        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pError'
        /// </summary>
        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIndex'
        /// </summary>
        [LxElementCt("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
        public List<PIndexTypeCt> PIndexes { get; } = new List<PIndexTypeCt>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pInvalidator'
        /// </summary>
        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsAvailable'
        /// </summary>
        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsImplemented'
        /// </summary>
        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pIsLocked'
        /// </summary>
        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pPort'
        /// </summary>
        [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PPort { get; set; } = "";

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}pSelected'
        /// </summary>
        [LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PSelecteds { get; } = new List<string>();

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}PollingTime'
        /// </summary>
        [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Streamable'
        /// </summary>
        [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="No", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}ToolTip'
        /// </summary>
        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Unit'
        /// </summary>
        [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Unit { get; set; }

        /// <summary>
        /// Element '{http://www.genicam.org/GenApi/Version_1_1}Visibility'
        /// </summary>
        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumerationValue, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default="Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

        /// <summary>
        /// Attribute 'Name'
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Namespace '{http://www.genicam.org/GenApi/Version_1_1}'
    /// </summary>
    public static class NamespaceRegistrationExtension
    {
        /// <summary>
        /// Add the defaults namespace prefixes/aliases to the namespace map.
        /// </summary> 
        public static void AddDefaultNamespaces(this LxWriterSettings settings)
        {
            // Extension method, called as settings.AddDefaultNamespaces() on the writer settings
            // before an object tree is written, so the output can use these prefixes. Calling it
            // on a null settings reference throws a NullReferenceException here, because extension
            // methods do not guard their receiver. The "mstns" prefix is bound to the same GenApi
            // namespace URI that every element attribute in this file declares.
            settings.NamespaceMap["mstns"] = "http://www.genicam.org/GenApi/Version_1_1";
            // Binds "xs" to the standard W3C XML Schema namespace, the usual prefix for
            // schema-qualified names such as xs:string in written documents.
            settings.NamespaceMap["xs"] = "http://www.w3.org/2001/XMLSchema";
        }
    }
}
