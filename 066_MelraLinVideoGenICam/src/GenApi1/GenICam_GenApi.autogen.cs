/*
 * Maps GenApi description XML onto C# objects. The two classes in the GenApi1 namespace carry
 * Liquid Technologies XmlObjects attributes that tie each property to an element or attribute
 * name. Those attributes also set the version 1.0 GenApi XML namespace, how often the item may
 * occur, and any pattern, length, default or whitespace facet. The interfaces in the GenApi
 * namespace declare the same kinds of node properties with no binding, mixing GenApi1 enums with
 * some GenApi2 types, so callers can work with a node through an interface. SwissKnifeTypeCt is
 * the only class here bound to one of these interfaces. Every member is a property, so there are
 * no methods and no call order to respect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Schema;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1
{	
	/// <summary>
	/// Holds one SwissKnife node: display text, names of other nodes, the Formula text and its
	/// named variables. Every member is a plain auto-property, so nothing here evaluates Formula or
	/// resolves the p-prefixed names. The debugger label comes from Name.
	/// </summary>
	[LxSimpleComplexTypeDefinition("SwissKnifeType", "http://www.genicam.org/GenApi/Version_1_0")] 
	[Serializable]
	[DebuggerDisplay("{Name}")]
	public class SwissKnifeTypeCt : MelraLin.Video.GenICam.GenApi.ISwissKnifeTypeCt    
	{
		
		/// <summary>
		/// Optional element (MinOccurs 0) with no initializer, so it starts null. The declared
		/// MinLength of 1 means an empty string does not meet the facet, so leave it null rather
		/// than empty when there is no text.
		/// </summary>
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")] 
		public string Description 
		{
			get;
			set;
		}

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1)] 
		public string DisplayName 
		{
			get;
			set;
		}

		/// <summary>
		/// The declared pattern accepts one or more pairs of hex digits, so the length must be
		/// even: "0A1F" matches, but "A1F" and "" do not.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")] 
		public string EventID 
		{
			get;
			set;
		}

		/// <summary>
		/// Bound with LxElementCt as a nested complex element rather than a simple value. It has no
		/// initializer, so it starts null.
		/// </summary>
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs=0, MaxOccurs=1)] 
		public ExtensionTypeCt Extension 
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so "not set" stays distinct from every enum value. The attribute names RW as
		/// the schema default, but the property has no initializer and starts null whatever that
		/// default is. Collapse whitespace is declared for the element text.
		/// </summary>
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)] 
		public Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		/// <summary>
		/// Bound as an XML attribute with an empty namespace, unlike the elements, which use the
		/// GenApi 1.0 namespace. It declares no default.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)] 
		public MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		/// <summary>
		/// The member name has a trailing underscore, but the XML attribute it binds is still
		/// NameSpace. The declared default is Custom, yet the property starts null.
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)] 
		public NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		/// <summary>
		/// Uses the same pattern as Name: a letter followed by letters, digits or underscores.
		/// "Gain_1" matches, but "1Gain" and "Gain-1" do not. The three pIs members below use the
		/// same pattern.
		/// </summary>
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string PAlias 
		{
			get;
			set;
		}

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string PIsAvailable 
		{
			get;
			set;
		}

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string PIsImplemented 
		{
			get;
			set;
		}

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string PIsLocked 
		{
			get;
			set;
		}

		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)] 
		public Representation_TEnum? Representation 
		{
			get;
			set;
		}

		/// <summary>
		/// Both this and Visibility declare schema defaults (No and Beginner) but have no
		/// initializer. A reader that needs the default must substitute it when the value is null.
		/// </summary>
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)] 
		public YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")] 
		public string ToolTip 
		{
			get;
			set;
		}

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)] 
		public Visibility_TEnum? Visibility 
		{
			get;
			set;
		}

		/// <summary>
		/// The only element in this class with MinOccurs 1, so it is initialized to "" rather than
		/// left null. The text is stored as given and never parsed here.
		/// </summary>
		[LxElementValue("Formula", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=1, MaxOccurs=1)] 
		public string Formula 
		{
			get;
			set;
		} = "";

		/// <summary>
		/// Getter-only with an initializer, so the list is never null: add or remove entries rather
		/// than replacing it. MaxOccurs 2147483647 is int.MaxValue, which means no practical upper
		/// bound. An empty list means there are no pVariable children.
		/// </summary>
		[LxElementRef(MinOccurs=0, MaxOccurs=2147483647)] 
		public List<PVariableElm> PVariables
		{ 
			get;
		} = new List<PVariableElm>();

		/// <summary>
		/// A required attribute that starts as "". That does not match its pattern, which needs at
		/// least one letter, so a real name must be assigned before the node is schema-valid.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string Name 
		{
			get;
			set;
		} = "";

		/// <summary>
		/// One pVariable child. The element's text goes into Value and its Name attribute into
		/// Name.
		/// </summary>
		[LxSimpleElementDefinition("pVariable", "http://www.genicam.org/GenApi/Version_1_0", ElementScopeType.Type)] 
		[Serializable]
		public class PVariableElm
		{

			/// <summary>
			/// LxValue binds the element's own text content, not a child element or an attribute.
			/// </summary>
			[LxValue(LxValueType.String, XsdType.String)] 
			public string Value 
			{
				get;
				set;
			} = "";

			/// <summary>
			/// Required like the node's Name, but no pattern is declared for it.
			/// </summary>
			[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true)] 
			public string Name 
			{
				get;
				set;
			} = "";
		}
	}

	/// <summary>
	/// TextDesc node: a Key, the name of a p1212Parser node, and the merge and namespace
	/// attributes. It implements none of the interfaces below and has none of the descriptive
	/// elements that SwissKnifeTypeCt carries.
	/// </summary>
	[LxSimpleComplexTypeDefinition("TextDescType", "http://www.genicam.org/GenApi/Version_1_0")] 
	[Serializable]
	[DebuggerDisplay("{Name}")]
	public class TextDescTypeCt
	{
		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)] 
		public MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)] 
		public NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		/// <summary>
		/// Both elements in this class are required (MinOccurs 1) and start as "". The Key pattern
		/// takes hex with a 0x or 0X prefix, or a decimal with an optional minus sign: "0x1A" and
		/// "-42" match, but "1A" and "+42" do not.
		/// </summary>
		[LxElementValue("Key", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=1, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")] 
		public string Key 
		{
			get;
			set;
		} = "";

		/// <summary>
		/// Uses the node-name pattern, so the initial "" must be replaced before the value matches.
		/// </summary>
		[LxElementValue("p1212Parser", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.String, XsdType.String, MinOccurs=1, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string P1212Parser 
		{
			get;
			set;
		} = "";

		[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")] 
		public string Name 
		{
			get;
			set;
		} = "";
	}
}

namespace MelraLin.Video.GenICam.GenApi
{	
	/// <summary>
	/// From here on the interfaces only declare members; storage, initial values and XML binding
	/// belong to the implementing classes. This one adds Boolean-node members on top of
	/// IValueTypeCt.
	/// </summary>
	public interface IBooleanTypeCt : MelraLin.Video.GenICam.GenApi.IValueTypeCt
	{
		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		/// <summary>
		/// PValue and Value1 are separate properties, and nothing in the interface keeps only one
		/// of them set.
		/// </summary>
		string PValue 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		/// <summary>
		/// Value1 is typed per node kind: bool? here, string for commands, enum entries,
		/// enumerations and integers, and float? for floats. Code that reads it across interfaces
		/// must handle each type.
		/// </summary>
		bool? Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// CommandValue and PCommandValue sit beside PValue and Value1 as independent properties, and
	/// the interface links none of them.
	/// </summary>
	public interface ICommandTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx
	{
		string CommandValue 
		{
			get;
			set;
		}

		string Description 
		{
			get;
			set;
		}

		string DisplayName 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		string Name 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PCommandValue 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// FormulaFrom and FormulaTo are plain strings, so any evaluation of them is left to the code
	/// that consumes the interface.
	/// </summary>
	public interface IConverterTypeCt : MelraLin.Video.GenICam.GenApi.IValueTypeCt
	{
		string EventID 
		{
			get;
			set;
		}

		string FormulaFrom 
		{
			get;
			set;
		}

		string FormulaTo 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Slope_TEnum? Slope 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Unit 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// One entry of an enumeration. IEnumerationTypeCt.Entries holds entries through this interface
	/// type.
	/// </summary>
	public interface IEnumEntryTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx
	{
		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		/// <summary>
		/// Symbolic and Value1 are both strings, so any numeric meaning of Value1 comes from
		/// parsing by the consumer.
		/// </summary>
		string Symbolic 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	public interface IEnumerationTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx
	{
		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		/// <summary>
		/// Getter-only list properties, here and in the other interfaces: callers change the
		/// returned list instead of assigning a new one.
		/// </summary>
		List<string> PSelecteds
		{ 
			get;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}

		/// <summary>
		/// Typed as IEnumEntryTypeCt, so any class implementing that interface can be stored.
		/// </summary>
		List<IEnumEntryTypeCt> Entries
		{ 
			get;
		}
	}

	/// <summary>
	/// Register-backed float node. It inherits ITypeCtInvalidators and also declares its own
	/// PInvalidators list.
	/// </summary>
	public interface IFloatRegTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCtInvalidators
	{
		/// <summary>
		/// AccessMode and Endianess are non-nullable, unlike ImposedAccessMode and the other enum
		/// members, so they cannot express "not set".
		/// </summary>
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable 
		{
			get;
			set;
		}

		string Description 
		{
			get;
			set;
		}

		string DisplayName 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		string Name 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PLength 
		{
			get;
			set;
		}

		string PPort 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Unit 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}

		/// <summary>
		/// PAddresses holds node names and Addresses holds literal address text. Both are
		/// getter-only lists with no declared bound.
		/// </summary>
		List<string> PAddresses
		{ 
			get;
		}

		List<string> Addresses
		{ 
			get;
		}

		List<string> PInvalidators
		{ 
			get;
		}
	}

	public interface IFloatTypeCt : MelraLin.Video.GenICam.GenApi.IValueTypeCt
	{
		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		/// <summary>
		/// Min and Max hold literal bounds as float?, while PMin and PMax hold node names as
		/// strings.
		/// </summary>
		float? Max 
		{
			get;
			set;
		}

		float? Min 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PMax 
		{
			get;
			set;
		}

		string PMin 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Unit 
		{
			get;
			set;
		}

		float? Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Integer counterpart of IConverterTypeCt. It derives from ITypeCtEx instead of IValueTypeCt,
	/// declares Name, Description and DisplayName itself, and has no Slope.
	/// </summary>
	public interface IIntConverterTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx
	{
		string Description 
		{
			get;
			set;
		}

		string DisplayName 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		string FormulaFrom 
		{
			get;
			set;
		}

		string FormulaTo 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		string Name 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Unit 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Same register members as IFloatRegTypeCt, minus Description, DisplayName, Name and Unit,
	/// plus a PSelecteds list.
	/// </summary>
	public interface IIntRegTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCtInvalidators
	{
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PLength 
		{
			get;
			set;
		}

		string PPort 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}

		List<string> PAddresses
		{ 
			get;
		}

		List<string> Addresses
		{ 
			get;
		}

		List<string> PInvalidators
		{ 
			get;
		}

		List<string> PSelecteds
		{ 
			get;
		}
	}

	/// <summary>
	/// Extends ISwissKnifeTypeCt and mixes in GenApi2 types. Extension, Representation and the
	/// element types of the three lists come from GenApi2, while the yes/no flags still use the
	/// GenApi1 enum.
	/// </summary>
	public interface IIntSwissKnifeTypeCt : ISwissKnifeTypeCt, MelraLin.Video.GenICam.GenApi.ITypeCtInvalidators
	{
		string DocuURL 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic 
		{
			get;
			set;
		}

		/// <summary>
		/// Typed with the GenApi2 ExtensionTypeCt.
		/// </summary>
		MelraLin.Video.GenICam.GenApi2.ExtensionTypeCt Extension 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated 
		{
			get;
			set;
		}

		string PBlockPolling 
		{
			get;
			set;
		}

		string PCastAlias 
		{
			get;
			set;
		}

		/// <summary>
		/// Uses the GenApi2 IntRepresentation_TEnum instead of the Representation_TEnum that
		/// SwissKnifeTypeCt stores.
		/// </summary>
		MelraLin.Video.GenICam.GenApi2.IntRepresentation_TEnum? Representation 
		{
			get;
			set;
		}

		string Unit 
		{
			get;
			set;
		}

		List<string> PErrors
		{ 
			get;
		}

		List<string> PInvalidators
		{ 
			get;
		}

		/// <summary>
		/// The element types are nested classes of GenApi2.IntSwissKnifeTypeCt. They are distinct
		/// from GenApi1 SwissKnifeTypeCt.PVariableElm, so entries of one type cannot go into the
		/// other list.
		/// </summary>
		List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypeCt.PVariableElm> PVariables
		{ 
			get;
		}

		List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypeCt.ConstantElm> Constants
		{ 
			get;
		}

		List<MelraLin.Video.GenICam.GenApi2.IntSwissKnifeTypeCt.ExpressionElm> Expressions
		{ 
			get;
		}
	}

	public interface IIntegerTypeCt : MelraLin.Video.GenICam.GenApi.IValueTypeCt
	{
		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		/// <summary>
		/// Inc and Value1 are strings here, whereas IFloatTypeCt keeps Min, Max and Value1 as
		/// float?.
		/// </summary>
		string Inc 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PInc 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PMax 
		{
			get;
			set;
		}

		string PMin 
		{
			get;
			set;
		}

		string PValue 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		string Value1 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Masked integer register. It matches IIntRegTypeCt but adds Description, DisplayName, Name
	/// and Sign, and it has no PLength.
	/// </summary>
	public interface IMaskedIntRegTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCtEx, MelraLin.Video.GenICam.GenApi.ITypeCtInvalidators
	{
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable 
		{
			get;
			set;
		}

		string Description 
		{
			get;
			set;
		}

		string DisplayName 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess 
		{
			get;
			set;
		}

		string EventID 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority 
		{
			get;
			set;
		}

		string Name 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ 
		{
			get;
			set;
		}

		string PAlias 
		{
			get;
			set;
		}

		string PIsAvailable 
		{
			get;
			set;
		}

		string PIsImplemented 
		{
			get;
			set;
		}

		string PIsLocked 
		{
			get;
			set;
		}

		string PPort 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Sign_TEnum? Sign 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable 
		{
			get;
			set;
		}

		string ToolTip 
		{
			get;
			set;
		}

		MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility 
		{
			get;
			set;
		}

		List<string> PAddresses
		{ 
			get;
		}

		List<string> Addresses
		{ 
			get;
		}

		List<string> PInvalidators
		{ 
			get;
		}

		List<string> PSelecteds
		{ 
			get;
		}
	}

	/// <summary>
	/// Read-only view of the description's version, model and vendor strings. The versions are
	/// strings, so compare them numerically only after parsing.
	/// </summary>
	public interface IRegisterDescriptionElm
	{
		string MajorVersion 
		{
			get;
		}

		string MinorVersion 
		{
			get;
		}

		string ModelName 
		{
			get;
		}

		string VendorName 
		{
			get;
		}
	}

	/// <summary>
	/// Minimal register view on top of ITypeCt: AccessMode, the Addresses list, and the naming and
	/// text members.
	/// </summary>
	public interface IRegisterTypeCt : MelraLin.Video.GenICam.GenApi.ITypeCt
	{
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode 
		{
			get;
			set;
		}

		List<string> Addresses
		{ 
			get;
		}

		string Description 
		{
			get;
			set;
		}

		string DisplayName 
		{
			get;
			set;
		}

		string Name 
		{
			get;
			set;
		}
	}
}
