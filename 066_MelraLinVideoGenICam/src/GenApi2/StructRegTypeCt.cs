/*
 * Maps a GenApi StructReg element of the Version_1_1 schema onto a plain object. Each member
 * carries a Liquid XML attribute that names its element or attribute, its occurrence bounds, its
 * pattern and its schema default. The class holds only data and has no methods, so every
 * constraint is declared on an attribute rather than checked here. Repeatable elements are
 * get-only lists that start empty, and optional enum elements are nullable. The remaining optional
 * strings start as null, and numbers such as addresses and lengths are kept as strings, so hex and
 * decimal spellings stay as written.
 */
using System.Collections.Generic;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{   
    [LxSimpleComplexTypeDefinition("StructRegType", "http://www.genicam.org/GenApi/Version_1_1")]
    public class StructRegTypeCt : GenApi.IStructRegTypeCt, GenApi.ITypeCtInvalidators
    {
        /// <summary>
        /// This element is required exactly once, so the enum is not nullable; its initializer
        /// gives the enum's zero value, which need not be the RO member named by the schema
        /// default.
        /// </summary>
        [LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 1, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "RO")]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; } = default!;
        /// <summary>
        /// Each entry must match one whole alternative of the pattern: 0x-prefixed hex such as
        /// "0x1000", or a decimal that may be negative such as "-4"; "1F" without the prefix
        /// matches neither.
        /// </summary>
        [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public List<string> Addresses { get; } = new List<string>();
        /// <summary>
        /// Because the property is nullable, null marks an absent element; the property itself
        /// never takes on the WriteThrough default.
        /// </summary>
        [LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "WriteThrough")]
        public MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }
        /// <summary>
        /// Comment is a required XML attribute in the empty namespace, not an element, so it starts
        /// as an empty string rather than null.
        /// </summary>
        [LxAttribute("Comment", "", LxValueType.Value, XsdType.XsdString, Required = true)]
        public string Comment { get; set; } = "";
        /// <summary>
        /// If present, the element must have at least one character; the initializer leaves the
        /// property null.
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; } = default!;
        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string DisplayName { get; set; } = default!;
        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"http://.+")]
        public string DocuURL { get; set; } = default!;
        /// <summary>
        /// Like AccessMode, this element must appear once and starts at the enum's zero value,
        /// which is not necessarily the LittleEndian default.
        /// </summary>
        [LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 1, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "LittleEndian")]
        public MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess { get; set; } = default!;
        /// <summary>
        /// Hex digits must come in pairs: "0A1B" matches, but "ABC", with three digits, does not.
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; } = default!;
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; } = default!;
        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "RW")]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }
        /// <summary>
        /// Unbounded list of nested complex elements; because it is get-only, callers add to it and
        /// it is never null.
        /// </summary>
        [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
        public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();
        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "No")]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }
        /// <summary>
        /// The value is either 0x-prefixed hex or a positive decimal with no leading zero: "16" and
        /// "0x10" match, "0" and "016" do not, and "0x0" does.
        /// </summary>
        [LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
        public string Length { get; set; } = default!;
        /// <summary>
        /// Each name must start with a letter, followed by letters, digits or underscores, as in
        /// "RegAddr_2"; every p-prefixed member below uses the same rule.
        /// </summary>
        [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PAddresses { get; } = new List<string>();
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; } = default!;
        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; } = default!;
        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; } = default!;
        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();
        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; } = default!;
        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; } = default!;
        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; } = default!;
        /// <summary>
        /// Unlike the other p-prefixed lists, pIndex maps to a complex type rather than to a bare
        /// identifier string.
        /// </summary>
        [LxElementCt("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
        public List<PIndexTypeCt> PIndexes { get; } = new List<PIndexTypeCt>();
        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();
        [LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PLength { get; set; } = default!;
        /// <summary>
        /// pPort is the only p-prefixed element with MinOccurs 1, so it starts as an empty string;
        /// that empty string does not satisfy the pattern until a name is assigned.
        /// </summary>
        [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PPort { get; set; } = "";
        /// <summary>
        /// Unlike Length, zero and leading zeros are allowed here: "0", "007" and "0x64" all match.
        /// </summary>
        [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime { get; set; } = default!;
        [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "No")]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }
        [LxElementCt("StructEntry", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
        public List<StructEntryTypeCt> StructEntries { get; } = new List<StructEntryTypeCt>();
        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; } = default!;
        /// <summary>
        /// Null leaves visibility unset rather than Beginner, the value the schema default names.
        /// </summary>
        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse, Default = "Beginner")]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
    }
}
