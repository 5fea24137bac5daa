/*
 * Maps a GenApi RegisterType XML element onto a plain C# object for the LiquidTechnologies
 * XmlObjects serializer. Each property carries an attribute that names its XML element or
 * attribute in the GenApi 1.1 namespace, along with the occurrence counts, defaults and patterns
 * the schema sets for it. The class only holds data: no member checks those patterns or counts, so
 * the setters accept any value. Single optional values are nullable and stay null when absent,
 * while repeatable elements are get-only lists that start empty.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
    using System;
    using System.Collections.Generic;
    using LiquidTechnologies.XmlObjects;

    /// <summary>
    /// The debugger shows an instance by its Name value, and the type attribute binds the class to
    /// the RegisterType schema type.
    /// </summary>
    [LxSimpleComplexTypeDefinition("RegisterType", "http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class RegisterTypeCt:
	MelraLin.Video.GenICam.GenApi.IRegisterTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCt
    {
        /// <summary>
        /// AccessMode is the one required enum element here and the only non-nullable enum
        /// property. The "RO" default is recorded in the attribute and is never assigned to the
        /// property.
        /// </summary>
        [LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 1, MaxOccurs = 1, Default = @"RO", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }
        
        /// <summary>
        /// Null means the element is absent. The WriteThrough default sits in the attribute only,
        /// so code that reads this property must apply that default itself.
        /// </summary>
        [LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = @"WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }

        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string Description { get; set; }

        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string DisplayName { get; set; }

        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"http://.+")]
        public string DocuURL { get; set; }

        /// <summary>
        /// The pattern takes whole pairs of hex digits, so "0A1B" matches but "A1B" does not.
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }

        /// <summary>
        /// An empty namespace with LxAttribute makes this an unqualified XML attribute on the
        /// element rather than a child element, as with MergePriority, NameSpace_ and Name.
        /// </summary>
        [LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.XsdToken, WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        /// <summary>
        /// This is a complex-typed child element mapped to ExtensionTypeCt. It stays null when the
        /// element is absent.
        /// </summary>
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }

        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = @"RW", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

        /// <summary>
        /// The value is either hex with a 0x or 0X prefix, or decimal without a leading zero.
        /// "0x1F" and "16" match, but "0" and "08" do not.
        /// </summary>
        [LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        public string Length { get; set; }

        [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = @"Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// This and the other p-prefixed strings use the same identifier pattern as Name: a letter
        /// followed by letters, digits or underscores. "Gain_1" matches and "1Gain" does not.
        /// </summary>
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }

        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }

        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        [LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PLength { get; set; }

        /// <summary>
        /// Unlike Length, the decimal form here allows leading zeros and zero itself, so "0"
        /// matches.
        /// </summary>
        [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime { get; set; }

        [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }

        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string ToolTip { get; set; }

        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = @"Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

        /// <summary>
        /// A MaxOccurs of 2147483647 (int.MaxValue) leaves the count unbounded. The list is
        /// get-only and never null, so callers add entries rather than replace it. The decimal form
        /// may be negative, so "-4" matches.
        /// </summary>
        [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public List<string> Addresses { get; } = new List<string>();

        [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();

        /// <summary>
        /// Name is required and starts as "" rather than null. Because the pattern needs at least
        /// one letter, a real name must be assigned before the object meets the schema.
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";

        [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PAddresses { get; } = new List<string>();

        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();

        [LxElementCt("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<PIndexTypeCt> PIndexes { get; } = new List<PIndexTypeCt>();

        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();

        /// <summary>
        /// PPort must occur exactly once. Like Name, it starts as "" and needs an assigned
        /// identifier to match its pattern.
        /// </summary>
        [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PPort { get; set; } = "";
    }
}
