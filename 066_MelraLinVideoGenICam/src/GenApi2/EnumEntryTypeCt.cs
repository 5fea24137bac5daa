using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>
	///This complexType is the base class for each enumeration entry of the enumeration node.
	/// </summary>
	[LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("EnumEntryType", @"http://www.genicam.org/GenApi/Version_1_1")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class EnumEntryTypeCt : GenApi.IEnumEntryTypeCt
	{
		/// <summary>
		///The description of the node. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Description", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Description
		{
			get;set;
		}

		/// <summary>
		///The displayed name of the feature. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DisplayName", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string DisplayName
		{
			get;set;
		}

		/// <summary>
		///The URL pointing to a documentation of this feature. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("DocuURL", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
		public string DocuURL
		{
			get;set;
		}

		/// <summary>
		///The ID of the event on the device that reports about the change of this node. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("EventID", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID
		{
			get;set;
		}

		/// <summary>
		///If true, the feature is registered for the static nodemap. This attribute is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("ExposeStatic", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic
		{
			get;set;
		}

		/// <summary>
		///The feature's extension XML. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("Extension", @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
		public ExtensionTypeCt Extension
		{
			get;set;
		}

		/// <summary>
		///The access mode with which the element is registered for a port's nodemap. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ImposedAccessMode", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode
		{
			get;set;
		}

		/// <summary>
		///A flag indicating whether this feature is deprecated. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("IsDeprecated", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated
		{
			get;set;
		}

		/// <summary>
		///This flag indicates whether the enumeration item automatically clears itself after the command is being finished by the camera.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("IsSelfClearing", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.YesNo_TEnum? IsSelfClearing
		{
			// Nullable: null means the element was absent and the schema default "No" applies.
			get;set;
		}

		/// <summary>
		///The merge priority. This attribute is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("MergePriority", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum)]
		public Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority
		{
			get;set;
		}

		/// <summary>
		///The origin of the node. Can be "Standard", "Custom" or "IIDC". This attribute is optional and defaults to "Custom".
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("NameSpace", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, Default="Custom", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_
		{
			get;set;
		}

		/// <summary>
		///Numeric value associated with the enumeration. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("NumericValue", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdFloat, MinOccurs=0, MaxOccurs=1)]
		public float? NumericValue
		{
			// Null means no NumericValue element was present.
			get;set;
		}

		/// <summary>
		/// Node reference; its pattern requires a letter first, then letters, digits or
		/// underscores.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias
		{
			get;set;
		}

		/// <summary>
		/// Node reference; null leaves the element out on save.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pBlockPolling", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling
		{
			get;set;
		}

		/// <summary>
		/// Node reference kept apart from pAlias; both may be present.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pCastAlias", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias
		{
			get;set;
		}

		/// <summary>
		///Points to a node that provides a Boolean value. When this node holds false, the node is not available. If it holds true, the node is available. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsAvailable", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable
		{
			get;set;
		}

		/// <summary>
		///Points to a node that provides a Boolean value. When this node holds false, the node is not implemented. If it holds true, the node is implemented. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsImplemented", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented
		{
			get;set;
		}

		/// <summary>
		///Points to a node that provides a Boolean value. When this node holds true, the node is locked. If it holds false, the node is not locked. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pIsLocked", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked
		{
			get;set;
		}

		/// <summary>
		///A symbolic name of the node.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Symbolic", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Symbolic
		{
			get;set;
		}

		/// <summary>
		///The tool tip of the element. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("ToolTip", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string ToolTip
		{
			get;set;
		}

		/// <summary>
		///The visibility of the node. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Visibility", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.Visibility_TEnum? Visibility
		{
			get;set;
		}

		/// <summary>
		///The unique name of the feature. This attribute is mandatory.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxAttributeAttribute("Name", "", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		/// <summary>
		/// Unbounded list of error node names; it starts empty, has no setter, and writes nothing
		/// when empty.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pError", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors
		{
			get;
		} = new List<string>();

		/// <summary>
		/// Names of nodes that invalidate this entry; the loader adds to the existing list.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators
		{
			get;
		} = new List<string>();

		/// <summary>
		///This element is mandatory.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Value", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=1, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string Value1 { get; set; } = "";
	}
}
