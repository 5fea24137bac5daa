/*
 * Holds the data of a GenICam GenApi enumeration node and of its extension block, with each
 * property mapped to an XML element or attribute by LiquidTechnologies XmlObjects attributes that
 * state its name, namespace, occurrence limits, pattern and schema default. Single optional values
 * are kept as strings or nullable enums, so null stands for an absent element or attribute.
 * Repeated elements go into getter-only lists that start empty. EnumerationTypeCt offers its
 * entries to interface users through Entries, which copies the EnumEntries list, and its Extension
 * property holds an ExtensionTypeCt whose arbitrary child elements are kept as XElement objects.
 */
namespace MelraLin.Video.GenICam.GenApi2 {
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Binds the class to the complex type EnumerationType in the GenApi Version_1_1 namespace, and
    /// the DebuggerDisplay shows the node's Name in the debugger instead of the type name.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute(@"EnumerationType", @"http://www.genicam.org/GenApi/Version_1_1")]
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class EnumerationTypeCt : MelraLin.Video.GenICam.GenApi.IEnumerationTypeCt {
        /// <summary>
        /// Optional element, at most once; MinLength 1 declares that a present Description must not
        /// be empty, so an absent one is represented by null rather than by an empty string.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"Description", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string Description { get; set; }

        /// <summary>
        /// Property.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"DisplayName", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Property.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"DocuURL", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"http://.+")]
        public string DocuURL { get; set; }

        /// <summary>
        /// Builds a new list on every read by casting each EnumEntries item to the interface type,
        /// so adding to or removing from the returned list never changes EnumEntries; an empty
        /// EnumEntries gives an empty list, and each read costs a full copy.
        /// </summary>
        public List<MelraLin.Video.GenICam.GenApi.IEnumEntryTypeCt> Entries => this.EnumEntries.Select(v => (MelraLin.Video.GenICam.GenApi.IEnumEntryTypeCt)v).ToList();

        /// <summary>
        /// Property.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"EventID", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
        public string EventID { get; set; }

        /// <summary>
        /// Mapped as an XML attribute with an empty namespace, unlike the elements above, and the
        /// replace whitespace facet turns tabs and line breaks in the raw text into spaces before
        /// the enum value is matched.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute(@"ExposeStatic", @"", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        /// <summary>
        /// Optional single child element holding free-form extension content; null when the node
        /// has none.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute(@"Extension", @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi2.ExtensionTypeCt Extension { get; set; }

        /// <summary>
        /// The schema default RW is only declared in the attribute metadata; because the property
        /// is nullable, code that reads it must decide itself whether null means RW or means not
        /// given.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"ImposedAccessMode", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, MinOccurs = 0, MaxOccurs = 1, Default = @"RW", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

        /// <summary>
        /// Declared default No; a null value means the element was absent, so readers must apply
        /// that default themselves.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"IsDeprecated", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

        /// <summary>
        /// Unlike the other enum attributes, this one declares neither a default nor a whitespace
        /// facet, so null simply means the attribute was missing.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute(@"MergePriority", @"", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        /// <summary>
        /// Maps to the XML attribute NameSpace with a declared default of Custom; the property name
        /// differs from the XML name, so code that looks the value up by XML name must use
        /// NameSpace.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute(@"NameSpace", @"", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, Default = @"Custom", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// Holds the name of another node, not a value; the pattern requires a letter first and
        /// then letters, digits or underscores, so "Gain_1" matches and "1Gain" does not.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pAlias", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PAlias { get; set; }

        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pBlockPolling", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PBlockPolling { get; set; }

        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pCastAlias", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PCastAlias { get; set; }

        /// <summary>
        /// Like the other p-prefixed strings, this is a reference to another node by name and
        /// follows the same name pattern; the string is stored as written and is never checked
        /// against existing nodes here.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pIsAvailable", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsAvailable { get; set; }

        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pIsImplemented", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsImplemented { get; set; }

        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pIsLocked", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PIsLocked { get; set; }

        /// <summary>
        /// Kept as a string in either hexadecimal or decimal form, so "0x3E8" and "1000" both match
        /// the pattern and stand for the same number; callers must parse both forms.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"PollingTime", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|[0-9]+")]
        public string PollingTime { get; set; }

        /// <summary>
        /// Name of the node that supplies this enumeration's value, with the same identifier
        /// pattern as the other references.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pValue", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string PValue { get; set; }

        /// <summary>
        /// Declared default No; null means the element was absent.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"Streamable", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, MinOccurs = 0, MaxOccurs = 1, Default = @"No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }

        /// <summary>
        /// Property.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"ToolTip", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, MinLength = @"1")]
        public string ToolTip { get; set; }

        /// <summary>
        /// Maps to the XML element Value; the pattern takes hexadecimal or signed decimal, so "-5"
        /// and "0x1F" match but "-0x1F" matches neither alternative.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"Value", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
        public string Value1 { get; set; }

        /// <summary>
        /// Declared default Beginner; as with the other nullable enums, null means no Visibility
        /// element was present.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"Visibility", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.@enum, MinOccurs = 0, MaxOccurs = 1, Default = @"Beginner", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.@replace)]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

        /// <summary>
        /// List of enum entries
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute(@"EnumEntry", @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 0x7FFFFFFF)]
        public List<MelraLin.Video.GenICam.GenApi2.EnumEntryTypeCt> EnumEntries { get; } = new List<EnumEntryTypeCt>();

        /// <summary>
        /// Property.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute(@"Name", @"", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";

        /// <summary>
        /// List of errors
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pError", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 0x7FFFFFFF, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PErrors { get; } = new List<string>();

        /// <summary>
        /// Repeated element with MaxOccurs 0x7FFFFFFF, the largest int, so the count is in effect
        /// unbounded; the list is created empty and has no setter, so it is never null and callers
        /// fill it in place.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pInvalidator", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 0x7FFFFFFF, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PInvalidators { get; } = new List<string>();

        /// <summary>
        /// Same pattern and unbounded count as PInvalidators; each string names a node, and the
        /// list starts empty and can't be replaced, only changed in place.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute(@"pSelected", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.@string, LiquidTechnologies.XmlObjects.Attribution.XsdType.@string, MinOccurs = 0, MaxOccurs = 0x7FFFFFFF, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
        public List<string> PSelecteds { get; } = new List<string>();
    }

    /// <summary>
    /// Represents the additional XML end user content.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute(@"ExtensionType", @"http://www.genicam.org/GenApi/Version_1_1")]
    public class ExtensionTypeCt {
        /// <summary>
        /// Wildcard mapping that keeps each child element as an XElement, up to 0x7FFFFFFF of them;
        /// the list is created empty, has no setter and is therefore never null.
        /// </summary>
        [LiquidTechnologies.XmlObjects.Attribution.LxElementAnyAttribute(TargetNamespaceUri = @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 0x7FFFFFFF)]
        public List<System.Xml.Linq.XElement> AnyElements { get; } = new List<System.Xml.Linq.XElement>();
    }
    
}
