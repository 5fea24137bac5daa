/*
 * Maps one GenApi struct-entry XML complex type onto a plain C# class for the LiquidTechnologies
 * XmlObjects serializer, which reads the per-property attributes to decide what each member binds
 * to. Properties tagged as element values or elements bind to child elements in the GenApi
 * namespace, while Name, NameSpace, MergePriority and ExposeStatic bind to unqualified XML
 * attributes. Single optional values are nullable enums or strings, so null stands for an absent
 * element, and repeatable elements are get-only lists created empty. The class has no methods; all
 * state is its public properties.
 */
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2;

/// <exclude />
[LxSimpleComplexTypeDefinition("StructEntryType", "http://www.genicam.org/GenApi/Version_1_1")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class StructEntryTypeCt : MelraLin.Video.GenICam.GenApi.IStructEntryTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCt
    {
        /// <summary>
        /// No Default is declared here, unlike ImposedAccessMode, so null is the only sign that the
        /// element was absent.
        /// </summary>
        [LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? AccessMode { get; set; }

        /// <summary>
        /// The declared pattern accepts either 0x-prefixed hex or plain decimal, so "0x1F" and "31"
        /// both match; the value stays a string, so code reading it must handle both forms.
        /// </summary>
        [LxElementValue("Bit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+", MinOccurs = 0, MaxOccurs = 1)]
        public string Bit { get; set; }

        /// <summary>
        /// The property has no initializer, so a new instance holds null rather than the declared
        /// "WriteThrough" default; code needing the effective value has to apply that default
        /// itself.
        /// </summary>
        [LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "WriteThrough", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }

        /// <summary>
        /// MinLength 1 means an empty string does not meet the declared constraint; leave the
        /// property null to omit the element.
        /// </summary>
        [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinLength = "1", MinOccurs = 0, MaxOccurs = 1)]
        public string Description { get; set; }

        [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinLength = "1", MinOccurs = 0, MaxOccurs = 1)]
        public string DisplayName { get; set; }

        [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "http://.+", MinOccurs = 0, MaxOccurs = 1)]
        public string DocuURL { get; set; }

        /// <summary>
        /// The pattern allows only whole pairs of hex digits, so "A1B2" matches and "ABC" does not.
        /// </summary>
        [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+", MinOccurs = 0, MaxOccurs = 1)]
        public string EventID { get; set; }

        /// <summary>
        /// The empty namespace argument makes this an unqualified XML attribute on the element, not
        /// a child element.
        /// </summary>
        [LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.XsdToken, WhiteSpace=WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

        /// <summary>
        /// Declared with LxElementCt rather than LxElementValue because the child is a complex
        /// type, held as an ExtensionTypeCt object.
        /// </summary>
        [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
        public ExtensionTypeCt Extension { get; set; }

        /// <summary>
        /// Declared default "RW", applied nowhere in this class; a null value means the element is
        /// absent.
        /// </summary>
        [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "RW", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

        [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "No", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

        /// <summary>
        /// Uses the same hex-or-decimal pattern as Bit; MSB below has the same rule.
        /// </summary>
        [LxElementValue("LSB", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+", MinOccurs = 0, MaxOccurs = 1)]
        public string LSB { get; set; }

        /// <summary>
        /// Unlike the other enum attributes, this one declares neither whitespace collapsing nor a
        /// default.
        /// </summary>
        [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
        public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

        [LxElementValue("MSB", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+", MinOccurs = 0, MaxOccurs = 1)]
        public string MSB { get; set; }

        /// <summary>
        /// The trailing underscore separates the C# name from the XML attribute "NameSpace", which
        /// the mapping still binds by its declared name; declared default "Custom".
        /// </summary>
        [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = "Custom", WhiteSpace=WhiteSpaceType.Collapse)]
        public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

        /// <summary>
        /// Uses the same identifier pattern as Name: a letter, then letters, digits or underscores,
        /// so "Gain_1" matches and "1Gain" does not. The p-prefixed string properties below use
        /// this pattern too.
        /// </summary>
        [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PAlias { get; set; }

        [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PBlockPolling { get; set; }

        [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PCastAlias { get; set; }

        [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PIsAvailable { get; set; }

        [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PIsImplemented { get; set; }

        [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = 1)]
        public string PIsLocked { get; set; }

        /// <summary>
        /// Uses the same hex-or-decimal pattern as Bit, kept as text.
        /// </summary>
        [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+", MinOccurs = 0, MaxOccurs = 1)]
        public string PollingTime { get; set; }

        /// <summary>
        /// This enum type comes from this namespace, not from GenApi1 like the other enums.
        /// </summary>
        [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public IntRepresentation_TEnum? Representation { get; set; }

        [LxElementValue("Sign", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "Unsigned", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.Sign_TEnum? Sign { get; set; }

        [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "No", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }

        [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinLength = "1", MinOccurs = 0, MaxOccurs = 1)]
        public string ToolTip { get; set; }

        [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinLength = "1", MinOccurs = 0, MaxOccurs = 1)]
        public string Unit { get; set; }

        [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.XsdToken, Default = "Beginner", WhiteSpace=WhiteSpaceType.Collapse, MinOccurs = 0, MaxOccurs = 1)]
        public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

        /// <summary>
        /// Required attribute; it starts as "", which does not match the pattern because at least
        /// one letter is needed, so a real name must be set before the object is written.
        /// </summary>
        [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
        public string Name { get; set; } = "";

        /// <summary>
        /// MaxOccurs of Int32.MaxValue puts no practical limit on repeats. The list is get-only and
        /// never null, so callers add to it instead of replacing it.
        /// </summary>
        [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = System.Int32.MaxValue)]
        public System.Collections.Generic.List<string> PErrors { get; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Repeatable like PErrors; each entry must match the identifier pattern.
        /// </summary>
        [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = System.Int32.MaxValue)]
        public System.Collections.Generic.List<string> PInvalidators { get; } = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Repeatable like PErrors; order in the list is the order in which the entries are held.
        /// </summary>
        [LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*", MinOccurs = 0, MaxOccurs = System.Int32.MaxValue)]
        public System.Collections.Generic.List<string> PSelecteds { get; } = new System.Collections.Generic.List<string>();

    }
