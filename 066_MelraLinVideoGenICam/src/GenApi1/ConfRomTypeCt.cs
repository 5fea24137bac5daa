/*
 * Maps a configuration ROM element of the GenApi version 1.0 XML schema onto a plain object for
 * the XmlObjects library. Unlike the category and command types, every child element here may
 * repeat up to int.MaxValue times. Each one is therefore a get-only list that starts empty, so
 * none of them is ever null. Each list holds one element kind, so the relative order of different
 * kinds in a document has no place in this object. MergePriority, NameSpace and Name are the only
 * XML attributes, and Name is the only required one.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1;

[LxSimpleComplexTypeDefinition("ConfRomType", "http://www.genicam.org/GenApi/Version_1_0")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class ConfRomTypeCt
{
    /// <summary>
    /// MergePriority and NameSpace_ stay single nullable values, because XML attributes cannot
    /// repeat the way the elements below do.
    /// </summary>
    [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
    public MergePriority_T1Enum? MergePriority { get; set; }

    [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
    public NameSpace_TEnum? NameSpace_ { get; set; }


    /// <summary>
    /// Unlike the command values, this pattern has no minus sign: "0x40" and "64" match, but "-64"
    /// does not. Length uses the same rule.
    /// </summary>
    [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public List<string> Addresses { get; } = new List<string>();

    [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, MinLength = "1")]
    public List<string> Descriptions { get; } = new List<string>();

    [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue)]
    public List<string> DisplayNames { get; } = new List<string>();

    /// <summary>
    /// Each entry must be made of whole pairs of hex digits, such as "0A1F".
    /// </summary>
    [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
    public List<string> EventIDS { get; } = new List<string>();


    /// <summary>
    /// This holds nested complex elements, not strings, so its entries are ExtensionTypeCt objects.
    /// </summary>
    [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
    public List<ExtensionTypeCt> Extensions { get; } = new List<ExtensionTypeCt>();

    /// <summary>
    /// The entries are non-nullable enum values, so the "RW" default in the attribute cannot show
    /// up as a null entry. An absent element simply adds nothing to the list.
    /// </summary>
    [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = int.MaxValue, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
    public List<Access_TEnum> ImposedAccessModes { get; } = new List<Access_TEnum>();

    /// <summary>
    /// IntKey and TextDesc both use Key_TCt, so the type alone cannot tell them apart; only the
    /// list that holds an entry shows which element it came from.
    /// </summary>
    [LxElementCt("IntKey", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
    public List<Key_TCt> IntKeys { get; } = new List<Key_TCt>();

    /// <summary>
    /// This list holds nested SwissKnifeTypeCt objects, one for each IntSwissKnife element.
    /// </summary>
    [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
    public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

    [LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public List<string> Lengths { get; } = new List<string>();

    /// <summary>
    /// Name is non-nullable and required, and it is the value that the DebuggerDisplay attribute on
    /// the class shows.
    /// </summary>
    [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";

    [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PAddresses { get; } = new List<string>();

    [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PAliases { get; } = new List<string>();

    [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PIsAvailables { get; } = new List<string>();

    [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PIsImplementeds { get; } = new List<string>();

    [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PIsLockeds { get; } = new List<string>();

    /// <summary>
    /// Like the other p-prefixed lists, each entry here must be a name that begins with a letter
    /// and then uses only letters, digits or underscores.
    /// </summary>
    [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PPorts { get; } = new List<string>();

    [LxElementCt("TextDesc", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
    public List<Key_TCt> TextDescs { get; } = new List<Key_TCt>();

    [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, MinLength = "1")]
    public List<string> ToolTips { get; } = new List<string>();

    /// <summary>
    /// Unlike Address and Length, the Unit pattern allows a minus sign on decimal values, so "-3"
    /// matches here.
    /// </summary>
    [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public List<string> Units { get; } = new List<string>();

    /// <summary>
    /// As with ImposedAccessMode, the entries are non-nullable enums, and the "Beginner" default is
    /// recorded only in the attribute metadata.
    /// </summary>
    [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = int.MaxValue, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
    public List<Visibility_TEnum> Visibilities { get; } = new List<Visibility_TEnum>();

}
