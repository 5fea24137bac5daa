/*
 * Maps one category element of the GenApi version 1.0 XML schema onto a plain object for the
 * XmlObjects library. Each property carries an attribute that gives its XML element or attribute
 * name, its namespace, its XSD type and the schema facets its value must satisfy. A single-valued
 * element is a nullable property, so null means the element is absent. The one repeating element,
 * pFeature, is kept in a list. The class has no methods, and every rule it states lives in those
 * attribute arguments.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1;

[LxSimpleComplexTypeDefinition("CategoryType", "http://www.genicam.org/GenApi/Version_1_0")]
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class CategoryTypeCt
{
    [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? Description { get; set; }

    [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
    public string? DisplayName { get; set; }

    /// <summary>
    /// The pattern accepts only whole pairs of hex digits, so "0A1F" matches but the three-digit
    /// "A1F" does not.
    /// </summary>
    [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
    public string? EventID { get; set; }


    [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
    public ExtensionTypeCt? Extension { get; set; }

    /// <summary>
    /// The "RW" default is declared only in the attribute metadata; the property has no
    /// initializer, so it stays null until something assigns it.
    /// </summary>
    [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
    public Access_TEnum? ImposedAccessMode { get; set; }

    /// <summary>
    /// This maps an unqualified XML attribute, given by the empty namespace argument, and it
    /// declares no default.
    /// </summary>
    [LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
    public MergePriority_T1Enum? MergePriority { get; set; }

    [LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
    public NameSpace_TEnum? NameSpace_ { get; set; }

    /// <summary>
    /// This pattern is shared by every p-prefixed member: the value must begin with a letter and
    /// then use only letters, digits or underscores. "Gain_1" matches, while "1Gain" and "Gain-1"
    /// do not.
    /// </summary>
    [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PAlias { get; set; }

    [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsAvailable { get; set; }

    [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsImplemented { get; set; }

    [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string? PIsLocked { get; set; }


    /// <summary>
    /// The list is get-only and starts empty, so it is never null; callers add or remove entries
    /// but cannot replace the list itself.
    /// </summary>
    [LxElementValue("pFeature", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public List<string> PFeatures { get; } = new List<string>();


    [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
    public string? ToolTip { get; set; }

    [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
    public Visibility_TEnum? Visibility { get; set; }



    /// <summary>
    /// Name is the only required member and the only non-nullable string, and the DebuggerDisplay
    /// attribute on the class shows it in the debugger.
    /// </summary>
    [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";
}
