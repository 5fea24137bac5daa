using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi2;

#pragma warning disable CS8019  // Unnecessary using directive.
#pragma warning disable CS8669

[LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("ConfRomType", "http://www.genicam.org/GenApi/Version_1_1")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class ConfRomTypeCt
{
    /// <summary>
    ///  Get/set <c>ExposeStatic</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>YesNo_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("ExposeStatic", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

    /// <summary>
    ///  Get/set <c>MergePriority</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a reference to the <c>MergePriority_T1Enum</c> enumeration type.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum)]
    public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

    /// <summary>
    ///  Get/set <c>NameSpace</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>NameSpace_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, Default = "Custom", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Address</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|[0-9]+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Address", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public System.Collections.Generic.List<string> Addresses { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Description</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, MinLength = "1")]
    public System.Collections.Generic.List<string> Descriptions { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>DisplayName</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, MinLength = "1")]
    public System.Collections.Generic.List<string> DisplayNames { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>DocuURL</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"http://.+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "http://.+")]
    public System.Collections.Generic.List<string> DocuURLs { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>EventID</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"([0-9A-Fa-f][0-9A-Fa-f])+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
    public System.Collections.Generic.List<string> EventIDS { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Extension</c> element.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
    public System.Collections.Generic.List<ExtensionTypeCt> Extensions { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>ImposedAccessMode</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>Access_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 2147483647, Default = "RW", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessModes { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>IntKey</c> element.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("IntKey", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
    public System.Collections.Generic.List<Key_TCt> IntKeys { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>IntSwissKnife</c> element.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
    public System.Collections.Generic.List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>IsDeprecated</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>YesNo_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 2147483647, Default = "No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> IsDeprecateds { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Length</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|[0-9]+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Length", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public System.Collections.Generic.List<string> Lengths { get; } = [];

    /// <summary>
    ///  Get/set <c>Name</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pAddress</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PAddresses { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pAlias</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PAliases { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pBlockPolling</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PBlockPollings { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pCastAlias</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PCastAliases { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pError</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PErrors { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pInvalidator</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PInvalidators { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pIsAvailable</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PIsAvailables { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pIsImplemented</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PIsImplementeds { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pIsLocked</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PIsLockeds { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>pPort</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pPort", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PPorts { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>TextDesc</c> element.
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("TextDesc", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 2147483647)]
    public System.Collections.Generic.List<Key_TCt> TextDescs { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>ToolTip</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, MinLength = "1")]
    public System.Collections.Generic.List<string> ToolTips { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Unit</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Unit", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public System.Collections.Generic.List<string> Units { get; } = [];

    /// <summary>
    ///  Multiple occurrences (0 to infinity) of <c>Visibility</c> element.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>Visibility_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 2147483647, Default = "Beginner", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Collections.Generic.List<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibilities { get; } = [];
}
