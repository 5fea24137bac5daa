using LiquidTechnologies.XmlObjects.Attribution;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.GenICam.GenApi1;


namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>An integer value held in a register</summary>
	/// <remarks>Generated from XML Schema complex type "IntRegType"</remarks>
	[LxSimpleComplexTypeDefinitionAttribute("IntRegType", "http://www.genicam.org/GenApi/Version_1_1")]
	[DebuggerDisplay("{Name}")]
	public class IntRegTypeCt : IIntRegTypeCt, ITypeCtEx, ITypeCt, ITypeCtInvalidators
	{
		#region Constructors and finalisers 		

		/// <summary>Default constructor</summary>
		public IntRegTypeCt()
		{
		}

		#endregion

		#region Public properties
		/// <summary>Gets the list of "Address" elements</summary>
		/// <remarks>Generated from XML Schema element "Address"</remarks>
		[LxElementValueAttribute("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=Int32.MaxValue, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new List<string>();

		/// <summary>Gets or sets the "AccessMode" element's value</summary>
		/// <remarks>Generated from XML Schema element "AccessMode"</remarks>
		[LxElementValueAttribute("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=1, MaxOccurs=1, Default="RO", WhiteSpace=WhiteSpaceType.Collapse)]
		public Access_TEnum AccessMode { get; set; }

		/// <summary>Gets or sets the "Cachable" element's value</summary>
		/// <remarks>Generated from XML Schema element "Cachable"</remarks>
		[LxElementValueAttribute("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="WriteThrough", WhiteSpace=WhiteSpaceType.Collapse)]
		public CachingMode_TEnum? Cachable { get; set; }

		/// <summary>Gets or sets the "Description" element's value</summary>
		/// <remarks>Generated from XML Schema element "Description"</remarks>
		[LxElementValueAttribute("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Description { get; set; }

		/// <summary>Gets or sets the "DisplayName" element's value</summary>
		/// <remarks>Generated from XML Schema element "DisplayName"</remarks>
		[LxElementValueAttribute("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string DisplayName { get; set; }

		/// <summary>Gets or sets the "DocuURL" element's value</summary>
		/// <remarks>Generated from XML Schema element "DocuURL"</remarks>
		[LxElementValueAttribute("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="http://.+")]
		public string DocuURL { get; set; }

		/// <summary>Gets or sets the "Endianess" element's value</summary>
		/// <remarks>Generated from XML Schema element "Endianess"</remarks>
		[LxElementValueAttribute("Endianess", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=1, MaxOccurs=1, Default="LittleEndian", WhiteSpace=WhiteSpaceType.Collapse)]
		public Endianess_TEnum Endianess { get; set; }

		/// <summary>Gets or sets the "EventID" element's value</summary>
		/// <remarks>Generated from XML Schema element "EventID"</remarks>
		[LxElementValueAttribute("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }

		/// <summary>Gets or sets the "ExposeStatic" attribute's value</summary>
		/// <remarks>Generated from XML Schema attribute "ExposeStatic"</remarks>
		[LxAttributeAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.NMTOKEN, WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? ExposeStatic { get; set; }

		/// <summary>Gets or sets the "Extension" element</summary>
		/// <remarks>Generated from XML Schema element "Extension"</remarks>
		[LxElementCtAttribute("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=1)]
		public ExtensionTypeCt Extension { get; set; }

		/// <summary>Gets a list of the "IntSwissKnife" elements</summary>
		/// <remarks>Generated from XML Schema element "IntSwissKnife"</remarks>
		[LxElementCtAttribute("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=Int32.MaxValue)]
		public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();

		/// <summary>Gets or sets the "ImposedAccessMode" element's value</summary>
		/// <remarks>Generated from XML Schema element "ImposedAccessMode"</remarks>
		[LxElementValueAttribute("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="RW", WhiteSpace=WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		/// <summary>Gets or sets the "IsDeprecated" element's value</summary>
		/// <remarks>Generated from XML Schema element "IsDeprecated"</remarks>
		[LxElementValueAttribute("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? IsDeprecated { get; set; }

		/// <summary>Gets or sets the "Length" element's value</summary>
		/// <remarks>Generated from XML Schema element "Length"</remarks>
		[LxElementValueAttribute("Length", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
		public string Length { get; set; }

		/// <summary>Gets or sets the "MergePriority" attribute's value</summary>
		/// <remarks>Generated from XML Schema attribute "MergePriority"</remarks>
		[LxAttributeAttribute("MergePriority", "", LxValueType.Enum, XsdType.NMTOKEN)]
		public MergePriority_T1Enum? MergePriority { get; set; }

		/// <summary>Gets or sets the "NameSpace" attribute's value</summary>
		/// <remarks>Generated from XML Schema attribute "NameSpace"</remarks>
		[LxAttributeAttribute("NameSpace", "", LxValueType.Enum, XsdType.NMTOKEN, Default="Custom", WhiteSpace=WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		/// <summary>Gets or sets the "pAlias" element's value</summary>
		/// <remarks>Generated from XML Schema element "pAlias"</remarks>
		[LxElementValueAttribute("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }

		/// <summary>Gets a list of the "pAddress" elements</summary>
		/// <remarks>Generated from XML Schema element "pAddress"</remarks>
		[LxElementValueAttribute("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=Int32.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		/// <summary>Gets or sets the "pBlockPolling" element's value</summary>
		/// <remarks>Generated from XML Schema element "pBlockPolling"</remarks>
		[LxElementValueAttribute("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling { get; set; }

		/// <summary>Gets or sets the "pCastAlias" element's value</summary>
		/// <remarks>Generated from XML Schema element "pCastAlias"</remarks>
		[LxElementValueAttribute("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias { get; set; }

		/// <summary>Gets a list of the "pError" elements</summary>
		/// <remarks>Generated from XML Schema element "pError"</remarks>
		[LxElementValueAttribute("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=Int32.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors { get; } = new List<string>();

		/// <summary>Gets or sets the "pIsAvailable" element's value</summary>
		/// <remarks>Generated from XML Schema element "pIsAvailable"</remarks>
		[LxElementValueAttribute("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		/// <summary>Gets or sets the "pIsImplemented" element's value</summary>
		/// <remarks>Generated from XML Schema element "pIsImplemented"</remarks>
		[LxElementValueAttribute("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		/// <summary>Gets or sets the "pIsLocked" element's value</summary>
		/// <remarks>Generated from XML Schema element "pIsLocked"</remarks>
		[LxElementValueAttribute("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		/// <summary>Gets a list of the "pInvalidator" elements</summary>
		/// <remarks>Generated from XML Schema element "pInvalidator"</remarks>
		[LxElementValueAttribute("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=Int32.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

		/// <summary>Gets or sets the "pLength" element's value</summary>
		/// <remarks>Generated from XML Schema element "pLength"</remarks>
		[LxElementValueAttribute("pLength", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PLength { get; set; }

		/// <summary>Gets or sets the "PollingTime" element's value</summary>
		/// <remarks>Generated from XML Schema element "PollingTime"</remarks>
		[LxElementValueAttribute("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		public string PollingTime { get; set; }

		/// <summary>Gets a list of the "pIndex" elements</summary>
		/// <remarks>Generated from XML Schema element "pIndex"</remarks>
		[LxElementCtAttribute("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=Int32.MaxValue)]
		public List<PIndexTypeCt> PIndexes { get; } = new List<PIndexTypeCt>();

		/// <summary>Gets or sets the "pPort" element's value</summary>
		/// <remarks>Generated from XML Schema element "pPort"</remarks>
		[LxElementValueAttribute("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=1, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		/// <summary>Gets a list of the "pSelected" elements</summary>
		/// <remarks>Generated from XML Schema element "pSelected"</remarks>
		[LxElementValueAttribute("pSelected", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=Int32.MaxValue, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PSelecteds { get; } = new List<string>();

		/// <summary>Gets or sets the "Representation" element's value</summary>
		/// <remarks>Generated from XML Schema element "Representation"</remarks>
		[LxElementValueAttribute("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, WhiteSpace=WhiteSpaceType.Collapse)]
		public IntRepresentation_TEnum? Representation { get; set; }

		/// <summary>Gets or sets the "Sign" element's value</summary>
		/// <remarks>Generated from XML Schema element "Sign"</remarks>
		[LxElementValueAttribute("Sign", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="Unsigned", WhiteSpace=WhiteSpaceType.Collapse)]
		public Sign_TEnum? Sign { get; set; }

		/// <summary>Gets or sets the "Streamable" element's value</summary>
		/// <remarks>Generated from XML Schema element "Streamable"</remarks>
		[LxElementValueAttribute("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable { get; set; }

		/// <summary>Gets or sets the "ToolTip" element's value</summary>
		/// <remarks>Generated from XML Schema element "ToolTip"</remarks>
		[LxElementValueAttribute("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string ToolTip { get; set; }

		/// <summary>Gets or sets the "Unit" element's value</summary>
		/// <remarks>Generated from XML Schema element "Unit"</remarks>
		[LxElementValueAttribute("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.String, XsdType.String, MinOccurs=0, MaxOccurs=1, MinLength="1")]
		public string Unit { get; set; }

		/// <summary>Gets or sets the "Visibility" element's value</summary>
		/// <remarks>Generated from XML Schema element "Visibility"</remarks>
		[LxElementValueAttribute("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.NMTOKEN, MinOccurs=0, MaxOccurs=1, Default="Beginner", WhiteSpace=WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }

		/// <summary>Gets or sets the "Name" attribute's value</summary>
		/// <remarks>Generated from XML Schema attribute "Name"</remarks>
		[LxAttributeAttribute("Name", "", LxValueType.String, XsdType.String, Required=true, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		#endregion
	}
}
