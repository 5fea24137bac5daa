/*
 * Maps two kinds of GenApi XML node, a boolean node and a category, onto plain C# classes whose
 * properties are bound to XML by LiquidTechnologies XmlObjects attributes in the GenApi
 * Version_1_1 namespace. Each attribute records the XML name, whether the item is an unqualified
 * XML attribute (empty namespace) or a child element, its XSD type, and the occurrence, length,
 * pattern and default rules declared for it. The classes contain no logic, so reading and writing
 * is left to the attribute-driven XML library. Single optional items are nullable properties that
 * start as null, while repeatable items are getter-only lists that exist from construction and
 * start empty. The two classes share most members; only the boolean class has on, off and value
 * items and implements the node interfaces, and only the category has a feature list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Schema;
using LiquidTechnologies.XmlObjects.Attribution;
using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.GenICam.GenApi1;
using MelraLin.Video.GenICam.GenApi2;

namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>
	/// Binds this class to the schema type BooleanType; DebuggerDisplay makes the debugger show the
	/// node by its Name rather than by the class name.
	/// </summary>
	[LxSimpleComplexTypeDefinition("BooleanType", "http://www.genicam.org/GenApi/Version_1_1")]
	[DebuggerDisplay("{Name}")]
	public class BooleanTypeCt : IBooleanTypeCt, IValueTypeCt, ITypeCtEx, ITypeCt, ITypeCtInvalidators
	{
		/// <summary>
		/// Required attribute whose pattern needs a leading letter followed by letters, digits or
		/// underscores, e.g. "Gain_1" matches but "1Gain" does not; since it starts as an empty
		/// string, it must be assigned before the object is written out.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.NormalizedString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";


		/// <summary>
		/// MinLength of 1 means an element that is present must not be empty; leaving the property
		/// null omits it instead.
		/// </summary>
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? Description { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? DisplayName { get; set; }

		[LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
		public string? DocuURL { get; set; }

		/// <summary>
		/// The pattern accepts one or more pairs of hex digits, so "A0B1" matches while an
		/// odd-length string such as "ABC" does not.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string? EventID { get; set; }

		/// <summary>
		/// Declared as an XML attribute rather than a child element, with whitespace preserved so
		/// the enum text is matched exactly as written.
		/// </summary>
		[LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.String, WhiteSpace = WhiteSpaceType.Preserve)]
		public YesNo_TEnum? ExposeStatic { get; set; }

		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt? Extension { get; set; }

		/// <summary>
		/// The schema default "RW" is recorded only in the attribute; the property itself starts as
		/// null, so code reading it must treat null as the unset case.
		/// </summary>
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Preserve)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		[LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Preserve)]
		public YesNo_TEnum? IsDeprecated { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.String)]
		public MergePriority_T1Enum? MergePriority { get; set; }

		/// <summary>
		/// The trailing underscore keeps this property name distinct from the schema name
		/// NameSpace; its declared default is "Custom".
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.String, WhiteSpace = WhiteSpaceType.Preserve, Default = "Custom")]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		/// <summary>
		/// XSD patterns must match the whole string, so this accepts either a 0x or 0X prefixed hex
		/// number such as "0x1F" or a decimal integer with an optional minus such as "-5", but not
		/// bare hex like "1F".
		/// </summary>
		[LxElementValue("OffValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string? OffValue { get; set; }

		/// <summary>
		/// Uses the same hex-or-decimal pattern as OffValue, e.g. "1" or "0x01".
		/// </summary>
		[LxElementValue("OnValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string? OnValue { get; set; }

		/// <summary>
		/// This and the other single p-prefixed properties use the same pattern as Name, so each
		/// holds a name-shaped string rather than a value.
		/// </summary>
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PAlias { get; set; }

		[LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PBlockPolling { get; set; }

		[LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PCastAlias { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsAvailable { get; set; }

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsImplemented { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsLocked { get; set; }

		/// <summary>
		/// Holds a name in the same form as Name, while Value1 below holds a literal boolean.
		/// </summary>
		[LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PValue { get; set; }

		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Preserve)]
		public YesNo_TEnum? Streamable { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? ToolTip { get; set; }

		/// <summary>
		/// Named Value1 but bound to the element "Value"; as xs:boolean its XML text may be true,
		/// false, 1 or 0, and null means the element is absent.
		/// </summary>
		[LxElementValue("Value", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.Boolean, MinOccurs = 0, MaxOccurs = 1)]
		public bool? Value1 { get; set; }

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Preserve)]
		public Visibility_TEnum? Visibility { get; set; }

		/// <summary>
		/// MaxOccurs of int.MaxValue allows the element to repeat without a limit, so each
		/// occurrence becomes one entry; the list is created with the object and has no setter, so
		/// callers add to it instead of replacing it.
		/// </summary>
		[LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors { get; } = new List<string>();


		/// <summary>
		/// Repeatable like PErrors, with each entry in the Name pattern.
		/// </summary>
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();


		/// <summary>
		/// Another unbounded list of names; the plural property name stands for the repeated
		/// "pSelected" element.
		/// </summary>
		[LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PSelecteds { get; } = new List<string>();

	}

	/// <summary>
	/// Binds to the schema type CategoryType; it carries the same descriptive and access members as
	/// the boolean node but implements none of the node interfaces.
	/// </summary>
	[LxSimpleComplexTypeDefinition("CategoryType", "http://www.genicam.org/GenApi/Version_1_1")]
	[DebuggerDisplay("{Name}")]
	public class CategoryTypeCt
	{
		/// <summary>
		/// Required and pattern-checked like the boolean node's Name, and likewise starts as an
		/// empty string that must be replaced before writing.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.NormalizedString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";


		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? Description { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? DisplayName { get; set; }

		[LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
		public string? DocuURL { get; set; }

		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string? EventID { get; set; }

		[LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.String, WhiteSpace = WhiteSpaceType.Preserve)]
		public YesNo_TEnum? ExposeStatic { get; set; }

		/// <summary>
		/// Bound with LxElementCt because Extension is a complex child element, unlike the
		/// plain-value elements around it.
		/// </summary>
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt? Extension { get; set; }

		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Preserve)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		[LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Preserve)]
		public YesNo_TEnum? IsDeprecated { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.String)]
		public MergePriority_T1Enum? MergePriority { get; set; }

		/// <summary>
		/// Declared default "Custom", kept only in the attribute; the property starts as null.
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.String, WhiteSpace = WhiteSpaceType.Preserve, Default = "Custom")]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PAlias { get; set; }

		[LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PBlockPolling { get; set; }

		[LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PCastAlias { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsAvailable { get; set; }

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsImplemented { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsLocked { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? ToolTip { get; set; }

		/// <summary>
		/// The schema default "Beginner" applies only when the element is absent; the C# property
		/// does not take that value by itself.
		/// </summary>
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.String, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Preserve)]
		public Visibility_TEnum? Visibility { get; set; }

		/// <summary>
		/// Unbounded list of names in the Name pattern, created with the object and never null.
		/// </summary>
		[LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors { get; } = new List<string>();


		/// <summary>
		/// Only the category has this list; each repeated "pFeature" element adds one name, and an
		/// absent element leaves the list empty.
		/// </summary>
		[LxElementValue("pFeature", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PFeatures { get; } = new List<string>();


		/// <summary>
		/// Same form as PFeatures and PErrors: unbounded, getter-only and starting empty.
		/// </summary>
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.NormalizedString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

	}
}
