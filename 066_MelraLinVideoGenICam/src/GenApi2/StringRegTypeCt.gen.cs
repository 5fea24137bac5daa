/*
 * Holds one StringRegType element of the GenApi Version_1_1 XML schema as a plain object with no
 * logic of its own. Each property carries a LiquidTechnologies XmlObjects tag naming its XML
 * attribute or element, its XSD type, occurrence bounds, pattern and schema default, for that
 * library to map XML to and from the object. Single values are settable properties, repeatable
 * elements are get-only lists that start empty, and nested complex elements use their own Ct
 * classes. Name, AccessMode and PPort are the only required parts; every other tag allows the
 * attribute or element to be absent.
 */
namespace MelraLin.Video.GenICam.GenApi2
{
  using MelraLin.Video.GenICam.GenApi;
  using MelraLin.Video.GenICam.GenApi1;
  using LiquidTechnologies.XmlObjects.Attribution;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  
  
  /// <summary>
  /// Binds the class to the StringRegType complex type, and DebuggerDisplay shows each instance by
  /// its Name, so a list of these objects reads as node names while debugging. Each property below
  /// maps to one XML attribute (LxAttribute), text element (LxElementValue) or nested object
  /// element (LxElementCt).
  /// </summary>
  [LxSimpleComplexTypeDefinitionAttribute("StringRegType", "http://www.genicam.org/GenApi/Version_1_1")]
  [DebuggerDisplayAttribute("{Name}")]
  public class StringRegTypeCt : object, IStringRegTypeCt
  {
    /// <summary>
    /// Required attribute, and the pattern other nodes' references copy. It needs a letter first,
    /// then letters, digits or underscores: Width_2 matches, while 2Width and Width-2 do not. The
    /// initial empty string does not match, so a caller must set a real name before the object
    /// stands for a valid element.
    /// </summary>
    [LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";
    
    /// <summary>
    /// Required element (MinOccurs 1) held as a non-nullable enum with no initializer, so a fresh
    /// instance holds the enum's zero value; the RO in the tag records the schema default and is
    /// not assigned by this class.
    /// </summary>
    [LxElementValueAttribute("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=1, MaxOccurs=1, Default="RO", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }
    
    /// <summary>
    /// Optional enum elements like this one are Nullable with no initializer, so a fresh instance
    /// holds null. The Default text, here WriteThrough, is only recorded in the tag, so code that
    /// wants the effective value has to apply that default to null itself.
    /// </summary>
    [LxElementValueAttribute("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="WriteThrough", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum> Cachable { get; set; }
    
    /// <summary>
    /// Description, DisplayName and ToolTip carry MinLength 1. When the element is present its text
    /// needs at least one character, so an empty string fails; the property starts null, matching
    /// MinOccurs 0.
    /// </summary>
    [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string Description { get; set; } = null;
    
    [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string DisplayName { get; set; } = null;
    
    [LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
    public string DocuURL { get; set; } = null;
    
    /// <summary>
    /// Needs whole pairs of hex digits: 0A1F matches, while A1F (odd count) and empty text do not.
    /// </summary>
    [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
    public string EventID { get; set; } = null;
    
    /// <summary>
    /// ExposeStatic and MergePriority are optional attributes with no schema default in their tags,
    /// and both start null.
    /// </summary>
    [LxAttributeAttribute("ExposeStatic", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> ExposeStatic { get; set; } = default;
    
    /// <summary>
    /// Nested complex element held as its own object; it starts null because the element is
    /// optional.
    /// </summary>
    [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
    public ExtensionTypeCt Extension { get; set; } = null;
    
    [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessMode { get; set; }
    
    [LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> IsDeprecated { get; set; }
    
    /// <summary>
    /// Literal length kept as text, in 0x hex or in decimal without a leading zero: 0x20 and 32
    /// match, while 0 and 032 do not. A caller needing a number must parse either form itself.
    /// PLength holds the alternative, a reference shaped like a node name.
    /// </summary>
    [LxElementValueAttribute("Length", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
    public string Length { get; set; } = null;
    
    [LxAttributeAttribute("MergePriority", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum> MergePriority { get; set; } = default;
    
    /// <summary>
    /// Maps the NameSpace attribute. It starts null, with Custom recorded as the schema default.
    /// </summary>
    [LxAttributeAttribute("NameSpace", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Default="Custom", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum> NameSpace_ { get; set; }
    
    /// <summary>
    /// MaxOccurs 2147483647 is int.MaxValue and marks an unbounded repeat. Repeatable elements are
    /// get-only lists created empty, so they are never null and callers add to or clear them rather
    /// than assign new ones. Each Address is 0x hex or signed decimal: 0x1000 and -4 match, while
    /// 0x on its own does not.
    /// </summary>
    [LxElementValueAttribute("Address", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
    public System.Collections.Generic.List<string> Addresses { get; } = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// Every p-prefixed string here uses the same pattern as Name, so it holds text shaped like
    /// another node's name rather than a literal value.
    /// </summary>
    [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PAlias { get; set; } = null;
    
    [LxElementValueAttribute("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PAddresses { get; } = new System.Collections.Generic.List<string>();
    
    [LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PBlockPolling { get; set; } = null;
    
    [LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PCastAlias { get; set; } = null;
    
    [LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PErrors { get; } = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// Repeatable nested elements, each one a PIndexTypeCt object.
    /// </summary>
    [LxElementCtAttribute("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=2147483647)]
    public System.Collections.Generic.List<PIndexTypeCt> PIndexes { get; } = new System.Collections.Generic.List<PIndexTypeCt>();
    
    [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsAvailable { get; set; } = null;
    
    [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsImplemented { get; set; } = null;
    
    [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsLocked { get; set; } = null;
    
    [LxElementValueAttribute("pLength", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PLength { get; set; } = null;
    
    [LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PInvalidators { get; } = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// Unlike Length, the decimal branch here is [0-9]+, so 0 and 0100 match; hex still needs the
    /// 0x prefix, as in 0x64.
    /// </summary>
    [LxElementValueAttribute("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[0-9]+")]
    public string PollingTime { get; set; } = null;
    
    /// <summary>
    /// Required element (MinOccurs 1) with the node-name pattern. Like Name, it starts as an empty
    /// string that does not match, so it must be set.
    /// </summary>
    [LxElementValueAttribute("pPort", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=1, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PPort { get; set; } = "";
    
    [LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> Streamable { get; set; }
    
    [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string ToolTip { get; set; } = null;
    
    [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibility { get; set; }
    
    /// <summary>
    /// Repeatable nested IntSwissKnife elements, each held as its own IntSwissKnifeTypeCt object in
    /// a list that starts empty.
    /// </summary>
    [LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=2147483647)]
    public System.Collections.Generic.List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new System.Collections.Generic.List<IntSwissKnifeTypeCt>();
  }
}
