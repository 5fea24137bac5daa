/*
 * Maps a GenApi Version 1.1 "FloatType" XML element onto a C# object through Liquid XML
 * attribution attributes. Each property is bound either to a child element in the GenApi namespace
 * or to an unqualified XML attribute, and the attribute records the schema rules: occurrence, text
 * pattern, whitespace handling and schema default. Optional single items are nullable values or
 * strings, with null meaning the item is absent. Repeated items are get-only lists that start
 * empty. The two nested classes model the indexed entries, which pair an Index attribute with
 * either a name or a number.
 */
using System.Collections.Generic;
using System.Diagnostics;

using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.GenICam.GenApi1;

using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2 {
    /// <summary>
    /// The first argument is the schema type name and the second its XML namespace. Elements below
    /// use that namespace, while attributes mapped with an empty namespace are read unqualified.
    /// DebuggerDisplay shows the node's Name in the debugger.
    /// </summary>
    [LxSimpleComplexTypeDefinition("FloatType", "http://www.genicam.org/GenApi/Version_1_1")]
    [DebuggerDisplay("{Name}")]
    public class FloatTypeCt : IFloatTypeCt {
        /// <summary>
        /// MinOccurs 0 with MaxOccurs 1 marks an optional single element. MinLength "1" means an
        /// element that is present may not hold empty text.
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Description { get; set; }
        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Enum-valued elements are nullable so that null can stand for absence. Collapse
        /// whitespace handling trims and collapses the token's whitespace before it is matched to
        /// an enum member.
        /// </summary>
        [LxElementValue("DisplayNotation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
        public DisplayNotation_TEnum? DisplayNotation { get; set; }
        /// <summary>
        /// The pattern accepts a hex literal with a 0x or 0X prefix, or a decimal integer with an
        /// optional minus sign, for example "0x10" or "-3". The value is kept as text, so no
        /// numeric conversion happens here.
        /// </summary>
        [LxElementValue("DisplayPrecision", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string DisplayPrecision { get; set; }
        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
        public string DocuURL { get; set; }
        /// <summary>
        /// The pattern requires one or more pairs of hex digits, so a valid value has an even,
        /// nonzero length, for example "1A2B".
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }
        /// <summary>
        /// An empty namespace maps this as an XML attribute on the element itself, not as a child
        /// element.
        /// </summary>
        [LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.XsdNmToken, WhiteSpace = WhiteSpaceType.Collapse)]
        public YesNo_TEnum? ExposeStatic { get; set; }
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }
        /// <summary>
        /// "RW" is the schema default carried in the mapping. The property has no initializer, so a
        /// newly constructed instance holds null here.
        /// </summary>
        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
        public Access_TEnum? ImposedAccessMode { get; set; }
        /// <summary>
        /// Inc, Min, Max, Value and ValueDefault are all held as nullable float. Null means the
        /// element was not given.
        /// </summary>
        [LxElementValue("Inc", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdDouble, MinOccurs = 0, MaxOccurs = 1)]
        public float? Inc { get; set; }
        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
        public YesNo_TEnum? IsDeprecated { get; set; }
        [LxElementValue("Max", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdDouble, MinOccurs = 0, MaxOccurs = 1)]
        public float? Max { get; set; }
        [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdNmToken)]
        public MergePriority_T1Enum? MergePriority { get; set; }
        [LxElementValue("Min", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdDouble, MinOccurs = 0, MaxOccurs = 1)]
        public float? Min { get; set; }
        /// <summary>
        /// The XML attribute is NameSpace and its schema default is "Custom". A new instance holds
        /// null until it is set.
        /// </summary>
        [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdNmToken, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
        public NameSpace_TEnum? NameSpace_ { get; set; }
        /// <summary>
        /// This property and the other p-prefixed single elements hold a name limited to the same
        /// pattern as Name: a letter, then letters, digits or underscores, for example "Gain_1".
        /// The name is stored as a plain string and is not resolved to a node in this class.
        /// </summary>
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }
        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }
        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }
        [LxElementValue("pInc", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PInc { get; set; }
        [LxElementValue("pIndex", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIndex { get; set; }
        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }
        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }
        [LxElementValue("pMax", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PMax { get; set; }
        [LxElementValue("pMin", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PMin { get; set; }
        /// <summary>
        /// Nothing in this class stops both pValue and the literal Value element from being set at
        /// once.
        /// </summary>
        [LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PValue { get; set; }
        [LxElementValue("pValueDefault", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string PValueDefault { get; set; }
        [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
        public FloatRepresentation_TEnum? Representation { get; set; }
        [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
        public YesNo_TEnum? Streamable { get; set; }
        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string ToolTip { get; set; }
        [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
        public string Unit { get; set; }
        /// <summary>
        /// The XML element named Value is bound to the property Value1.
        /// </summary>
        [LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdDouble, MinOccurs = 0, MaxOccurs = 1)]
        public float? Value1 { get; set; }
        [LxElementValue("ValueDefault", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdDouble, MinOccurs = 0, MaxOccurs = 1)]
        public float? ValueDefault { get; set; }
        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdNmToken, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
        public Visibility_TEnum? Visibility { get; set; }
        /// <summary>
        /// This attribute is required, and the initializer means a new instance starts with an
        /// empty string rather than null.
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";
        /// <summary>
        /// A MaxOccurs of 2147483647 equals int.MaxValue, which in practice means unbounded. The
        /// list is get-only and created here, so it is never null and callers add to it rather than
        /// replace it. An empty list means no pError elements.
        /// </summary>
        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();
        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();
        /// <summary>
        /// This attribute carries no element name. The name and namespace come from the
        /// LxSimpleElementDefinition on the nested class.
        /// </summary>
        [LxElementRefAttribute(MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<PValueIndexedElm> PValueIndexeds { get; } = new List<PValueIndexedElm>();
        [LxElementRefAttribute(MinOccurs = 0, MaxOccurs = 2147483647)]
        public List<ValueIndexedElm> ValueIndexeds { get; } = new List<ValueIndexedElm>();

        /// <summary>
        /// One pValueIndexed element. Its text is a node name, and its Index attribute picks the
        /// entry.
        /// </summary>
        [LxSimpleElementDefinition("pValueIndexed", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.LocalElement)]
        public class PValueIndexedElm {
            [LxValueAttribute(LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
            public string Value { get; set; } = "";
            /// <summary>
            /// The Index is kept as text in either decimal or 0x hex form. As a result, "0x2" and
            /// "2" are different strings even though they denote the same number.
            /// </summary>
            [LxAttribute("Index", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
            public string Index { get; set; } = "";
        }

        /// <summary>
        /// One ValueIndexed element, which holds a literal number for a given index.
        /// </summary>
        [LxSimpleElementDefinition("ValueIndexed", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.LocalElement)]
        public class ValueIndexedElm {
            /// <summary>
            /// LxValueAttribute binds the element's text content. The property is a non-nullable
            /// float, so it is 0 until it is set.
            /// </summary>
            [LxValueAttribute(LxValueType.Value, XsdType.XsdDouble)]
            public float Value { get; set; }
            [LxAttribute("Index", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
            public string Index { get; set; } = "";
        }
    }
}
