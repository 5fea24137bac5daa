/*
 * Maps one register-backed float node of a GenApi camera description between XML and plain C#
 * properties. XmlObjects attributes give each property its element or attribute name, namespace,
 * allowed occurrence count, pattern and schema default. The class holds data only and has no
 * methods: a serializer driven by these attributes reads and writes the properties, and the
 * interfaces it implements expose them to the rest of the GenICam layer. Optional single elements
 * are nullable or reference-typed so that absence stays distinguishable, while repeatable elements
 * are get-only lists created empty at construction.
 */
using System.Collections.Generic;
using System.Diagnostics;
using MelraLin.Video.GenICam.GenApi;
using MelraLin.Video.GenICam.GenApi1;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi2
{
	/// <summary>
	/// Ties this class to the schema type FloatRegType, and makes the debugger show only the node's
	/// Name when an instance is inspected.
	/// </summary>
	[LxSimpleComplexTypeDefinition("FloatRegType", "http://www.genicam.org/GenApi/Version_1_1")]
	[DebuggerDisplay("{Name}")]
	public class FloatRegTypeCt : MelraLin.Video.GenICam.GenApi.IFloatRegTypeCt, ITypeCtEx, ITypeCt, ITypeCtInvalidators
	{
		/// <summary>
		/// MinOccurs = 1 makes this element mandatory, which is why the property is a non-nullable
		/// enum. The RO default is schema metadata only; a newly constructed object holds
		/// default(Access_TEnum) until it is set.
		/// </summary>
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 1, MaxOccurs = 1, Default = "RO", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }

		/// <summary>
		/// Each entry is a numeric literal kept as text. The pattern accepts hex with a 0x or 0X
		/// prefix, such as 0x1000, or a signed decimal, such as -16. The list is get-only, so
		/// callers add to it rather than replace it, and an empty list means no literal addresses
		/// were given.
		/// </summary>
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new List<string>();

		/// <summary>
		/// Nullable because the element may be absent, so a missing value can be told apart from an
		/// explicit one; WriteThrough is named as the schema default.
		/// </summary>
		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }

		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Description { get; set; }

		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string DisplayName { get; set; }

		[LxElementValue("DisplayNotation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public DisplayNotation_TEnum? DisplayNotation { get; set; }

		/// <summary>
		/// Kept as a string under the same numeric pattern as Address, so a value like 0x6 stays
		/// unparsed here and any conversion to a number is left to the code that reads it.
		/// </summary>
		[LxElementValue("DisplayPrecision", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string DisplayPrecision { get; set; }

		[LxElementValue("DocuURL", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "http://.+")]
		public string DocuURL { get; set; }

		/// <summary>
		/// Mandatory like AccessMode, hence the non-nullable enum; it records the byte order
		/// declared for the register.
		/// </summary>
		[LxElementValue("Endianess", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 1, MaxOccurs = 1, Default = "LittleEndian", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess { get; set; }

		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string EventID { get; set; }

		/// <summary>
		/// Unlike most members, this maps to an XML attribute with an empty namespace rather than
		/// to a namespaced child element. MergePriority, Name and NameSpace_ take the same form.
		/// </summary>
		[LxAttribute("ExposeStatic", "", LxValueType.Enum, XsdType.Enum, WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? ExposeStatic { get; set; }

		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt Extension { get; set; }

		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }

		/// <summary>
		/// Repeatable child complex elements of IntSwissKnifeTypeCt. Like the other lists, it
		/// starts empty and is never null.
		/// </summary>
		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<IntSwissKnifeTypeCt> IntSwissKnives { get; } = new List<IntSwissKnifeTypeCt>();

		[LxElementValue("IsDeprecated", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? IsDeprecated { get; set; }

		/// <summary>
		/// The pattern rules out zero and negatives for decimal input: 8 and 0x4 match, while 0 and
		/// -4 do not. pLength below names a node instead of giving a literal.
		/// </summary>
		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[1-9][0-9]*")]
		public string Length { get; set; }

		[LxAttribute("MergePriority", "", LxValueType.Enum, XsdType.Enum)]
		public MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }

		/// <summary>
		/// The only attribute marked Required, and it is initialized so it is never null. The
		/// pattern requires a leading letter followed by letters, digits or underscores, such as
		/// Gain_1.
		/// </summary>
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";

		[LxAttribute("NameSpace", "", LxValueType.Enum, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }

		/// <summary>
		/// Each p-prefixed string holds another node's name rather than a value, and is checked by
		/// the same identifier pattern as Name. Here several names may be listed.
		/// </summary>
		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new List<string>();

		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PAlias { get; set; }

		[LxElementValue("pBlockPolling", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PBlockPolling { get; set; }

		[LxElementValue("pCastAlias", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PCastAlias { get; set; }

		[LxElementValue("pError", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PErrors { get; } = new List<string>();

		/// <summary>
		/// Unlike the other p-prefixed members, index references are complex elements of
		/// PIndexTypeCt rather than plain names.
		/// </summary>
		[LxElementCt("pIndex", "http://www.genicam.org/GenApi/Version_1_1", MinOccurs = 0, MaxOccurs = int.MaxValue)]
		public List<PIndexTypeCt> PIndexes { get; } = new List<PIndexTypeCt>();

		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = int.MaxValue, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new List<string>();

		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsAvailable { get; set; }

		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsImplemented { get; set; }

		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PIsLocked { get; set; }

		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PLength { get; set; }

		/// <summary>
		/// The only p-prefixed element with MinOccurs = 1. Like Name, it is initialized so the
		/// required value is never null before being set.
		/// </summary>
		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = "[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";

		/// <summary>
		/// Unlike Address, this pattern allows no minus sign, so decimal values are non-negative:
		/// 100 and 0x64 both match.
		/// </summary>
		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = "(0[xX][0-9A-Fa-f]+)|[0-9]+")]
		public string PollingTime { get; set; }

		/// <summary>
		/// Nullable enum with no schema default, so null is the only marker that no representation
		/// was given.
		/// </summary>
		[LxElementValue("Representation", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, WhiteSpace = WhiteSpaceType.Collapse)]
		public FloatRepresentation_TEnum? Representation { get; set; }

		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }

		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string ToolTip { get; set; }

		[LxElementValue("Unit", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string Unit { get; set; }

		/// <summary>
		/// Beginner is listed as the schema default, but the property itself starts null until it
		/// is assigned.
		/// </summary>
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_1", LxValueType.Enum, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
	}
}
