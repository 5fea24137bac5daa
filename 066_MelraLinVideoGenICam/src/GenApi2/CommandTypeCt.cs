using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi2;

#pragma warning disable CS8019  // Unnecessary using directive.
#pragma warning disable CS8669

[LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("CommandType", "http://www.genicam.org/GenApi/Version_1_1")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class CommandTypeCt : ICommandTypeCt, ITypeCtEx, ITypeCt
{
    /// <summary>
    ///  Get/set <c>CommandValue</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("CommandValue", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public string? CommandValue { get; set; }

    /// <summary>
    ///  Get/set <c>Description</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? Description { get; set; }

    /// <summary>
    ///  Get/set <c>DisplayName</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? DisplayName { get; set; }

    /// <summary>
    ///  Get/set <c>DocuURL</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"http://.+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
    public string? DocuURL { get; set; }

    /// <summary>
    ///  Get/set <c>EventID</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"([0-9A-Fa-f][0-9A-Fa-f])+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
    public string? EventID { get; set; }

    /// <summary>
    ///  Get/set <c>ExposeStatic</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>YesNo_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("ExposeStatic", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

    /// <summary>
    ///  <c>Extension</c> element (occurs 0 to 1 times).
    /// </summary>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
    public ExtensionTypeCt? Extension { get; set; }

    /// <summary>
    ///  Get/set <c>ImposedAccessMode</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>Access_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

    /// <summary>
    ///  Get/set <c>IsDeprecated</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>YesNo_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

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
    ///  Get/set <c>pAlias</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PAlias { get; set; }

    /// <summary>
    ///  Get/set <c>pBlockPolling</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PBlockPolling { get; set; }

    /// <summary>
    ///  Get/set <c>pCastAlias</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PCastAlias { get; set; }

    /// <summary>
    ///  Get/set <c>pCommandValue</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pCommandValue", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PCommandValue { get; set; }

    /// <summary>
    ///  Get/set <c>pIsAvailable</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsAvailable { get; set; }

    /// <summary>
    ///  Get/set <c>pIsImplemented</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsImplemented { get; set; }

    /// <summary>
    ///  Get/set <c>pIsLocked</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsLocked { get; set; }

    /// <summary>
    ///  Get/set <c>PollingTime</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|[0-9]+"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public string? PollingTime { get; set; }

    /// <summary>
    ///  Get/set <c>pValue</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PValue { get; set; }

    /// <summary>
    ///  Get/set <c>ToolTip</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema minLength facet(s): <c>"1"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? ToolTip { get; set; }

    /// <summary>
    ///  Get/set <c>Value</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Value", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public string? Value1 { get; set; }

    /// <summary>
    ///  Get/set <c>Visibility</c> element&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>Visibility_TEnum</c>.
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumerationValue, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }

    /// <summary>
    ///  Get/set <c>Name</c> attribute&apos;s value.
    /// </summary>
    /// <value>
    /// The value is a restriction of <c>string</c>. It has the following XML Schema pattern facet(s): <c>"[A-Za-z][0-9A-Za-z_]*"</c>
    /// </value>
    [LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";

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
}
