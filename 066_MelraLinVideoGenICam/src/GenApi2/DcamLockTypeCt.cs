using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>
	/// Binds this class to the DcamLockType complex type in the GenApi 1.1 namespace, so loaded
	/// elements map onto these properties and saved objects take that type name; the namespace
	/// string must match the one on every member attribute, or those elements are not found.
	/// </summary>
	[LiquidTechnologies.XmlObjects.Attribution.LxSimpleComplexTypeDefinitionAttribute("DcamLockType", @"http://www.genicam.org/GenApi/Version_1_1")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class DcamLockTypeCt
	{
		/// <summary>
		///The access mode of the node. This element is mandatory.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("AccessMode", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=1, MaxOccurs=1, Default="RO", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.Access_TEnum AccessMode
		{
			// Mandatory and not nullable, so an unset property stays at the enum's default member
			// and is always written; the schema default "RO" is not applied by the property
			// itself.
			get;set;
		}

		/// <summary>
		///The caching mode of node values. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Cachable", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="WriteThrough", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.CachingMode_TEnum? Cachable
		{
			// Nullable so an absent element can be told apart from an explicit value; null means
			// the schema default "WriteThrough" applies.
			get;set;
		}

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
			// Must hold whole bytes as hex digit pairs, for example "0A1F"; an odd digit count
			// does not match.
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
		/// Addresses may repeat without limit and each entry must be hex with a 0x or 0X prefix or
		/// a signed decimal, for example "0x1000" or "-4". The list is created empty and has no
		/// setter, so the loader adds to it and an empty list writes no Address element.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Address", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses
		{
			// Getter only: callers must fill or clear the existing list rather than replace it,
			// which keeps the property non-null.
			get;
		} = new List<string>();

		/// <summary>
		///Unique identifier of the feature. This element is mandatory.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("FeatureID", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=1, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string FeatureID { get; set; } = "";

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
		///The length of the feature data in bytes reserved on the port. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Length", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
		public string Length
		{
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
		/// Holds the name of another node, not a value; the pattern requires a letter first, then
		/// letters, digits or underscores, the same rule as Name.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAlias", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias
		{
			get;set;
		}

		/// <summary>
		/// Node reference like the other p-prefixed strings; null leaves the element out on save.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pBlockPolling", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling
		{
			get;set;
		}

		/// <summary>
		/// Node reference; unlike the single pAlias it is kept separately, and both may be present
		/// at once.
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
		/// Node reference for the length; it sits beside the literal Length element, which must be
		/// a hex or positive decimal number, so zero is rejected there.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pLength", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PLength
		{
			get;set;
		}

		/// <summary>
		/// Kept as text so a hex form such as "0x64" survives a save unchanged; unlike Length, the
		/// pattern accepts zero and has no minus sign.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("PollingTime", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		public string PollingTime
		{
			get;set;
		}

		/// <summary>
		///A flag indicating whether this feature is streamable. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Streamable", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.EnumName, LiquidTechnologies.XmlObjects.Attribution.XsdType.Enum, MinOccurs=0, MaxOccurs=1, Default="No", WhiteSpace=LiquidTechnologies.XmlObjects.Attribution.WhiteSpaceType.Collapse)]
		public Video.GenICam.GenApi1.YesNo_TEnum? Streamable
		{
			get;set;
		}

		/// <summary>
		/// Same numeric text rule as PollingTime: unsigned hex or decimal, zero allowed.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("Timeout", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=1, Pattern="(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		public string Timeout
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
		/// Unbounded list of node names for computed address parts, used alongside the literal
		/// Addresses; both lists start empty and have no setter.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pAddress", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses
		{
			get;
		} = new List<string>();

		/// <summary>
		/// Each entry names a node; an empty list writes no pError element.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pError", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors
		{
			get;
		} = new List<string>();

		/// <summary>
		/// Holds complex pIndex elements rather than plain names, so each item carries its own
		/// attributes and value.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("pIndex", @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=2147483647)]
		public List<PIndexTypeCt> PIndexes
		{
			get;
		} = new List<PIndexTypeCt>();

		/// <summary>
		/// Names of nodes that invalidate this one; duplicates are not filtered here, so the list
		/// keeps whatever the document holds.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pInvalidator", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=0, MaxOccurs=2147483647, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators
		{
			get;
		} = new List<string>();

		/// <summary>
		///The binding to the port object. This element is mandatory.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementValueAttribute("pPort", @"http://www.genicam.org/GenApi/Version_1_1", LiquidTechnologies.XmlObjects.Attribution.LxValueType.Value, LiquidTechnologies.XmlObjects.Attribution.XsdType.XsdString, MinOccurs=1, MaxOccurs=1, Pattern="[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		/// <summary>
		///The mathematical representation of the complex address calculation. This element is optional.
		/// </summary>
		[LiquidTechnologies.XmlObjects.Attribution.LxElementCtAttribute("IntSwissKnife", @"http://www.genicam.org/GenApi/Version_1_1", MinOccurs=0, MaxOccurs=2147483647)]
		public List<IntSwissKnifeTypeCt> IntSwissKnives
		{
			get;
		} = new List<IntSwissKnifeTypeCt>();
	}
}
