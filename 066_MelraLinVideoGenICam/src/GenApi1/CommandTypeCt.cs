/*
 * Maps one command element of the GenApi version 1.0 XML schema onto an object that implements
 * ICommandTypeCt. Every property is tagged with an XmlObjects attribute that gives its element or
 * attribute name, namespace, XSD type and facets. All child elements are optional and
 * single-valued, so each one is a nullable property and null marks an element that is absent.
 * Several values come in two forms: a literal number such as CommandValue, or a p-prefixed member
 * that holds a name matching the identifier pattern.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using LiquidTechnologies.XmlObjects.Attribution;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1;

[LxSimpleComplexTypeDefinition("CommandType", "http://www.genicam.org/GenApi/Version_1_0")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class CommandTypeCt: ICommandTypeCt
{
    /// <summary>
    /// The pattern allows a hexadecimal value with a 0x or 0X prefix, or a decimal value with an
    /// optional minus sign. "0x1F" and "-5" match, but "-0x1F" does not, because the minus sign
    /// belongs only to the decimal branch.
    /// </summary>
    [LxElementValue("CommandValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public string? CommandValue { get; set; }

    [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? Description { get; set; }

    [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
    public string? DisplayName { get; set; }

    [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
    public string? EventID { get; set; }


    [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
    public ExtensionTypeCt? Extension { get; set; }

    [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
    public Access_TEnum? ImposedAccessMode { get; set; }

    [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
    public MergePriority_T1Enum? MergePriority { get; set; }

    /// <summary>
    /// The "Custom" default is metadata only; the property itself starts as null.
    /// </summary>
    [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
    public NameSpace_TEnum? NameSpace_ { get; set; }

    [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PAlias { get; set; }

    /// <summary>
    /// Unlike CommandValue, this member holds a name and not a number, so it must match the
    /// identifier pattern: "Cmd_2" matches, "0x10" does not.
    /// </summary>
    [LxElementValue("pCommandValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PCommandValue { get; set; }

    [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsAvailable { get; set; }

    [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsImplemented { get; set; }

    [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsLocked { get; set; }


    /// <summary>
    /// The XSD type restricts the value to 0 through 4294967295. BigInteger has no such bound, so
    /// the type alone does not keep the value in that range.
    /// </summary>
    [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdUnsignedInt, MinOccurs = 0, MaxOccurs = 1)]
    public BigInteger? PollingTime { get; set; }

    [LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PValue { get; set; }

    [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? ToolTip { get; set; }

    /// <summary>
    /// The property is named Value1, but it maps the XML element "Value", which has the same
    /// numeric pattern as CommandValue.
    /// </summary>
    [LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public string? Value1 { get; set; }

    /// <summary>
    /// The "Beginner" default exists only in the attribute; when the element is absent, the
    /// property is left null.
    /// </summary>
    [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
    public Visibility_TEnum? Visibility { get; set; }



    /// <summary>
    /// Name is a required attribute, so it is non-nullable and starts as an empty string rather
    /// than null; it is also what the debugger display shows.
    /// </summary>
    [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";
}
