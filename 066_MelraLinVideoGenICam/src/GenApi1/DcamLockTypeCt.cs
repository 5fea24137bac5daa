/*
 * Maps one DcamLockType element of the GenApi Version_1_0 schema onto a plain C# object by way of
 * the XmlObjects attributes, which carry the element names, namespaces, occurrence limits,
 * patterns and defaults. Nullable properties are elements or attributes that may be absent.
 * Non-nullable ones are required. Get-only lists hold the elements that may repeat. The class has
 * no logic of its own: reading and writing go through the attribute metadata, so each property's
 * C# type has to stay in step with the XsdType declared beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam.GenApi1
{
	/// <summary>
	/// A DcamLock is an integer node that estimates the Dcam locking status from a
	/// list of component features whose values are proportional :
	/// 
	/// The pIndex's nodes may either be an IntReg or an Integer with an IntSwissKnife
	/// indexed with the value of the Integer.
	/// 
	/// The pVariables of each IntSwissKnife (or the name of the pIndex IntRegister)
	/// must be name after any of the 'pIndex' elements (linear regression axes).
	/// 
	/// The index with the lowest least mean square error gives the estimation of the
	/// lock status of the Device.
	/// </summary>
	[LxSimpleComplexTypeDefinition("DcamLockType", "http://www.genicam.org/GenApi/Version_1_0")]
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class DcamLockTypeCt
	{
		/// <summary>
		/// AccessMode is required, so it is not nullable. The "RO" default exists only in the
		/// attribute. Until assigned, the C# property holds the enum's zero value.
		/// </summary>
		[LxElementValue("AccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 1, MaxOccurs = 1, Default = "RO", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }
		
		 
		
		[LxElementValue("Cachable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "WriteThrough", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum? Cachable { get; set; }
		
		 
		
		[LxElementValue("Description", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? Description { get; set; }
		
		 
		
		[LxElementValue("DisplayName", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1)]
		public string? DisplayName { get; set; }
		
		 
		
		/// <summary>
		/// The pattern accepts only whole pairs of hex digits, so "0A1B" matches and "A1B" does
		/// not.
		/// </summary>
		[LxElementValue("EventID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"([0-9A-Fa-f][0-9A-Fa-f])+")]
		public string? EventID { get; set; }
		
		 
		
		[LxElementCt("Extension", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 1)]
		public ExtensionTypeCt? Extension { get; set; }
		
		 
		
		[LxElementValue("ImposedAccessMode", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "RW", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Access_TEnum? ImposedAccessMode { get; set; }
		
		 
		
		/// <summary>
		/// BigInteger mirrors xs:integer, which has no size limit, so a very large length still
		/// parses. Consumers must check its range before narrowing it to a fixed-width type.
		/// </summary>
		[LxElementValue("Length", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdInteger, MinOccurs = 0, MaxOccurs = 1)]
		public System.Numerics.BigInteger? Length { get; set; }
		
		 
		
		[LxAttribute("MergePriority", "", LxValueType.EnumerationValue, XsdType.Enum)]
		public global::MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum? MergePriority { get; set; }
		
		 
		
		[LxAttribute("NameSpace", "", LxValueType.EnumerationValue, XsdType.Enum, Default = "Custom", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum? NameSpace_ { get; set; }
		
		 
		
		[LxElementValue("pAlias", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PAlias { get; set; }
		
		 
		
		[LxElementValue("pIsAvailable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsAvailable { get; set; }
		
		 
		
		[LxElementValue("pIsImplemented", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsImplemented { get; set; }
		
		 
		
		[LxElementValue("pIsLocked", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PIsLocked { get; set; }
		
		 
		
		/// <summary>
		/// This node can carry a literal Length, a pLength reference to another node, both, or
		/// neither. The class itself does not resolve the two.
		/// </summary>
		[LxElementValue("pLength", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string? PLength { get; set; }
		
		 
		
		/// <summary>
		/// XsdPositiveInteger requires a value of at least 1, so zero or a negative number does not
		/// satisfy the schema.
		/// </summary>
		[LxElementValue("PollingTime", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdPositiveInteger, MinOccurs = 0, MaxOccurs = 1)]
		public System.Numerics.BigInteger? PollingTime { get; set; }
		
		 
		
		[LxElementValue("Streamable", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "No", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.YesNo_TEnum? Streamable { get; set; }
		
		 
		
		[LxElementValue("Timeout", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdPositiveInteger, MinOccurs = 0, MaxOccurs = 1)]
		public System.Numerics.BigInteger? Timeout { get; set; }
		
		 
		
		[LxElementValue("ToolTip", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 1, MinLength = "1")]
		public string? ToolTip { get; set; }
		
		 
		
		[LxElementValue("Visibility", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.EnumerationValue, XsdType.Enum, MinOccurs = 0, MaxOccurs = 1, Default = "Beginner", WhiteSpace = WhiteSpaceType.Collapse)]
		public global::MelraLin.Video.GenICam.GenApi1.Visibility_TEnum? Visibility { get; set; }
		
		 
		
		/// <summary>
		/// MaxOccurs is int.MaxValue, which leaves the count effectively unbounded. Each entry is
		/// hex with a 0x prefix or a signed decimal, for example "0x1F00" or "-4", and is kept as
		/// the raw string rather than a number.
		/// </summary>
		[LxElementValue("Address", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public List<string> Addresses { get; } = new();
		
		 
		
		/// <summary>
		/// FeatureID is required and follows the same hex-or-decimal pattern as Address, kept as
		/// text. The empty initializer is not a valid value, so it must be set before writing.
		/// </summary>
		[LxElementValue("FeatureID", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"(0[xX][0-9A-Fa-f]+)|(-?[0-9]+)")]
		public string FeatureID { get; set; } = "";

		/// <summary>
		/// Each entry is a full SwissKnifeTypeCt nested inside this node, not a name that refers to
		/// one elsewhere.
		/// </summary>
		[LxElementCt("IntSwissKnife", "http://www.genicam.org/GenApi/Version_1_0", MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<SwissKnifeTypeCt> IntSwissKnives { get; } = new();
		
		 
		
		[LxAttribute("Name", "", LxValueType.Value, XsdType.XsdString, Required = true, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string Name { get; set; } = "";
		
		 
		
		/// <summary>
		/// Unlike Addresses, these entries are node names, so they must match the identifier
		/// pattern. For example, "Base" matches and "0x10" does not.
		/// </summary>
		[LxElementValue("pAddress", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PAddresses { get; } = new();
		
		 
		
		/// <summary>
		/// This reuses the pIndex element type defined on IntRegTypeCt, so an element parsed there
		/// and one parsed here share one shape. Changing that type changes both.
		/// </summary>
		[LxElementRef(MinOccurs = 0, MaxOccurs = 2147483647)]
		public List<IntRegTypeCt.PIndexElm> PIndexes { get; } = new();
		
		 
		
		/// <summary>
		/// Lists are get-only and created empty, so they are never null. Callers add to them
		/// instead of replacing them.
		/// </summary>
		[LxElementValue("pInvalidator", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 0, MaxOccurs = 2147483647, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public List<string> PInvalidators { get; } = new();
		
		 
		
		/// <summary>
		/// pPort is the only required name reference here. The empty initializer does not match its
		/// pattern, so it must be assigned before the object is written.
		/// </summary>
		[LxElementValue("pPort", "http://www.genicam.org/GenApi/Version_1_0", LxValueType.Value, XsdType.XsdString, MinOccurs = 1, MaxOccurs = 1, Pattern = @"[A-Za-z][0-9A-Za-z_]*")]
		public string PPort { get; set; } = "";
	}
}
