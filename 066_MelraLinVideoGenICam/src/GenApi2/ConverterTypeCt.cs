using LiquidTechnologies.XmlObjects.Attribution;
using MelraLin.Video.GenICam.GenApi1;
using System;
using System.Collections.Generic;
using MelraLin.Video.GenICam.GenApi;
using System.Diagnostics;
#pragma warning disable 612, 618, 0109, 1591

namespace MelraLin.Video.GenICam.GenApi2
{

	/// <summary>
	/// Maps to the ConverterType complex type in the GenApi 1.1 namespace; the debugger display
	/// shows only Name.
	/// </summary>
	[LxSimpleComplexTypeDefinitionAttribute("ConverterType","http://www.genicam.org/GenApi/Version_1_1")]
	[DebuggerDisplay("{Name}")]
	public class ConverterTypeCt : IConverterTypeCt
	{
		#region ConverterTypeCt Elements

		/// <summary>
		/// Constant element, which assigns a fixed value to a symbolic variable
		///</summary>
		[LxSimpleElementDefinitionAttribute("Constant", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class ConstantElm
		{
			/// <summary>
			/// The constant is stored as an XSD float, so values are held at single precision; 0.1
			/// reads back as about 0.100000001.
			/// </summary>
			[LxValueAttribute(LxValueType.Value, XsdType.XsdFloat)]
			public float Value
			{
				get;
				set;
			}

			/// <summary>
			/// Required; the same identifier rule as the node name, with no member suffix allowed.
			/// </summary>
			[LxAttributeAttribute("Name","",LxValueType.Value,XsdType.XsdString,Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set;} = "";

		}

		/// <summary>
		/// Contains an expression that can be automatically calculated.
		///</summary>
		[LxSimpleElementDefinitionAttribute("Expression", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class ExpressionElm
		{
			/// <summary>
			/// Holds the expression text as written; nothing in this class parses or checks it.
			/// </summary>
			[LxValueAttribute(LxValueType.Value, XsdType.XsdString)]
			public string Value { get; set;} = "";

			/// <summary>
			/// Required; identifier rule as for constants.
			/// </summary>
			[LxAttributeAttribute("Name","",LxValueType.Value,XsdType.XsdString,Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set;} = "";

		}

		/// <summary>
		/// Associates a name with a feature node for use in formula
		///</summary>
		[LxSimpleElementDefinitionAttribute("pVariable", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class PVariableElm
		{
			/// <summary>
			/// The name of the feature node that the variable stands for.
			/// </summary>
			[LxValueAttribute(LxValueType.Value, XsdType.XsdString)]
			public string Value { get; set;} = "";

			/// <summary>
			/// Unlike the other names, a variable name may end in a member suffix such as ".Max",
			/// ".AccessMode" or ".Entry.Name", so a formula can read one property of the referenced
			/// node rather than only its value. The dots in the pattern are unescaped and match any
			/// character.
			/// </summary>
			[LxAttributeAttribute("Name","",LxValueType.Value,XsdType.XsdString,Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*((.Value)|(.Max)|(.Min)|(.Inc)|(.AccessMode)|(.Visibility)|(.CachingMode)|(.Entry.[A-Za-z][0-9A-Za-z_]*))?")]
			public string Name { get; set;} = "";

		}
		#endregion ConverterTypeCt Elements

		/// <summary>
		/// Optional, but if present it must be at least one character long, so use null rather than
		/// "" to leave it out.
		/// </summary>
		[LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Description {get;set;}
		/// <summary>
		/// any xml-allowed string containing the display name, default is the feature name
		///</summary>
		[LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string DisplayName {get;set;}
		/// <summary>
		/// Null when absent; whitespace is collapsed before the enum value is matched.
		/// </summary>
		[LxElementValueAttribute("DisplayNotation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
		public DisplayNotation_TEnum? DisplayNotation {get;set;}
		/// <summary>
		/// Digits after floating point. If not provided, default is up to the viewer.
		///</summary>
		[LxElementValueAttribute("DisplayPrecision", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string DisplayPrecision {get;set;}
		/// <summary>
		/// Link to online documentation
		///</summary>
		[LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
		public string DocuURL {get;set;}
		/// <summary>
		/// Event ID of an event that reports changes of this node
		///</summary>
		[LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID {get;set;}
		/// <summary>
		/// An XML attribute rather than a child element; null means it is not written.
		/// </summary>
		[LxAttributeAttribute("ExposeStatic","",LxValueType.Enum,XsdType.Enum,WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? ExposeStatic {get;set;}
		/// <summary>
		/// Optional extension content; null means no Extension element is written.
		/// </summary>
		[LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
		public ExtensionTypeCt Extension {get;set;}
		/// <summary>
		/// Nullable: null means the element was absent, and the schema default "RW" then applies to
		/// readers of the XML rather than to this property.
		/// </summary>
		[LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode {get;set;}
		/// <summary>
		/// Element containing "Yes" if the node is deprecated.
		///</summary>
		[LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? IsDeprecated {get;set;}
		/// <summary>
		/// Null when absent; the schema default "No" is not filled into the property.
		/// </summary>
		[LxElementValueAttribute("IsLinear", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? IsLinear {get;set;}
		/// <summary>
		/// An attribute without a schema default; null means it is omitted.
		/// </summary>
		[LxAttributeAttribute("MergePriority","",LxValueType.Enum,XsdType.Enum)]
		public MergePriority_T1Enum? MergePriority {get;set;}
		/// <summary>
		/// The trailing underscore keeps the property name apart from the NameSpace enum type; the
		/// XML attribute is still "NameSpace", with a default of "Custom".
		/// </summary>
		[LxAttributeAttribute("NameSpace","",LxValueType.Enum,XsdType.Enum,Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ {get;set;}
		/// <summary>
		/// Optional single node name; it follows the same identifier rule as Name.
		/// </summary>
		[LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias {get;set;}
		/// <summary>
		/// Optional single node name under the identifier rule.
		/// </summary>
		[LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling {get;set;}
		/// <summary>
		/// Optional single node name under the identifier rule.
		/// </summary>
		[LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias {get;set;}
		/// <summary>
		/// Pointer node to an IsAvailable flag node
		///</summary>
		[LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable {get;set;}
		/// <summary>
		/// Pointer node to an IsImplemented flag node
		///</summary>
		[LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented {get;set;}
		/// <summary>
		/// Pointer node to an IsLocked flag node
		///</summary>
		[LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked {get;set;}
		/// <summary>
		/// Float representation hint for GUI
		///</summary>
		[LxElementValueAttribute("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
		public FloatRepresentation_TEnum? Representation {get;set;}
		/// <summary>
		/// Null when absent; the schema default "Automatic" is left to consumers.
		/// </summary>
		[LxElementValueAttribute("Slope", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Automatic", WhiteSpace=WhiteSpaceType.Collapse)]
		public Slope_TEnum? Slope {get;set;}
		[LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable {get;set;}
		/// <summary>
		/// A tool-tip (mouse over help)for display
		///</summary>
		[LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string ToolTip {get;set;}
		/// <summary>
		/// The unit can be rendered besides floating-point value presentation to the user
		///</summary>
		[LxElementValueAttribute("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Unit {get;set;}
		/// <summary>
		/// Null when absent; consumers should treat it as "Beginner".
		/// </summary>
		[LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility {get;set;}
		/// <summary>
		/// A constant value specific to a certain camera entity (leaf)
		///</summary>
		[LxElementRefAttribute(MaxOccurs=int.MaxValue, MinOccurs=0)]
		public List<ConstantElm> Constants {get;} = new List<ConstantElm>();
		/// <summary>
		/// Unbounded and optional; each entry carries its own Name so formulas can refer to it, and
		/// an empty list writes no Expression elements.
		/// </summary>
		[LxElementRefAttribute(MaxOccurs=int.MaxValue, MinOccurs=0)]
		public List<ExpressionElm> Expressions {get;} = new List<ExpressionElm>();
		/// <summary>
		/// Exactly one FormulaFrom is required; the empty string default keeps the property
		/// non-null but is not a usable formula, so a node built in code must have it set before it
		/// is written.
		/// </summary>
		[LxElementValueAttribute("FormulaFrom", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=1, MaxOccurs=1)]
		public string FormulaFrom { get; set;} = "";
		/// <summary>
		/// Exactly one FormulaTo is required, the counterpart of FormulaFrom; the same rule about
		/// the empty default applies.
		/// </summary>
		[LxElementValueAttribute("FormulaTo", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=1, MaxOccurs=1)]
		public string FormulaTo { get; set;} = "";
		/// <summary>
		/// Required attribute; the pattern allows only a letter followed by letters, digits or
		/// underscores, so "1Gain" or "Gain.Value" fails validation when the document is checked
		/// against the schema.
		/// </summary>
		[LxAttributeAttribute("Name","",LxValueType.Value,XsdType.XsdString,Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set;} = "";
		/// <summary>
		/// Zero or more names of error nodes, each checked against the identifier pattern; list
		/// order is kept when written.
		/// </summary>
		[LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=int.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors {get;} = new List<string>();
		/// <summary>
		/// This node's value can change at any time (the state of a node also depends on the state of other nodes, so the latter can "invalidate" the former)
		///</summary>
		[LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=0, MaxOccurs=int.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators {get;} = new List<string>();
		/// <summary>
		/// Exactly one pValue is required and it must hold a single node name, so an empty default
		/// will not satisfy the pattern on output.
		/// </summary>
		[LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString,MinOccurs=1, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PValue { get; set;} = "";
		/// <summary>
		/// Associates a name with a feature node for use in formula
		///</summary>
		[LxElementRefAttribute(MaxOccurs=int.MaxValue, MinOccurs=0)]
		public List<PVariableElm> PVariables {get;} = new List<PVariableElm>();
	}
}
#pragma warning restore 612, 618, 0109, 1591
