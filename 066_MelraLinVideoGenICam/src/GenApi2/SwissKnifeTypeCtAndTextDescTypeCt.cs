/*
 * Maps the SwissKnifeType and TextDescType complex types of the GenApi Version_1_1 namespace onto
 * plain C# classes. Each property is tied by a LiquidTechnologies attribute to one child element
 * or unqualified attribute, together with its occurrence limits and patterns. SwissKnifeTypeCt
 * carries a required Formula string plus the named inputs it may refer to: Constant values,
 * Expression strings and pVariable references. Each input kind has its own nested class and is
 * gathered in a get-only list. Several enum types are taken from the GenApi1 namespace, so both
 * schema versions share those values. No member has behaviour: the lists are created empty,
 * optional scalars are null when absent, and required strings start empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>
	/// Swiss knife node to derive value
	/// </summary>
	[global::LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("SwissKnifeType", "http://www.genicam.org/GenApi/Version_1_1")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class SwissKnifeTypeCt : MelraLin.Video.GenICam.GenApi.ISwissKnifeTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCt
	{

		/// <summary>
		/// Optional token with MinLength 1, so when present it must be non-empty.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }
		/// <summary>
		/// Carries the same MinLength 1 rule as Description, a rule the Version_1_0 BooleanTypeCt
		/// DisplayName does not declare.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string DisplayName { get; set; }
		/// <summary>
		/// Unqualified enum type, resolved from this namespace or an enclosing one, unlike the
		/// GenApi1-qualified enums below. No schema default is declared.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayNotation", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public DisplayNotation_TEnum? DisplayNotation { get; set; }
		/// <summary>
		/// Kept as a string, not a number. The pattern allows a 0x-prefixed hex value or a decimal
		/// with an optional minus, so "0x1F" and "-3" match while "1.5" and "0x" do not.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayPrecision", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string DisplayPrecision { get; set; }
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
		public string DocuURL { get; set; }
		/// <summary>
		/// Only whole pairs of hex digits are accepted, so "9C" and "00FF" match but "ABC" does
		/// not.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }
		/// <summary>
		/// Unqualified attribute with no declared default, so null is its only absent state. It
		/// reuses the Version_1_0 YesNo enum.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("ExposeStatic", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }
		/// <summary>
		/// Optional complex child. ExtensionTypeCt is unqualified here, so it resolves from GenApi2
		/// or an enclosing namespace, and GenApi1 is not searched for it.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }
		/// <summary>
		/// The schema default RW is only recorded on the attribute. The property stays null until
		/// set, so absence and an explicit RW remain distinguishable.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }
		/// <summary>
		/// Schema default No. Collapse folds whitespace before the enum name is matched.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }
		/// <summary>
		/// No default is declared, so the property is null when the attribute is absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration)]
		public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }
		/// <summary>
		/// The schema default Custom is recorded on the attribute, and the property is null until
		/// set.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, Default = "Custom", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		/// <summary>
		/// Identifier pattern: a letter, then letters, digits or underscores, so "Gain_1" matches
		/// and "_Gain" does not. Every p-prefixed element in this class uses this pattern,
		/// including the list entries.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }
		/// <summary>
		/// Optional single token with the same identifier pattern as PAlias.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling { get; set; }
		/// <summary>
		/// Optional single token with the same identifier pattern as PAlias.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias { get; set; }
		/// <summary>
		/// PIsAvailable, PIsImplemented and PIsLocked each hold at most one identifier token.
		/// Unlike PErrors and PInvalidators, they are not lists.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }
		/// <summary>
		/// FloatRepresentation_TEnum is unqualified, so it is resolved outside GenApi1 like
		/// DisplayNotation_TEnum. No default is declared.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Representation", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public FloatRepresentation_TEnum? Representation { get; set; }
		/// <summary>
		/// Schema default No is recorded on the attribute, and the property is null when absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }
		/// <summary>
		/// Carries the same MinLength 1 rule as Description.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }
		/// <summary>
		/// Token with MinLength 1. No pattern restricts how the unit is spelled.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Unit", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Unit { get; set; }
		/// <summary>
		/// Schema default Beginner is recorded on the attribute, and the property is null when
		/// absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
		/// <summary>
		/// Constant to be used in formula
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementRefAttribute(MinOccurs = 0, MaxOccurs = 2147483647)]
		public global::System.Collections.Generic.List<ConstantElm> Constants { get; } = new global::System.Collections.Generic.List<ConstantElm>();
		/// <summary>
		/// Name of expression that can be used in formula
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementRefAttribute(MinOccurs = 0, MaxOccurs = 2147483647)]
		public global::System.Collections.Generic.List<ExpressionElm> Expressions { get; } = new global::System.Collections.Generic.List<ExpressionElm>();
		/// <summary>
		/// Formula to compute the (not changeable) value from Variables or Constants
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Formula", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 1, MaxOccurs = 1)]
		public string Formula { get; set; } = @"";
		/// <summary>
		/// Feature Name
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = @"";
		/// <summary>
		/// Unbounded list (MaxOccurs is int.MaxValue) with one identifier token per pError element.
		/// It is get-only and created empty, so entries are added to it rather than the list being
		/// replaced.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public global::System.Collections.Generic.List<string> PErrors { get; } = new global::System.Collections.Generic.List<string>();
		/// <summary>
		/// Referenced node which, if invalidated, invalidate this node
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public global::System.Collections.Generic.List<string> PInvalidators { get; } = new global::System.Collections.Generic.List<string>();
		/// <summary>
		/// Variable can be Value or Selector
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementRefAttribute(MinOccurs = 0, MaxOccurs = 2147483647)]
		public global::System.Collections.Generic.List<PVariableElm> PVariables { get; } = new global::System.Collections.Generic.List<PVariableElm>();
		/// <summary>
		/// Constant to be used in formula
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxSimpleElementDefinitionAttribute("Constant", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.ElementScopeType.Local)]
		public class ConstantElm
		{
			/// <summary>
			/// The element's text content, typed xs:float and held as a non-nullable float. A new
			/// ConstantElm therefore holds 0 until set, and single precision means a literal such
			/// as 0.1 is stored approximately.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxValueAttribute(global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Float)]
			public float Value { get; set; }
			/// <summary>
			/// Required attribute using the identifier pattern. It starts as an empty string.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set; } = @"";
		}
		/// <summary>
		/// Name of expression that can be used in formula
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxSimpleElementDefinitionAttribute("Expression", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.ElementScopeType.Local)]
		public class ExpressionElm
		{
			/// <summary>
			/// Required attribute using the identifier pattern. It starts as an empty string.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set; } = @"";
			/// <summary>
			/// The expression text is the element's content, kept as a token string that no pattern
			/// restricts.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxValueAttribute(global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token)]
			public string Value { get; set; } = @"";
		}
		/// <summary>
		/// Variable can be Value or Selector
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxSimpleElementDefinitionAttribute("pVariable", "http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.ElementScopeType.Local)]
		public class PVariableElm
		{
			/// <summary>
			/// A node name, optionally followed by one suffix: .Value, .Max, .Min, .Inc,
			/// .AccessMode, .Visibility, .CachingMode, or .Entry. plus an entry name. "Width",
			/// "Width.Max" and "Sel.Entry.Mode1" all match.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*((.Value)|(.Max)|(.Min)|(.Inc)|(.AccessMode)|(.Visibility)|(.CachingMode)|(.Entry.[A-Za-z][0-9A-Za-z_]*))?")]
			public string Name { get; set; } = @"";
			/// <summary>
			/// The element content, a plain token string with no pattern, unlike Name.
			/// </summary>
			[global::LiquidTechnologies.XmlObjects.Attribution.LxValueAttribute(global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token)]
			public string Value { get; set; } = @"";
		}
	}

	/// <summary>
	/// Binds TextDescType of Version_1_1. Unlike the other two node classes in this document, it
	/// implements none of the shared GenApi interfaces. DebuggerDisplay shows Name.
	/// </summary>
	[global::LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("TextDescType", "http://www.genicam.org/GenApi/Version_1_1")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class TextDescTypeCt
	{
		/// <summary>
		/// Unqualified attribute with no declared default, reusing the Version_1_0 YesNo enum.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("ExposeStatic", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }
		/// <summary>
		/// No default is declared, so the property is null when the attribute is absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration)]
		public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }
		/// <summary>
		/// The schema default Custom is recorded on the attribute, and the property is null until
		/// set.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, Default = "Custom", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		/// <summary>
		/// Required (MinOccurs 1) and kept as a string, with the same pattern as DisplayPrecision,
		/// for example "0x10" or "-16". No numeric conversion happens here.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Key", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 1, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string Key { get; set; } = @"";
		/// <summary>
		/// Required attribute using the identifier pattern. It starts as an empty string.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = @"";
		/// <summary>
		/// Required single element holding one identifier token. It starts empty, so an instance
		/// that never sets it carries an empty string rather than null.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("p1212Parser", "http://www.genicam.org/GenApi/Version_1_1", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string P1212Parser { get; set; } = @"";
	}

}
