/*
 * Holds one StringType element of the GenApi Version_1_1 XML schema as a plain object with no
 * logic of its own. Its properties are tagged for LiquidTechnologies XmlObjects with XML names,
 * XSD types, occurrence bounds, patterns and schema defaults. Unlike StringRegTypeCt, it has no
 * port, address, length or AccessMode. Its text comes either as a literal Value or as a pValue
 * reference to another node, and Name is its only required part.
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
  /// Binds the class to the StringType complex type, and DebuggerDisplay shows each instance by its
  /// Name while debugging.
  /// </summary>
  [LxSimpleComplexTypeDefinitionAttribute("StringType", "http://www.genicam.org/GenApi/Version_1_1")]
  [DebuggerDisplayAttribute("{Name}")]
  public class StringTypeCt : object, IStringTypeCt
  {
    /// <summary>
    /// Required attribute: a letter, then letters, digits or underscores, so Gain_A matches and
    /// _Gain does not. It starts as an empty string, which fails that pattern, so a caller has to
    /// assign it before the object is a valid element.
    /// </summary>
    [LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string Name { get; set; } = "";
    
    /// <summary>
    /// Description, DisplayName and ToolTip need at least one character when present (MinLength 1),
    /// so an empty string fails; each starts null, matching MinOccurs 0.
    /// </summary>
    [LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string Description { get; set; } = null;
    
    [LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string DisplayName { get; set; } = null;
    
    [LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
    public string DocuURL { get; set; } = null;
    
    /// <summary>
    /// Needs whole pairs of hex digits: 00FF matches, while 0FF does not.
    /// </summary>
    [LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
    public string EventID { get; set; } = null;
    
    /// <summary>
    /// Optional attributes with no schema default in the tag; ExposeStatic and MergePriority both
    /// start null.
    /// </summary>
    [LxAttributeAttribute("ExposeStatic", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> ExposeStatic { get; set; } = default;
    
    /// <summary>
    /// Optional nested element held as its own object, starting null.
    /// </summary>
    [LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
    public ExtensionTypeCt Extension { get; set; } = null;
    
    /// <summary>
    /// Optional enum elements are Nullable with no initializer, so they start null. The Default in
    /// the tag (RW here, No and Beginner below) is only recorded there, so code that wants the
    /// effective value applies it to null itself.
    /// </summary>
    [LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessMode { get; set; }
    
    [LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> IsDeprecated { get; set; }
    
    [LxAttributeAttribute("MergePriority", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum> MergePriority { get; set; } = default;
    
    /// <summary>
    /// Maps the NameSpace attribute. It starts null, with Custom recorded as the schema default.
    /// </summary>
    [LxAttributeAttribute("NameSpace", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Default="Custom", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum> NameSpace_ { get; set; }
    
    /// <summary>
    /// Each p-prefixed string uses the Name pattern, so it holds text shaped like another node's
    /// name rather than a literal value.
    /// </summary>
    [LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PAlias { get; set; } = null;
    
    [LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PBlockPolling { get; set; } = null;
    
    [LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PCastAlias { get; set; } = null;
    
    /// <summary>
    /// MaxOccurs 2147483647 (int.MaxValue) means any number of repeats. The list is get-only and
    /// created empty, so it is never null and callers fill it rather than replace it.
    /// </summary>
    [LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PErrors { get; } = new System.Collections.Generic.List<string>();
    
    [LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsAvailable { get; set; } = null;
    
    [LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsImplemented { get; set; } = null;
    
    [LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PIsLocked { get; set; } = null;
    
    [LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public System.Collections.Generic.List<string> PInvalidators { get; } = new System.Collections.Generic.List<string>();
    
    /// <summary>
    /// Reference counterpart of Value1. Both are optional, and nothing in this class ties them
    /// together or requires either one.
    /// </summary>
    [LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
    public string PValue { get; set; } = null;
    
    [LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> Streamable { get; set; }
    
    [LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
    public string ToolTip { get; set; } = null;
    
    /// <summary>
    /// Maps the element named Value. It has no pattern or length limit, so any normalized text
    /// fits, empty included.
    /// </summary>
    [LxElementValueAttribute("Value", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, LiquidTechnologies.XmlObjects.Attribution.XsdType.NormalizedString, MinOccurs=0, MaxOccurs=1)]
    public string Value1 { get; set; } = null;
    
    /// <summary>
    /// Optional, starting null, with Beginner recorded as the schema default.
    /// </summary>
    [LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Enum, LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
    public System.Nullable<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibility { get; set; }
  }
}
