/*
 * Maps a GenApi IntSwissKnife node and a Key_t entry between XML and plain objects through
 * LiquidTechnologies XmlObjects attribution. Each property's attribute names its XML element or
 * attribute, schema type, allowed occurrence count and the pattern its text must match, and the
 * library reads and writes instances from those declarations. IntSwissKnifeTypeCt nests three
 * element classes for Constant, Expression and pVariable children, held in get-only lists. No
 * member carries logic: all state lives in auto-properties, and the last class exists only to hold
 * the runtime requirements attribute.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using LiquidTechnologies.XmlObjects;
using LiquidTechnologies.XmlObjects.Attribution;

using MelraLin.Video.GenICam.GenApi1;

namespace MelraLin.Video.GenICam.GenApi2
{
	#region IntSwissKnifeType
	
	/// <summary>This class represents a complex type definition called IntSwissKnifeType</summary>
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	[LxSimpleComplexTypeDefinition("IntSwissKnifeType", "http://www.genicam.org/GenApi/Version_1_1")]
	public class IntSwissKnifeTypeCt : global::MelraLin.Video.GenICam.GenApi.IIntSwissKnifeTypeCt
	{
		
		#region Ctor
		
		/// <summary>Initializes a new instance of the IntSwissKnifeTypeCt class</summary>
		public IntSwissKnifeTypeCt()
		{
		}
		#endregion // Ctor
		
		#region intrinsic
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Description { get; set; }
		
		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string DisplayName { get; set; }
		
		/// <summary>
		/// XSD patterns match the whole value, so the text must begin with the http scheme followed
		/// by colon, two slashes and at least one more character.
		/// </summary>
		[LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
		public string DocuURL { get; set; }
		
		/// <summary>
		/// Only whole pairs of hex digits pass, because the pattern must cover the entire value:
		/// "0A1B" matches, while "ABC" fails on its odd length.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }
		
		/// <summary>
		/// Declared with an empty namespace, so it is an XML attribute rather than an element; null
		/// means the attribute is absent, and unlike NameSpace_ it declares no default.
		/// </summary>
		[LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.Token, WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }
		
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
		public ExtensionTypeCt Extension { get; set; }
		
		/// <summary>
		/// Nullable so an absent element can be told apart from an explicit value; the declared
		/// default RW describes absence, and IsDeprecated, Streamable and Visibility follow the
		/// same scheme with their own defaults.
		/// </summary>
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }
		
		[LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }
		
		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Token)]
		public global::MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }
		
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Token, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		
		/// <summary>
		/// This and the other p-prefixed single-value properties share the Name pattern: "Gain_2"
		/// passes, while "2Gain" fails because the first character must be a letter.
		/// </summary>
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }
		
		[LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling { get; set; }
		
		[LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias { get; set; }
		
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }
		
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }
		
		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }
		
		/// <summary>
		/// Unlike the neighbouring enum properties, this enum type comes from this namespace rather
		/// than GenApi1, and no default is declared.
		/// </summary>
		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Token, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
		public IntRepresentation_TEnum? Representation { get; set; }
		
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }
		
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string ToolTip { get; set; }
		
		[LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Unit { get; set; }
		
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Token, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
		
		#region ConstantElm
		/// <summary>
		/// Each Constant child carries a required Name attribute and its text content as Value;
		/// both start as empty strings, so neither is null on a new instance.
		/// </summary>
		[LxSimpleElementDefinition("Constant", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class ConstantElm
		{
			#region intrinsic
			
			[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set; } = "";
			
			/// <summary>
			/// Text must be a hex literal with a 0x or 0X prefix or an optionally negative decimal
			/// integer: "0x1F" and "-12" pass, while "1.5" fails both branches.
			/// </summary>
			[LxValue(LxValueType.String, XsdType.String, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
			public string Value { get; set; } = "";
			#endregion //intrinsic
		}
		#endregion // ConstantElm
		
		
		/// <summary>
		/// Get-only and created with the object, so the list is never null; MaxOccurs of
		/// int.MaxValue stands for an unbounded count, and an empty list corresponds to no Constant
		/// children.
		/// </summary>
		[LxElementRef(MinOccurs=0, MaxOccurs=int.MaxValue)]
		public List<ConstantElm> Constants { get; } = new List<ConstantElm>();

		#region ExpressionElm
		[LxSimpleElementDefinition("Expression", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class ExpressionElm
		{
			#region intrinsic
			
			[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
			public string Name { get; set; } = "";
			
			/// <summary>
			/// No pattern is declared, so any expression text is accepted here.
			/// </summary>
			[LxValue(LxValueType.String, XsdType.String)]
			public string Value { get; set; } = "";
			#endregion //intrinsic
		}
		#endregion // ExpressionElm
		
		
		/// <summary>
		/// Same ownership rules as Constants: callers add to this list rather than replacing it.
		/// </summary>
		[LxElementRef(MinOccurs=0, MaxOccurs=int.MaxValue)]
		public List<ExpressionElm> Expressions { get; } = new List<ExpressionElm>();
		
		/// <summary>
		/// The only element declared with MinOccurs 1, so a node valid against the schema always
		/// has a formula; the empty-string initializer keeps it non-null on a new instance.
		/// </summary>
		[LxElementValue("Formula", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=1, MaxOccurs=1)]
		public string Formula { get; set; } = "";
		
		/// <summary>
		/// The required Name attribute is also what the DebuggerDisplay on the class shows.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";
		
		/// <summary>
		/// Repeated simple elements are collected as plain strings, each checked against the name
		/// pattern; PInvalidators below works the same way.
		/// </summary>
		[LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=int.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors { get; } = new List<string>();
		
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=int.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();
		
		#region PVariableElm
		[LxSimpleElementDefinition("pVariable", "http://www.genicam.org/GenApi/Version_1_1", ElementScopeType.Local)]
		public class PVariableElm
		{
			#region intrinsic
			
			/// <summary>
			/// An optional suffix may follow the base name, such as "Width.Max" or
			/// "Mode.Entry.Off", and a bare "Width" also matches because the suffix group may be
			/// omitted.
			/// </summary>
			[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*((.Value)|(.Max)|(.Min)|(.Inc)|(.AccessMode)|(.Visibility)|(.CachingMode)|(.Entry.[A-Za-z][0-9A-Za-z_]*))?")]
			public string Name { get; set; } = "";
			
			[LxValue(LxValueType.String, XsdType.String)]
			public string Value { get; set; } = "";
			#endregion //intrinsic
		}
		#endregion // PVariableElm
		
		
		/// <summary>
		/// Holds one entry per pVariable child, each pairing the Name attribute with the element's
		/// text.
		/// </summary>
		[LxElementRef(MinOccurs=0, MaxOccurs=int.MaxValue)]
		public List<PVariableElm> PVariables { get; } = new List<PVariableElm>();
		#endregion //intrinsic
	}
	#endregion // IntSwissKnifeType
	
	#region Key_t
	
	/// <summary>This class represents a complex type definition called Key_t</summary>
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	[LxSimpleComplexTypeDefinition("Key_t", "http://www.genicam.org/GenApi/Version_1_1")]
	public class Key_TCt
	{
		#region intrinsic
		
		/// <summary>
		/// Key_t combines an optional NameSpace attribute with a required Name and integer text
		/// under the same pattern as ConstantElm, so "0x10" or "-3" pass as Value.
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Token, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		
		[LxAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";
		
		[LxValue(LxValueType.String, XsdType.String, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string Value { get; set; } = "";
		#endregion //intrinsic
	}
	#endregion // Key_t
	
	
	/// <summary>
	/// The class has no members and exists only to carry the LxRuntimeRequirements attribute, which
	/// records the runtime build and license terms the XmlObjects library expects.
	/// </summary>
	[LxRuntimeRequirements("19.0.3.10699", "Liquid Technologies Ltd", "YOUR_LICENSE_KEY", LicenseTermsType.LiquidXmlStudio)]
	public class LxRuntimeRequirementsWritten
	{
	}
}
