/*
 * Two XML-bound classes for the GenApi Version_1_0 schema. AnyTypeCt is itself an XElement named
 * anyType in the XML Schema namespace, so open-ended content can be handled with ordinary LINQ to
 * XML members. BooleanTypeCt is a plain property bag. Each of its properties carries a
 * LiquidTechnologies attribute that ties it to one child element or unqualified attribute of a
 * BooleanType node, and records its occurrence limits, pattern, whitespace handling or schema
 * default. No property has logic: an optional item that is absent stays null, while the required
 * Name starts as an empty string.
 */
using System;

namespace MelraLin.Video.GenICam.GenApi1
{
	using System.Xml;
	using System.Xml.Linq;


	/// <summary>
	/// Binds the XML Schema anyType to this class, and because the class derives from XElement its
	/// content stays untyped LINQ to XML rather than mapped properties.
	/// </summary>
	[global::LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("anyType", "http://www.w3.org/2001/XMLSchema")]
	public class AnyTypeCt : global::System.Xml.Linq.XElement
	{
		/// <summary>
		/// The base constructor fixes the element name to anyType in the XML Schema namespace, and
		/// children and attributes are then added through the inherited XElement members.
		/// </summary>
		public AnyTypeCt() : base(global::System.Xml.Linq.XName.Get("anyType", "http://www.w3.org/2001/XMLSchema")) { }
	}

	/// <summary>
	/// Binds the BooleanType complex type of the Version_1_0 namespace. ITypeCt and ITypeCtEx are
	/// also implemented by the GenApi2 SwissKnifeTypeCt in this document, so both versions can be
	/// handled through them. DebuggerDisplay shows the Name attribute in the debugger.
	/// </summary>
	[global::LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("BooleanType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class BooleanTypeCt : MelraLin.Video.GenICam.GenApi.IBooleanTypeCt, MelraLin.Video.GenICam.GenApi.IValueTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCt
	{

		/// <summary>
		/// Optional element (MinOccurs 0, MaxOccurs 1) with MinLength 1, so when present it must
		/// hold at least one character, and null means absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }
		/// <summary>
		/// Unlike Description, no MinLength is declared here, so an empty token is not excluded by
		/// the attribute.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1)]
		public string DisplayName { get; set; }
		/// <summary>
		/// The pattern accepts only whole pairs of hex digits in either case, so "0A1f" matches but
		/// "A1F", with three digits, does not.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }
		/// <summary>
		/// Optional complex child. ExtensionTypeCt is unqualified, so it resolves from this
		/// namespace or an enclosing one.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }
		/// <summary>
		/// Nullable so that absence stays distinguishable from an explicit RW. Default only records
		/// the schema default, and the property remains null until set. Collapse folds surrounding
		/// and repeated whitespace before the enum name is matched.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }
		/// <summary>
		/// An XML attribute with an empty namespace, that is, unqualified. No default is declared,
		/// so null is its only absent state.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration)]
		public MergePriority_T1Enum? MergePriority { get; set; }
		/// <summary>
		/// Unqualified attribute whose schema default is Custom. As with ImposedAccessMode, the
		/// property is null when nothing is set.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, Default = "Custom", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }
		/// <summary>
		/// Typed xs:int and held as int?, so it takes any signed 32-bit value, and null means the
		/// element is absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("OffValue", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Int, MinOccurs = 0, MaxOccurs = 1)]
		public int? OffValue { get; set; }
		/// <summary>
		/// Independent of OffValue, and nothing here requires both to be present or to differ.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("OnValue", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Int, MinOccurs = 0, MaxOccurs = 1)]
		public int? OnValue { get; set; }
		/// <summary>
		/// The pattern is a letter followed by letters, digits or underscores, so "Gain_1" matches
		/// while "1Gain" and "Gain-1" do not. The same pattern is used for Name and for every
		/// p-prefixed element in this class.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }
		/// <summary>
		/// Holds at most one identifier token; PIsImplemented and PIsLocked below follow the same
		/// rule.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }
		/// <summary>
		/// Single optional identifier token with the same pattern as PAlias.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pValue", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PValue { get; set; }
		/// <summary>
		/// Schema default No is only recorded on the attribute, so the property is null when
		/// absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable { get; set; }
		/// <summary>
		/// Carries the same MinLength 1 rule as Description.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }
		/// <summary>
		/// Bound to the Value element, typed xs:boolean and held as bool?, which gives three
		/// states: true, false and absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Value", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Boolean, MinOccurs = 0, MaxOccurs = 1)]
		public bool? Value1 { get; set; }
		/// <summary>
		/// Schema default Beginner is recorded on the attribute, and the property is null when
		/// absent.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_0", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.Object, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Enumeration, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = global::LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }
		/// <summary>
		/// Required unqualified attribute using the identifier pattern. It is initialised to an
		/// empty string, so a new instance is not null here before assignment. This is the value
		/// DebuggerDisplay shows.
		/// </summary>
		[global::LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", global::LiquidTechnologies.XmlObjects.Attribution.LxValueType.String, global::LiquidTechnologies.XmlObjects.Attribution.XsdType.Token, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = @"";
	}

}
