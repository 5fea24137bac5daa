using System;
using System.Collections.Generic;
using System.Linq;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1
{
	/// <summary>
	/// This type defines a converter, which can be used to calculate
	/// values of arbitrary data types, e.g. to calculate float values
	/// out of integer values coming from a register.	
	/// </summary>
	[LxSimpleComplexTypeDefinition("ConverterType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class ConverterTypeCt
		: global::MelraLin.Video.GenICam.GenApi.IConverterTypeCt
	{
		/// <summary>
		/// With MinLength 1, an empty Description element breaks the schema. Omit the element
		/// instead, which leaves this null.
		/// </summary>
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? Description { get; set; }
		
		 
		
		/// <summary>
		/// Unlike Description, this has no MinLength, so an empty DisplayName is valid.
		/// </summary>
		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string? DisplayName { get; set; }
		
		 
		
		/// <summary>
		/// Must be one or more pairs of hex digits, so the digit count is even: "0A1B" matches and
		/// "A1B" does not. XSD patterns must match the whole value.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string? EventID { get; set; }
		
		 
		
		/// <summary>
		/// A single optional complex child that is null when absent.
		/// </summary>
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt? Extension { get; set; }
		
		 
		
		/// <summary>
		/// Nullable so an absent element can be told apart from an explicit one. The schema
		/// declares RW as the default.
		/// </summary>
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }
		
		 
		
		/// <summary>
		/// Optional attribute with no declared default, so null carries no implied value.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.Enum)]
		public global::MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }
		
		 
		
		/// <summary>
		/// Optional attribute whose schema default is Custom. Collapse whitespace trims leading,
		/// trailing and repeated spaces before the value is matched against the enumeration.
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		
		 
		
		/// <summary>
		/// Holds the name of another node, not a value. The pattern needs a leading letter, so
		/// "Gain_2" is accepted and "2Gain" is rejected. Null means the element is absent.
		/// </summary>
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PAlias { get; set; }
		
		 
		
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsAvailable { get; set; }
		
		 
		
		/// <summary>
		/// Same letter-first reference-name pattern as pAlias.
		/// </summary>
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsImplemented { get; set; }
		
		 
		
		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsLocked { get; set; }
		
		 
		
		/// <summary>
		/// Same letter-first reference-name pattern as pAlias.
		/// </summary>
		[LxElementValue("pValue", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PValue { get; set; }
		
		 
		
		/// <summary>
		/// No declared default, unlike Slope and Visibility. Null only means the element is absent.
		/// </summary>
		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Representation_TEnum? Representation { get; set; }
		
		 
		
		/// <summary>
		/// The schema default is Automatic.
		/// </summary>
		[LxElementValue("Slope", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Automatic", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Slope_TEnum? Slope { get; set; }
		
		 
		
		/// <summary>
		/// The schema default is No.
		/// </summary>
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }
		
		 
		
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? ToolTip { get; set; }
		
		 
		
		/// <summary>
		/// Same MinLength 1 rule as Description: empty text is invalid.
		/// </summary>
		[LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? Unit { get; set; }
		
		 
		
		/// <summary>
		/// The schema default is Beginner.
		/// </summary>
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
		
		 
		
		/// <summary>
		/// Formula to map the element value provided by the node to the 
		/// data value which can be passed to the converted node
		/// Note: Using a converter that may return values in the full range of the
		/// value-type the result is first clipped. Afterwards MinIn and MaxIn are
		/// applied if specified.
		/// </summary>
		[LxElementValue("FormulaFrom", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
		public string FormulaFrom { get; set; } = "";
		
		 
		
		/// <summary>
		/// Formula to map the value provided by the converted node to the 
		/// value provided by this node
		/// Note: Using a converter that may return values in the full range of the
		/// value-type the result is first clipped. Afterwards MinOut and MaxOut are
		/// applied if specified.
		/// </summary>
		[LxElementValue("FormulaTo", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
		public string FormulaTo { get; set; } = "";
		
		 
		
		/// <summary>
		/// A unique name allowing to reference this element from other places.
		/// A corresponding element reference is usually called p[ElementName].
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";
		
		 
		
		/// <summary>
		/// This element may be specified if additional variables are required
		/// to calculate the values.
		/// A good example is a temperature conversion from Fahrenheit to
		/// Celsius where the zero point can be configured.
		/// </summary>
		[LxElementRef(MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<ConverterTypeCt.PVariableElm> PVariables { get; } = new();
		
		 
		
		
		/// <summary>
		/// This element may be specified if additional variables are required
		/// to calculate the values.
		/// A good example is a temperature conversion from Fahrenheit to
		/// Celsius where the zero point can be configured.
		/// </summary>
		[LxSimpleElementDefinition("pVariable", "http://www.genicam.org/GenApi/Version_1_0", ElementScopeType.GlobalElement)]
		public class PVariableElm
		{
			/// <summary>
			/// A unique name allowing to reference this variable from the formulas.
			/// Note that the name must not conflict with constant names.
			/// </summary>
			[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true)]
			public string Name { get; set; } = "";
			
			 
			
			/// <summary>
			/// Name of the register holding the variable
			/// </summary>

			[LxValue(LxValueType.Value, XsdType.XsdString)]
			public string Value { get; set; } = "";
			
		}
	}
	
	
	 
}
