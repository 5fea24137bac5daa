/*
 * Declares the enumerations used by the GenApi property interfaces. Each member's LxEnumValue
 * gives the exact XML text that stands for it, so that text is what is read and written, not the
 * member name. Members are numbered upward from zero, so default(T) for each enum is its first
 * member. GenApi1 holds the shared set, and GenApi2 holds a wider StandardNameSpace_TEnum and the
 * number-format enums.
 */
#pragma warning disable 1591
#pragma warning disable 0114

using System;
using System.Xml.Serialization;
using LiquidTechnologies.XmlObjects.Attribution;

namespace MelraLin.Video.GenICam
{
	namespace GenApi1 {

	//lx-ignore namespace
	public enum StandardNameSpace_TEnum {
		/// <summary>
		/// None=0 through CL=3 carry the same numbers as GenApi2's type of the same name, but the
		/// two are distinct types and need an explicit cast to pass between them.
		/// </summary>
		[LxEnumValue("None")]
		None = 0,
		[LxEnumValue("IIDC")]
		IIDC,
		[LxEnumValue("GEV")]
		GEV,
		[LxEnumValue("CL")]
		CL
	}
	#pragma warning restore 1591




	//lx-ignore In clash
	public enum Access_TEnum {
		/// <summary>
		/// RO is 0, so a non-nullable Access_TEnum that is never assigned reads as RO.
		/// </summary>
		[LxEnumValue("RO")]
		RO = 0,
		[LxEnumValue("WO")]
		WO,
		[LxEnumValue("RW")]
		RW
	}

	//lx-ignore In clash
	public enum CachingMode_TEnum {
		[LxEnumValue("WriteThrough")]
		WriteThrough = 0,
		[LxEnumValue("WriteAround")]
		WriteAround,
		[LxEnumValue("NoCache")]
		NoCache
	}

	//lx-ignore In clash
	public enum Endianess_TEnum {
		[LxEnumValue("LittleEndian")]
		LittleEndian = 0,
		[LxEnumValue("BigEndian")]
		BigEndian
	}

	//lx-ignore In clash
	public enum MergePriority_TEnum {
		/// <summary>
		/// The XML texts are signed numbers, with the plus sign part of the text: "-1" maps to N1,
		/// "0" to N0 and "+1" to N11.
		/// </summary>
		[LxEnumValue("-1")]
		N1 = 0,
		[LxEnumValue("0")]
		N0,
		[LxEnumValue("+1")]
		N11
	}

	//lx-ignore In clash
	public enum NameSpace_TEnum {
		[LxEnumValue("Custom")]
		Custom = 0,
		[LxEnumValue("Standard")]
		Standard
	}

	//lx-ignore In clash
	public enum Representation_TEnum {
		[LxEnumValue("Linear")]
		Linear = 0,
		[LxEnumValue("Logarithmic")]
		Logarithmic,
		/// <summary>
		/// The member is named Boolean_, but its XML text stays "Boolean".
		/// </summary>
		[LxEnumValue("Boolean")]
		Boolean_,
		[LxEnumValue("PureNumber")]
		PureNumber,
		[LxEnumValue("HexNumber")]
		HexNumber
	}

	//lx-ignore In clash
	public enum Sign_TEnum {
		[LxEnumValue("Signed")]
		Signed = 0,
		[LxEnumValue("Unsigned")]
		Unsigned
	}

	//lx-ignore In clash
	public enum Slope_TEnum {
		[LxEnumValue("Increasing")]
		Increasing = 0,
		[LxEnumValue("Decreasing")]
		Decreasing,
		[LxEnumValue("Varying")]
		Varying,
		[LxEnumValue("Automatic")]
		Automatic
	}

	//lx-ignore In clash
	public enum MergePriority_T1Enum {
		/// <summary>
		/// This has the same three texts and numbers as MergePriority_TEnum, yet it is a separate
		/// type, and it is the one the MergePriority properties in the shown interfaces use.
		/// </summary>
		[LxEnumValue("-1")]
		N1 = 0,
		[LxEnumValue("0")]
		N0,
		[LxEnumValue("+1")]
		N11
	}

	//lx-ignore In clash
	public enum Visibility_TEnum {
		[LxEnumValue("Beginner")]
		Beginner = 0,
		[LxEnumValue("Expert")]
		Expert,
		[LxEnumValue("Guru")]
		Guru,
		[LxEnumValue("Invisible")]
		Invisible
	}

	//lx-ignore In clash
	public enum YesNo_TEnum {
		[LxEnumValue("Yes")]
		Yes = 0,
		[LxEnumValue("No")]
		No
	}
	#pragma warning restore 1591
	}

	namespace GenApi2 {

	//lx-ignore namespace
	public enum StandardNameSpace_TEnum {
		/// <summary>
		/// Adds USB as 4, after the four members that GenApi1's type also has.
		/// </summary>
		[LxEnumValue("None")]
		None = 0,
		[LxEnumValue("IIDC")]
		IIDC,
		[LxEnumValue("GEV")]
		GEV,
		[LxEnumValue("CL")]
		CL,
		[LxEnumValue("USB")]
		USB
	}
	#pragma warning restore 1591

	#pragma warning disable 1591




	//lx-ignore In clash
	public enum DisplayNotation_TEnum {
		[LxEnumValue("Automatic")]
		Automatic = 0,
		/// <summary>
		/// Fixed_ is written as "Fixed".
		/// </summary>
		[LxEnumValue("Fixed")]
		Fixed_,
		[LxEnumValue("Scientific")]
		Scientific
	}

	//lx-ignore In clash
	public enum FloatLength_TEnum {
		/// <summary>
		/// The XML texts are "4" and "8", but the numbers are 0 and 1, so (int)N8 is 1, not 8.
		/// </summary>
		[LxEnumValue("4")]
		N4 = 0,
		[LxEnumValue("8")]
		N8
	}

	//lx-ignore In clash
	public enum FloatRepresentation_TEnum {
		[LxEnumValue("Linear")]
		Linear = 0,
		[LxEnumValue("Logarithmic")]
		Logarithmic,
		[LxEnumValue("PureNumber")]
		PureNumber
	}

	//lx-ignore In clash
	public enum IntRepresentation_TEnum {
		[LxEnumValue("Linear")]
		Linear = 0,
		[LxEnumValue("Logarithmic")]
		Logarithmic,
		[LxEnumValue("Boolean")]
		Boolean_,
		[LxEnumValue("PureNumber")]
		PureNumber,
		[LxEnumValue("HexNumber")]
		HexNumber,
		/// <summary>
		/// IPV4Address and MACAddress, numbered 5 and 6, follow the same first five members as
		/// GenApi1's Representation_TEnum.
		/// </summary>
		[LxEnumValue("IPV4Address")]
		IPV4Address,
		[LxEnumValue("MACAddress")]
		MACAddress
	}
	#pragma warning restore 1591
	}




	#pragma warning restore 1591
}
#pragma warning restore 1591
