/*
 * Maps two GenApi 1.0 XML element types onto plain C# objects using Liquid XML Objects attributes:
 * a float register (FloatRegTypeCt) and a float feature (FloatTypeCt). Each property's attribute
 * gives the XML name, namespace, occurrence limits, patterns and schema default. The library's
 * serializer reads and writes instances through those attributes, because neither class has
 * methods or checks of its own. Single values are settable properties, repeating elements are
 * get-only lists that start empty, and the required strings start out non-null.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using MelraLin.Video.GenICam.GenApi;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1 ;

/// <summary>
/// Used to declare a integer register that needs to be represented as IEEE float inside the class hierarchy
/// </summary>
[LxSimpleComplexTypeDefinition("FloatRegType", "http://www.genicam.org/GenApi/Version_1_0")]
[DebuggerDisplay("{Name}")]
public class FloatRegTypeCt : IFloatRegTypeCt
{
    /// <summary>
    /// Required exactly once (MinOccurs and MaxOccurs both 1), so the property is a non-nullable
    /// enum rather than a nullable one. The "RO" default is only declared in the mapping, and a
    /// fresh instance holds the enum's zero value until it is read.
    /// </summary>
    [LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=1, MaxOccurs=1, Default="RO")]
    public Access_TEnum AccessMode {get;set;}
    
    
    /// <summary>
    /// Optional, so the property is nullable. Null means the element was absent, which is distinct
    /// from an explicit WriteThrough, the default declared for the schema.
    /// </summary>
    [LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="WriteThrough")]
    public CachingMode_TEnum? Cachable {get;set;}
    
    
    /// <summary>
    /// MinLength 1 means element text must be non-empty when present, but the element itself may be
    /// left out entirely.
    /// </summary>
    [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string Description {get;set;}
    
    
    [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinOccurs=0, MaxOccurs=1)]
    public string DisplayName {get;set;}
    
    
    /// <summary>
    /// Required once, like AccessMode, so it is non-nullable. The declared default is LittleEndian.
    /// </summary>
    [LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=1, MaxOccurs=1, Default="LittleEndian")]
    public Endianess_TEnum Endianess {get;set;}
    
    
    /// <summary>
    /// The pattern takes whole pairs of hex digits, and XSD patterns must match the entire value.
    /// For example, "0A1F" passes, while "A1F" (an odd digit count) and "0G" fail.
    /// </summary>
    [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+", MinOccurs=0, MaxOccurs=1)]
    public string EventID {get;set;}
    
    
    /// <summary>
    /// A single optional complex child, read into its own typed object rather than kept as text.
    /// </summary>
    [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)]
    public ExtensionTypeCt Extension {get;set;}
    
    
    [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="RW")]
    public Access_TEnum? ImposedAccessMode {get;set;}
    
    
    /// <summary>
    /// Typed as BigInteger? so a parsed length has no fixed-width limit. A name-valued pLength
    /// element is mapped separately, and this class does not choose between the two.
    /// </summary>
    [LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 39, MinOccurs=0, MaxOccurs=1)]
    public BigInteger? Length {get;set;}
    
    
    /// <summary>
    /// An empty namespace string means the attribute is unqualified on the element, unlike the
    /// child elements, which are bound to the GenApi namespace. No default is declared here.
    /// </summary>
    [LxAttribute("MergePriority", "", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51)]
    public MergePriority_T1Enum? MergePriority {get;set;}
    
    
    /// <summary>
    /// The trailing underscore exists only in C#; the XML attribute is "NameSpace", with a declared
    /// default of Custom and trimmed whitespace.
    /// </summary>
    [LxAttribute("NameSpace", "", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, Default="Custom", WhiteSpace=WhiteSpaceType.Trim)]
    public NameSpace_TEnum? NameSpace_ {get;set;}
    
    
    /// <summary>
    /// This identifier pattern is shared by every p-prefixed value and by Name. It needs a leading
    /// letter, then letters, digits or underscores: "Gain_1" passes, "1Gain" and "Gain-1" fail.
    /// </summary>
    [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PAlias {get;set;}
    
    
    [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsAvailable {get;set;}
    
    
    [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsImplemented {get;set;}
    
    
    [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsLocked {get;set;}
    
    
    /// <summary>
    /// Same identifier pattern as the other p-prefixed values, so this stores a name-shaped string
    /// rather than a number like Length.
    /// </summary>
    [LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PLength {get;set;}
    
    
    /// <summary>
    /// BigInteger? like Length, so the parsed value has no fixed-width range.
    /// </summary>
    [LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 36, MinOccurs=0, MaxOccurs=1)]
    public BigInteger? PollingTime {get;set;}
    
    
    [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1)]
    public Representation_TEnum? Representation {get;set;}
    
    
    [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="No")]
    public YesNo_TEnum? Streamable {get;set;}
    
    
    [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string ToolTip {get;set;}
    
    
    [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string? Unit {get;set;}
    
    
    /// <summary>
    /// Optional and nullable, with Beginner declared as the schema default.
    /// </summary>
    [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="Beginner")]
    public Visibility_TEnum? Visibility {get;set;}
    
    
    /// <summary>
    /// An unbounded list: each Address occurrence becomes one string entry, kept as text. The
    /// pattern allows 0x-prefixed hex such as "0x1000" or optionally signed decimal such as "-4".
    /// Unprefixed hex such as "1A" fails.
    /// </summary>
    [LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)", MinOccurs=0, MaxOccurs=int.MaxValue)]
    public List<string> Addresses {get;} = new();
    
    
    /// <summary>
    /// A get-only list created empty, so it is never null. Each IntSwissKnife element becomes one
    /// typed entry.
    /// </summary>
    [LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=int.MaxValue)]
    public List<SwissKnifeTypeCt> IntSwissKnives {get;} = new();
    
    
    /// <summary>
    /// Unbounded list of identifier-shaped strings, one per pAddress element, alongside the literal
    /// Addresses list.
    /// </summary>
    [LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=int.MaxValue)]
    public List<string> PAddresses {get;} = new();
    
    
    /// <summary>
    /// LxElementRef names no element here, so the element name and namespace come from the
    /// IntRegTypeCt.PIndexElm type. The same element type is used here and in IntRegTypeCt.
    /// </summary>
    [LxElementRef(MinOccurs=0, MaxOccurs=int.MaxValue)]
    public List<IntRegTypeCt.PIndexElm> PIndexes {get;} = new();
    
    
    /// <summary>
    /// Unbounded list; each pInvalidator occurrence adds one identifier-shaped string.
    /// </summary>
    [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=int.MaxValue)]
    public List<string> PInvalidators {get;} = new();
    
    
    /// <summary>
    /// Required exactly once. It is initialized to an empty string so the non-nullable property
    /// holds a value on a fresh instance before any XML is read.
    /// </summary>
    [LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=1, MaxOccurs=1)]
    public string PPort {get;set;} = "";
    
    
    /// <summary>
    /// A required attribute with the identifier pattern. The class's DebuggerDisplay shows this
    /// value for each instance.
    /// </summary>
    [LxAttribute("Name", "", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string Name {get;set;} = "";
    
}



/// <summary>
/// A floating point feature
/// </summary>
[LxSimpleComplexTypeDefinition("FloatType", "http://www.genicam.org/GenApi/Version_1_0")]
[DebuggerDisplay("{Name}")]
public class FloatTypeCt : IFloatTypeCt
{
    /// <summary>
    /// Same facets as Description on the register type: optional, with non-empty text when present.
    /// </summary>
    [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string Description {get;set;}
    
    
    [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinOccurs=0, MaxOccurs=1)]
    public string DisplayName {get;set;}
    
    
    [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+", MinOccurs=0, MaxOccurs=1)]
    public string EventID {get;set;}
    
    
    [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)]
    public ExtensionTypeCt Extension {get;set;}
    
    
    /// <summary>
    /// Optional and nullable, with RW declared as the schema default, as on the register type.
    /// </summary>
    [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="RW")]
    public Access_TEnum? ImposedAccessMode {get;set;}
    
    
    /// <summary>
    /// Single-precision and nullable, so an absent Max stays null. The class neither checks Min
    /// against Max nor picks between this literal and pMax.
    /// </summary>
    [LxElementValue("Max", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 17, MinOccurs=0, MaxOccurs=1)]
    public float? Max {get;set;}
    
    
    [LxAttribute("MergePriority", "", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51)]
    public MergePriority_T1Enum? MergePriority {get;set;}
    
    
    /// <summary>
    /// Optional float bound, paired with the name-valued pMin below.
    /// </summary>
    [LxElementValue("Min", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 17, MinOccurs=0, MaxOccurs=1)]
    public float? Min {get;set;}
    
    
    /// <summary>
    /// The C# name has a trailing underscore, but the XML attribute is "NameSpace", unqualified,
    /// with Custom as its declared default.
    /// </summary>
    [LxAttribute("NameSpace", "", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, Default="Custom", WhiteSpace=WhiteSpaceType.Trim)]
    public NameSpace_TEnum? NameSpace_ {get;set;}
    
    
    [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PAlias {get;set;}
    
    
    [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsAvailable {get;set;}
    
    
    [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsImplemented {get;set;}
    
    
    [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PIsLocked {get;set;}
    
    
    /// <summary>
    /// pMax and pMin hold identifier-shaped strings, mapped independently of the numeric Max and
    /// Min elements.
    /// </summary>
    [LxElementValue("pMax", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PMax {get;set;}
    
    
    [LxElementValue("pMin", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PMin {get;set;}
    
    
    /// <summary>
    /// Optional, like Value1. Both can be set on one object, because nothing here makes them
    /// exclusive.
    /// </summary>
    [LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Pattern="[A-Za-z][0-9A-Za-z_]*", MinOccurs=0, MaxOccurs=1)]
    public string PValue {get;set;}
    
    
    [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1)]
    public Representation_TEnum? Representation {get;set;}
    
    
    /// <summary>
    /// Optional and nullable, with No declared as the schema default.
    /// </summary>
    [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="No")]
    public YesNo_TEnum? Streamable {get;set;}
    
    
    [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string ToolTip {get;set;}
    
    
    [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, MinLength = "1", MinOccurs=0, MaxOccurs=1)]
    public string? Unit {get;set;}
    
    
    /// <summary>
    /// The property is named Value1 but maps to the XML element "Value". Renaming the property
    /// leaves the XML unchanged, while editing the first attribute argument changes the element
    /// name.
    /// </summary>
    [LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 17, MinOccurs=0, MaxOccurs=1)]
    public float? Value1 {get;set;}
    
    
    [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 51, WhiteSpace=WhiteSpaceType.Trim, MinOccurs=0, MaxOccurs=1, Default="Beginner")]
    public Visibility_TEnum? Visibility {get;set;}
    
    
    /// <summary>
    /// A required attribute with the same identifier pattern as on FloatRegTypeCt. It is
    /// initialized to an empty string so it is non-null before reading, and DebuggerDisplay shows
    /// it.
    /// </summary>
    [LxAttribute("Name", "", LxValueType.String, (LiquidTechnologies.XmlObjects.Attribution.XsdType) 43, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string Name {get;set;} = "";
    
}
