/*
 * Declares plain data classes that mirror three complex types of the GenApi 1.0 XML schema: a
 * general register, a smart-feature address and a string register. Each property carries an Lx
 * attribute giving its XML attribute or element name, namespace, XSD type, occurrence bounds,
 * regex pattern and schema default, so a serializer driven by those attributes can move values
 * between XML and these objects. The classes hold no logic: setters store whatever they are given,
 * and every schema rule lives only in the attribute metadata. Optional single values use null for
 * an absent element, and repeated elements use get-only lists that start empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using LiquidTechnologies.XmlObjects.Attribution;
using MelraLin.Video.GenICam.GenApi;

namespace MelraLin.Video.GenICam.GenApi1
{
	/// <summary>
	/// Maps the GenApi RegisterType; its members match StringRegTypeCt one for one, and the
	/// DebuggerDisplay shows only Name, so instances are told apart in the debugger by that value.
	/// </summary>
	[LxSimpleComplexTypeDefinition("RegisterType", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class RegisterTypeCt:
		IRegisterTypeCt, ITypeCt
	{
		#region Accessor methods
		/// <summary>
		/// The pattern requires a leading letter followed by letters, digits or underscores, so
		/// "Gain_2" fits and "2Gain" or "Gain-2" do not; the property starts as an empty string,
		/// which does not match the pattern, so a real name must be assigned before the object is
		/// written out.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		/// <summary>
		/// Null means the attribute was absent; the schema default Custom is recorded only in the
		/// metadata, and nothing here replaces null with it. Collapse whitespace means leading,
		/// trailing and repeated spaces are normalized before the enum name is matched.
		/// </summary>
		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
		public MergePriority_T1Enum? MergePriority { get; set; }


		/// <summary>
		/// MaxOccurs 2147483647 is int.MaxValue, so pAddress may repeat without a practical limit;
		/// the list is get-only and created with the instance, so callers add to it but never find
		/// it null.
		/// </summary>
		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		/// <summary>
		/// A literal address is either hexadecimal with a 0x or 0X prefix, such as "0x1F00", or a
		/// decimal that may be negative, such as "-16"; it is kept as text, so any numeric
		/// conversion is left to the code that reads it.
		/// </summary>
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new List<string>();

		/// <summary>
		/// Holds zero or more embedded IntSwissKnife formulas as full SwissKnifeTypeCt objects,
		/// unlike the pAddress entries, which are only names.
		/// </summary>
		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

		/// <summary>
		/// pPort must appear exactly once, so it starts as an empty string rather than null like
		/// the optional references below.
		/// </summary>
		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		/// <summary>
		/// BigInteger matches the unbounded XSD nonNegativeInteger; the C# type itself permits
		/// negatives, so non-negativity rests only on the schema. Length and pLength are separate
		/// optional properties, and nothing here prevents both or neither from being set.
		/// </summary>
		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdNonNegativeInteger, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? Length { get; set; }

		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PLength { get; set; }

		/// <summary>
		/// Required and non-nullable, so a new instance holds the zero value of Access_TEnum until
		/// assigned, which need not be the RO named as the schema default.
		/// </summary>
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 1, MaxOccurs = 1, Default = "RO", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum AccessMode { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		/// <summary>
		/// As with the other nullable enums, null stands for an absent element; WriteThrough is the
		/// schema default, not a value this code supplies.
		/// </summary>
		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
		public CachingMode_TEnum? Cachable { get; set; }

		/// <summary>
		/// Unlike Length, this is a plain XSD integer, so the declared type allows a negative
		/// value.
		/// </summary>
		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInteger, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? PollingTime { get; set; }

		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

		/// <summary>
		/// LxElementRef names no element here; the element definition comes from the nested
		/// PIndexElm type in IntRegTypeCt, which both register classes in this file share.
		/// </summary>
		[LxElementRef(MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<IntRegTypeCt.PIndexElm> PIndexes { get; } = new List<IntRegTypeCt.PIndexElm>();

		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }

		/// <summary>
		/// MinLength "1" means an empty string does not satisfy the schema, while null simply
		/// leaves the element out; ToolTip and Description share this rule, DisplayName does not.
		/// </summary>
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }

		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string DisplayName { get; set; }

		/// <summary>
		/// A nested complex element held as one object; null means no Extension element.
		/// </summary>
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }

		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable { get; set; }

		/// <summary>
		/// The pattern accepts only whole pairs of hex digits, so "9C01" fits and "9C0" does not;
		/// the value stays text and is not converted to bytes here.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }


		#endregion
	} // End of class RegisterTypeCt

	/// <summary>
	/// Maps SmartFeatureAdrType, a smaller set of members with no access mode, length or display
	/// fields, and unlike the other two classes it implements no interface.
	/// </summary>
	[LxSimpleComplexTypeDefinition("SmartFeatureAdrType", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class SmartFeatureAdrTypeCt
	{
		#region Accessor methods
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
		public MergePriority_T1Enum? MergePriority { get; set; }


		/// <summary>
		/// This Address pattern lacks the optional minus sign used by the other two classes, so
		/// "0x10" and "16" fit but "-16" does not.
		/// </summary>
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		public List<string> Addresses { get; } = new List<string>();

		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		/// <summary>
		/// FeatureID is required but declares no pattern, so no format rule applies to it, and it
		/// starts as an empty string until assigned.
		/// </summary>
		[LxElementValue("FeatureID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1)]
		public string FeatureID { get; set; } = "";

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }


		#endregion
	} // End of class SmartFeatureAdrTypeCt

	/// <summary>
	/// Maps StringRegType; apart from the schema type name, it differs from RegisterTypeCt only in
	/// also implementing ITypeCtEx and ITypeCtInvalidators, so a member change in one class usually
	/// needs the same change in the other.
	/// </summary>
	[LxSimpleComplexTypeDefinition("StringRegType", "http://www.genicam.org/GenApi/Version_1_0")]
	[DebuggerDisplay("{Name}")]
	public class StringRegTypeCt:
		IStringRegTypeCt, ITypeCtEx, ITypeCt, ITypeCtInvalidators
	{
		#region Accessor methods
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public NameSpace_TEnum? NameSpace_ { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
		public MergePriority_T1Enum? MergePriority { get; set; }


		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new List<string>();

		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new List<SwissKnifeTypeCt>();

		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdNonNegativeInteger, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? Length { get; set; }

		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PLength { get; set; }

		/// <summary>
		/// Same rule as in RegisterTypeCt: a new instance holds the enum's zero value, not
		/// necessarily the RO schema default.
		/// </summary>
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 1, MaxOccurs = 1, Default = "RO", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum AccessMode { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
		public CachingMode_TEnum? Cachable { get; set; }

		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInteger, MinOccurs = 0, MaxOccurs = 1)]
		public BigInteger? PollingTime { get; set; }

		/// <summary>
		/// Each entry is a node name checked only against the name pattern; nothing here checks
		/// that it names an existing node, and duplicates are kept as given.
		/// </summary>
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

		[LxElementRef(MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<IntRegTypeCt.PIndexElm> PIndexes { get; } = new List<IntRegTypeCt.PIndexElm>();

		/// <summary>
		/// Unlike AccessMode, this one is nullable, so an absent element stays null and RW remains
		/// only a metadata default.
		/// </summary>
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public Access_TEnum? ImposedAccessMode { get; set; }

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public Visibility_TEnum? Visibility { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }

		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string DisplayName { get; set; }

		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }

		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public YesNo_TEnum? Streamable { get; set; }

		/// <summary>
		/// Same hex-pair rule as the RegisterTypeCt EventID: an odd number of digits such as "ABC"
		/// does not match.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }


		#endregion
	} // End of class StringRegTypeCt

}
