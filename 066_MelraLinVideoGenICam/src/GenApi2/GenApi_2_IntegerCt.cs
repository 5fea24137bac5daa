/*
 * Describes two element types of a GenApi schema namespace as plain classes. Their attributes tell
 * the Liquid Technologies XmlObjects library how each property maps to an XML attribute, a child
 * element or text content. IntegerTypeCt holds an integer node: its name, display texts, limits
 * and step, default and current values, state flags, and many single or repeated values that use
 * the same name pattern as Name. IntKeyTypeCt holds a name, a required Key and a required
 * p1212Parser name. Numbers are kept as strings, so hex and decimal forms are stored exactly as
 * written. No property checks its own value, because every property is an auto-property; the
 * Pattern, MinOccurs and MaxOccurs settings exist only as facets in the attributes.
 */
using System;
using System.Collections.Generic;
using MelraLin.Video.GenICam.GenApi1;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
   #region Types

   /// <summary>
   /// Maps the IntegerType complex type. XML names come from the attribute strings, not from the
   /// property names, so PErrors reads the repeated pError element and Value1 reads the Value
   /// element; renaming a property does not change the XML. A single optional element is a nullable
   /// property that starts as null. A repeatable element (MaxOccurs Int32.MaxValue) is a get-only
   /// list that starts empty, so it is never null. DebuggerDisplay shows Name when an instance is
   /// inspected.
   /// </summary>
   [LxSimpleComplexTypeDefinition("IntegerType", "http://www.genicam.org/GenApi/Version_1_1")]
   [System.Diagnostics.DebuggerDisplay("{Name}")]
   public class IntegerTypeCt : MelraLin.Video.GenICam.GenApi.IIntegerTypeCt
   {
      /// <summary>
      /// Required attribute. As a schema pattern it must match the whole value: a letter first,
      /// then letters, digits or underscores. "Gain_1" passes, while "1Gain" and the initial ""
      /// fail.
      /// </summary>
      [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string Name { get; set; } = "";

      [LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? Description { get; set; }

      [LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? DisplayName { get; set; }

      [LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
      public string? DocuURL { get; set; }

      /// <summary>
      /// Must be one or more pairs of hex digits, so the length is even and non-zero: "0A1B"
      /// passes, "A1B" fails.
      /// </summary>
      [LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
      public string? EventID { get; set; }

      [LxAttribute("ExposeStatic", "", LxValueType.EnumName, XsdType.XsdEnum, WhiteSpace = WhiteSpaceType.Collapse)]
      public YesNo_TEnum? ExposeStatic { get; set; }

      [LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
      public ExtensionTypeCt? Extension { get; set; }

      /// <summary>
      /// The attribute records a schema default of RW, but the property itself starts as null.
      /// IsDeprecated, Streamable and Visibility below follow the same shape, each with its own
      /// default.
      /// </summary>
      [LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumName, XsdType.XsdEnum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
      public Access_TEnum? ImposedAccessMode { get; set; }

      /// <summary>
      /// Decimal values must be positive with no leading zero: "5" passes, while "0", "-1" and "05"
      /// fail. The hex branch accepts forms such as "0x10".
      /// </summary>
      [LxElementValue("Inc", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
      public string? Inc { get; set; }

      [LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumName, XsdType.XsdEnum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
      public YesNo_TEnum? IsDeprecated { get; set; }

      /// <summary>
      /// Integer pattern shared with Min, Value1, ValueDefault, Key and both Index attributes: hex
      /// with a 0x or 0X prefix, or an optional minus sign followed by decimal digits. For example,
      /// "0x1F" and "-42" pass, while "+5" and "1.5" fail.
      /// </summary>
      [LxElementValue("Max", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public string? Max { get; set; }

      [LxAttribute("MergePriority", "", LxValueType.EnumName, XsdType.XsdEnum)]
      public MergePriority_T1Enum? MergePriority { get; set; }

      [LxElementValue("Min", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public string? Min { get; set; }

      /// <summary>
      /// Maps the NameSpace attribute; the trailing underscore exists only in the C# name. The
      /// schema default is Custom, but the property starts as null.
      /// </summary>
      [LxAttribute("NameSpace", "", LxValueType.EnumName, XsdType.XsdEnum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
      public NameSpace_TEnum? NameSpace_ { get; set; }

      /// <summary>
      /// Each p-prefixed value here and below holds a name in the same pattern as Name, such as
      /// "GainRaw", not a number.
      /// </summary>
      [LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PAlias { get; set; }

      [LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PBlockPolling { get; set; }

      [LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PCastAlias { get; set; }

      /// <summary>
      /// One entry per repeated pError element. The list is created with the object and exposes
      /// only a getter, so callers add to it rather than replace it; the same holds for
      /// PInvalidators, PSelecteds, PValueCopies and both indexed lists.
      /// </summary>
      [LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = Int32.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public List<string> PErrors { get; } = new List<string>();

      [LxElementValue("pInc", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PInc { get; set; }

      [LxElementValue("pIndex", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PIndex { get; set; }

      [LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = Int32.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public List<string> PInvalidators { get; } = new List<string>();

      [LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsAvailable { get; set; }

      [LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsImplemented { get; set; }

      [LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PIsLocked { get; set; }

      [LxElementValue("pMax", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PMax { get; set; }

      [LxElementValue("pMin", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PMin { get; set; }

      [LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = Int32.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public List<string> PSelecteds { get; } = new List<string>();

      [LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PValue { get; set; }

      [LxElementValue("pValueCopy", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = Int32.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public List<string> PValueCopies { get; } = new List<string>();

      [LxElementValue("pValueDefault", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string? PValueDefault { get; set; }

      /// <summary>
      /// Local pValueIndexed element: a required Index attribute in the integer pattern, paired
      /// with text content in the name pattern, for example Index "0x2" with text "GainRaw". Both
      /// start as "", which neither pattern accepts, so both must be set before the element fits
      /// the schema.
      /// </summary>
      [LxSimpleElementDefinition("pValueIndexed", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
      public class PValueIndexedElm
      {
         [LxAttribute("Index", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
         public string Index { get; set; } = "";

         [LxValue(LxValueType.Value, XsdType.XsdString, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
         public string Value { get; set; } = "";
      }

      /// <summary>
      /// LxElementRef carries no element name, so the name and namespace of each entry come from
      /// PValueIndexedElm's own LxSimpleElementDefinition.
      /// </summary>
      [LxElementRef(MinOccurs = 0, MaxOccurs = Int32.MaxValue)]
      public List<PValueIndexedElm> PValueIndexeds { get; } = new List<PValueIndexedElm>();

      /// <summary>
      /// Unlike the enum elements around it, no schema default is recorded here, so null has no
      /// declared fallback.
      /// </summary>
      [LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumName, XsdType.XsdEnum, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
      public IntRepresentation_TEnum? Representation { get; set; }

      [LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumName, XsdType.XsdEnum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
      public YesNo_TEnum? Streamable { get; set; }

      [LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? ToolTip { get; set; }

      [LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? Unit { get; set; }

      [LxElementValue("ValidValueSet", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
      public string? ValidValueSet { get; set; }

      /// <summary>
      /// Maps the element named Value, which matches the integer pattern, for example "0x0" or
      /// "100".
      /// </summary>
      [LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public string? Value1 { get; set; }

      /// <summary>
      /// Same shape as PValueIndexedElm, but the text content follows the integer pattern instead
      /// of a name, for example Index "1" with text "-8". Both fields again start as "", which the
      /// pattern rejects.
      /// </summary>
      [LxSimpleElementDefinition("ValueIndexed", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
      public class ValueIndexedElm
      {
         [LxAttribute("Index", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
         public string Index { get; set; } = "";

         [LxValue(LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
         public string Value { get; set; } = "";
      }

      [LxElementRef(MinOccurs = 0, MaxOccurs = Int32.MaxValue)]
      public List<ValueIndexedElm> ValueIndexeds { get; } = new List<ValueIndexedElm>();

      [LxElementValue("ValueDefault", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public string? ValueDefault { get; set; }

      [LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.EnumName, XsdType.XsdEnum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
      public Visibility_TEnum? Visibility { get; set; }

   }
   /// <summary>
   /// Maps IntKeyType. Unlike IntegerTypeCt, it implements no interface and has no optional
   /// elements. Key and p1212Parser each have MinOccurs and MaxOccurs of 1, so exactly one of each
   /// is expected.
   /// </summary>
   [LxSimpleComplexTypeDefinition("IntKeyType", "http://www.genicam.org/GenApi/Version_1_1")]
   [System.Diagnostics.DebuggerDisplay("{Name}")]
   public class IntKeyTypeCt
   {
      /// <summary>
      /// These three attributes repeat the declarations found on IntegerTypeCt, including the
      /// Custom default for NameSpace.
      /// </summary>
      [LxAttribute("ExposeStatic", "", LxValueType.EnumName, XsdType.XsdEnum, WhiteSpace = WhiteSpaceType.Collapse)]
      public YesNo_TEnum? ExposeStatic { get; set; }

      [LxAttribute("MergePriority", "", LxValueType.EnumName, XsdType.XsdEnum)]
      public MergePriority_T1Enum? MergePriority { get; set; }

      [LxAttribute("NameSpace", "", LxValueType.EnumName, XsdType.XsdEnum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
      public NameSpace_TEnum? NameSpace_ { get; set; }

      /// <summary>
      /// Starts as "", which the integer pattern rejects, so a new instance does not fit the schema
      /// until Key is set, for example to "0x10".
      /// </summary>
      [LxElementValue("Key", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
      public string Key { get; set; } = "";

      [LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string Name { get; set; } = "";

      /// <summary>
      /// Same rule in the name pattern: a value such as "Parser1" passes, while the initial ""
      /// fails.
      /// </summary>
      [LxElementValue("p1212Parser", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
      public string P1212Parser { get; set; } = "";

   }
   #endregion
}
