/*
 * Maps GenApi XML enumeration nodes of the Version_1_0 schema onto plain C# objects, and each Lx
 * attribute records the XML element or attribute name, its namespace, how often it may occur, and
 * its pattern, length or default. EnumerationTypeCt can hold its entries in two ways: inline as
 * EnumEntryTypeCt objects in EnumEntries, or as name references in PEnumEntries. Its Entries
 * property returns the inline list through the IEnumEntryTypeCt interface. ExtensionTypeCt keeps
 * extension content as raw XElement trees without interpreting it. The classes hold no shared or
 * static state, so each instance stands alone.
 */
using System.Xml.Serialization;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using LiquidTechnologies.XmlObjects.Attribution;
using System.Xml.Linq;
using System.Collections.Concurrent;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1
{
    /// <summary>
    /// One entry of an enumeration. The debugger shows it by Name.
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("EnumEntryType", "http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplay("{Name}")]
    public class EnumEntryTypeCt : IEnumEntryTypeCt, ITypeCtEx, ITypeCt
    {
        /// <summary>
        /// MinLength="1" means an empty string does not meet the schema, while null fits the
        /// MinOccurs=0 bound and stands for an absent element.
        /// </summary>
        [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string Description { get; set; }
        [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1)]
        public string DisplayName { get; set; }
        /// <summary>
        /// The pattern needs whole pairs of hex digits, so at least two and an even count: "0A1F"
        /// matches but "ABC" does not.
        /// </summary>
        [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }
        [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)]
        public ExtensionTypeCt Extension { get; set; }
        /// <summary>
        /// The schema default "RW" lives only in the attribute metadata. The property has no
        /// initializer, so it reads null until something sets it.
        /// </summary>
        [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumName, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
        public Access_TEnum? ImposedAccessMode { get; set; }
        /// <summary>
        /// Bound to an XML attribute in no namespace, with no default and not required, so null is
        /// a normal value.
        /// </summary>
        [LxAttributeAttribute("MergePriority", "", LxValueType.EnumName, XsdType.Enum)]
        public MergePriority_T1Enum? MergePriority { get; set; }
        /// <summary>
        /// Initialized to "" so it is never null on a new object. "" still fails the pattern, which
        /// needs a leading letter and then letters, digits or underscores: "Gain_1" matches,
        /// "1Gain" does not.
        /// </summary>
        [LxAttributeAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Pattern="[A-Za-z][0-9A-Za-z_]*", Required=true)]
        public string Name { get; set; } = "";
        /// <summary>
        /// Declares "Custom" as the schema default, but like the other nullable enums the property
        /// starts as null.
        /// </summary>
        [LxAttributeAttribute("NameSpace", "", LxValueType.EnumName, XsdType.Enum, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
        public NameSpace_TEnum? NameSpace_ { get; set; }
        /// <summary>
        /// This and the other p-prefixed string properties use the same name pattern as Name, so
        /// they hold a node name in that form rather than a literal value.
        /// </summary>
        [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }
        [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }
        [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }
        [LxElementValueAttribute("Symbolic", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string Symbolic { get; set; }
        [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string ToolTip { get; set; }
        /// <summary>
        /// Here the Value element is required (MinOccurs=1), hence the "" initializer. The pattern
        /// allows a 0x or 0X hex form or a decimal with an optional minus: "0x1F" and "-5" match,
        /// "1F" does not. The text is kept as a string and not parsed.
        /// </summary>
        [LxElementValueAttribute("Value", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=1, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value1 { get; set; } = "";
        [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumName, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
        public Visibility_TEnum? Visibility { get; set; }
    }
    /// <summary>
    /// An enumeration node. Its own fields mirror those of an entry, plus a value reference,
    /// streaming flag and entry lists.
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("EnumerationType", "http://www.genicam.org/GenApi/Version_1_0")]
    [DebuggerDisplay("{Name}")]
    public class EnumerationTypeCt : IEnumerationTypeCt, ITypeCtEx, ITypeCt
    {
        [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string Description { get; set; }
        [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1)]
        public string DisplayName { get; set; }
        [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }
        [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)]
        public ExtensionTypeCt Extension { get; set; }
        [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumName, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
        public Access_TEnum? ImposedAccessMode { get; set; }
        [LxAttributeAttribute("MergePriority", "", LxValueType.EnumName, XsdType.Enum)]
        public MergePriority_T1Enum? MergePriority { get; set; }
        [LxAttributeAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Pattern="[A-Za-z][0-9A-Za-z_]*", Required=true)]
        public string Name { get; set; } = "";
        [LxAttributeAttribute("NameSpace", "", LxValueType.EnumName, XsdType.Enum, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
        public NameSpace_TEnum? NameSpace_ { get; set; }
        [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }
        [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }
        [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }
        [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }
        /// <summary>
        /// Holds a node name in the same pattern as Name, unlike Value1, which holds a number as
        /// text.
        /// </summary>
        [LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public string PValue { get; set; }
        /// <summary>
        /// Declares "No" as the schema default. The property itself stays null until set.
        /// </summary>
        [LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumName, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
        public YesNo_TEnum? Streamable { get; set; }
        [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
        public string ToolTip { get; set; }
        /// <summary>
        /// Unlike the entry's Value, this element is optional and has no initializer, so it may be
        /// null.
        /// </summary>
        [LxElementValueAttribute("Value", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value1 { get; set; }
        [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumName, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
        public Visibility_TEnum? Visibility { get; set; }
        /// <summary>
        /// MaxOccurs 2147483647 is int.MaxValue, which works as an unbounded count. The getter-only
        /// property with an initializer is never null, so callers add to this list rather than
        /// replace it.
        /// </summary>
        [LxElementCtAttribute("EnumEntry", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=2147483647)]
        public List<EnumEntryTypeCt> EnumEntries { get; } = new List<EnumEntryTypeCt>();
        /// <summary>
        /// Entries referenced by node name instead of nested inline. These names are not part of
        /// the Entries property.
        /// </summary>
        [LxElementValueAttribute("pEnumEntry", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PEnumEntries { get; } = new List<string>();
        /// <summary>
        /// An unbounded list of node names in the same name pattern. It starts empty and is never
        /// null.
        /// </summary>
        [LxElementValueAttribute("pSelected", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PSelecteds { get; } = new List<string>();

        #region Interface Implementations

        #region IEnumerationTypeCt

        /// <summary>
        /// Builds a new list on each call, in the same order as EnumEntries. Adding to or removing
        /// from the result leaves EnumEntries unchanged, but the items are the same objects, so
        /// edits to an entry show in both. An empty EnumEntries gives an empty list, never null.
        /// </summary>
        public List<IEnumEntryTypeCt> Entries => EnumEntries.Select(v => (IEnumEntryTypeCt)v).ToList();

        #endregion // IEnumerationTypeCt

        #endregion // Interface Implementations
    }
    /// <summary>
    /// A container for extension content whose structure the schema leaves open.
    /// </summary>
    [LxSimpleComplexTypeDefinitionAttribute("ExtensionType", "http://www.genicam.org/GenApi/Version_1_0")]
    public class ExtensionTypeCt
    {
        /// <summary>
        /// Each child element that the "any" rule accepts is stored as an XElement tree and not
        /// mapped to a typed property. The list starts empty and is never null.
        /// </summary>
        [LxElementAnyAttribute(MinOccurs=0, MaxOccurs=2147483647, TargetNamespaceUri="http://www.genicam.org/GenApi/Version_1_0")]
        public List<XElement> AnyElements { get; } = new List<XElement>();
    }
}
