/*
 * Maps GenICam GenApi 1.0 XML elements onto plain C# classes through Liquid XML attributes, so the
 * library's reader and writer can turn a camera description into objects and back. Each property's
 * attribute gives the element or attribute name, the schema namespace, the XSD type and the
 * occurrence limits, and the serializer goes by these, so changing an attribute changes the XML
 * that is accepted or produced. Optional single elements use nullable or reference-typed
 * properties, repeated elements use get-only lists created up front, and required values start
 * non-null. A static extension registers the prefixes a writer uses for the schema namespaces.
 */
using LiquidTechnologies.XmlObjects.Attribution;
using System;
using System.Collections.Generic;
using LiquidTechnologies.XmlObjects;
using System.Numerics;
using System.Diagnostics;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1
{
	/// <summary>
	/// Simple-content type: the Name and NameSpace attributes sit on the element and Value holds
	/// its text, so one key reads as a named element whose body is a number.
	/// </summary>
	[LxSimpleComplexTypeDefinition("Key_t", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class Key_TCt
    {
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }
		/// <summary>
		/// The pattern requires a letter first, then letters, digits or underscores: "Gain_2" fits,
		/// "2Gain" and "Gain-2" do not. The empty initial value keeps the required attribute
		/// non-null but does not fit the pattern, so a real name has to be assigned.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";


		/// <summary>
		/// Text content is kept as a string so both number forms survive unchanged: hex with a 0x
		/// or 0X prefix, such as "0x1F", or decimal with an optional minus, such as "-12"; a bare
		/// "1F" fits neither branch.
		/// </summary>
		[LxValue(LxValueType.Value, XsdType.XsdString, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string Value { get; set; } = "";
    }
	
	
			/// <summary>
			/// Empty class whose only role is to carry the runtime requirements attribute that the
			/// XML objects library reads.
			/// </summary>
			[LxRuntimeRequirements ("19.0.3.10699", "Liquid Technologies Ltd", "LICENSE_KEY_PLACEHOLDER", LiquidTechnologies.XmlObjects.LicenseTermsType.UnlimitedGeneration)]
		public class LxRuntimeRequirementsWritten
		{
		}	
	
	/// <summary>
	/// Register node holding an integer bit field: it combines the common node fields with register
	/// addressing (Address, pAddress, pPort, Length) and the Bit, MSB, LSB, Endianess and Sign
	/// settings.
	/// </summary>
	[LxSimpleComplexTypeDefinition("MaskedIntRegType", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class MaskedIntRegTypeCt : IMaskedIntRegTypeCt, ITypeCtEx, ITypeCt, ITypeCtInvalidators
	{
		/// <summary>
		/// Non-nullable with MinOccurs 1, so the element is always written; a new instance starts
		/// at the enum's default value, which need not be the RO default named here.
		/// </summary>
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 1, MaxOccurs = 1, Default = "RO", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum AccessMode { get; set; }
		
		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInteger, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? Length { get; set; }

		/// <summary>
		/// Repeated element: each pAddress in document order becomes one list entry, and an empty
		/// list means none; with no setter, the serializer and callers add to this same list.
		/// </summary>
		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PLength { get; set; }

		/// <summary>
		/// Nullable, so an absent element stays distinguishable from one that states WriteThrough
		/// explicitly.
		/// </summary>
		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
		public CachingMode_TEnum? Cachable { get; set; }

		/// <summary>
		/// The schema type is xs:int, so valid values lie between -2147483648 and 2147483647 even
		/// though BigInteger holds more.
		/// </summary>
		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInt, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? PollingTime { get; set; }

		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable { get; set; }

		
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		/// <summary>
		/// Zero or more embedded IntSwissKnife child elements, each parsed into its own
		/// SwissKnifeTypeCt.
		/// </summary>
		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

		/// <summary>
		/// Holds the Name of another node, not a value; the same letter-first pattern as Name
		/// applies, so "IsOn1" fits.
		/// </summary>
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		/// <summary>
		/// Names of invalidator nodes; order follows the document and duplicates are kept as
		/// separate entries.
		/// </summary>
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		/// <summary>
		/// The pattern accepts only whole pairs of hex digits, so the length is even: "0A1B" fits,
		/// "ABC" does not.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }

		/// <summary>
		/// This attribute declares no Default, so null simply means the attribute is missing.
		/// </summary>
		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
		public MergePriority_T1Enum? MergePriority { get; set; }

		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		/// <summary>
		/// Names of selected nodes; like the other p-lists, it stays empty when no pSelected
		/// elements appear.
		/// </summary>
		[LxElementValue("pSelected", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PSelecteds { get; } = new List<string>();

		/// <summary>
		/// Element reference: the element name and namespace come from the IntRegTypeCt.PIndexElm
		/// type rather than from this attribute, so this class shares that definition.
		/// </summary>
		[LxElementRef(MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<IntRegTypeCt.PIndexElm> PIndexes { get; } = new List<IntRegTypeCt.PIndexElm>();

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string DisplayName { get; set; }

		/// <summary>
		/// MinLength 1 puts an empty Description element outside the schema; leave the property
		/// null to omit the element instead.
		/// </summary>
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }

		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }
	
		/// <summary>
		/// Literal addresses in the same hex-or-decimal string form as Key_TCt.Value, such as
		/// "0x1000", kept as strings so the notation is preserved.
		/// </summary>
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new List<string>();

		/// <summary>
		/// Required single element, initialised to an empty string so it is never null; the empty
		/// value does not fit the name pattern, so a port node name has to be assigned.
		/// </summary>
		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }
	
		/// <summary>
		/// Bit and the MSB/LSB pair are separate optional elements; this class sets no rule between
		/// them, so whatever combination the document contains is loaded as is.
		/// </summary>
		[LxElementValue("Bit", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInt, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? Bit { get; set; }

		[LxElementValue("MSB", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInt, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? MSB { get; set; }

		[LxElementValue("LSB", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInt, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? LSB { get; set; }
	
		/// <summary>
		/// Required like AccessMode; the declared default is LittleEndian, but an unset property
		/// holds the enum's default value.
		/// </summary>
		[LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 1, MaxOccurs = 1, Default = "LittleEndian", WhiteSpace = WhiteSpaceType.Collapse)]
		public Endianess_TEnum Endianess { get; set; }

		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public Representation_TEnum? Representation { get; set; }

		/// <summary>
		/// Nullable, so a missing Sign element reads as null rather than as Unsigned.
		/// </summary>
		[LxElementValue("Sign", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "Unsigned", WhiteSpace = WhiteSpaceType.Collapse)]
		public Sign_TEnum? Sign { get; set; }
	}

	/// <summary>
	/// Writer-side helper; call it on the settings before serializing so the output uses these
	/// prefixes.
	/// </summary>
	public static class NamespaceRegistrationExtension
    {
		public static void AddDefaultNamespaces(this LxWriterSettings settings)
		{
			// Binds the mstns prefix to the GenApi 1.0 namespace that every element attribute in
			// this file names.
			settings.NamespaceMap["mstns"] = "http://www.genicam.org/GenApi/Version_1_0";
			// Binds xs to the XML Schema namespace.
			settings.NamespaceMap["xs"] = "http://www.w3.org/2001/XMLSchema";
		}
    }
	
	/// <summary>
	/// Generic node description with only the common node fields (naming, visibility, availability
	/// references and extension) and no register or value elements; its members use the same names
	/// and patterns as the matching ones in MaskedIntRegTypeCt.
	/// </summary>
	[LxSimpleComplexTypeDefinition("NodeType", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class NodeTypeCt
	{
		
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.XsdToken, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }


		/// <summary>
		/// References are stored as node names and are not resolved here; null means the element is
		/// absent.
		/// </summary>
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }
		
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }

		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.XsdToken)]
		public MergePriority_T1Enum? MergePriority { get; set; }

		/// <summary>
		/// Required attribute; the DebuggerDisplay above shows this value when the object is
		/// inspected in the debugger.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.XsdToken, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string DisplayName { get; set; }

		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }

		/// <summary>
		/// Optional Extension child; null means the element is absent.
		/// </summary>
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }
    } 
}
