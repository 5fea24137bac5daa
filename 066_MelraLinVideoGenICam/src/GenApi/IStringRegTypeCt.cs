/*
 * Lists the access, caching, address, length, port and display properties of a string register
 * type. Name, Description, DisplayName and PInvalidators are inherited and also declared again
 * with the same types, so one public property in an implementing class satisfies both
 * declarations.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;

//lx-ignore partial

//lx-ignore namespace
namespace MelraLin.Video.GenICam.GenApi
{
	#region Interfaces

	//lx-ignore In clash
	public interface IStringRegTypeCt : GenApi.ITypeCtEx, GenApi.ITypeCt, GenApi.ITypeCtInvalidators
	{
		/// <summary>
		/// This is the only non-nullable enum here, so it always holds a value, RO by default; the
		/// other enum properties may be null.
		/// </summary>
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }

		/// <summary>
		/// Addresses, PAddresses and PInvalidators have no setter, so entries are added to or
		/// removed from the returned list instead of assigning a new one.
		/// </summary>
		System.Collections.Generic.List<String> Addresses { get; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum> Cachable { get; set; }

		String Description { get; set; }

		String DisplayName { get; set; }

		String EventID { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessMode { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum> MergePriority { get; set; }

		String Name { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum> NameSpace_ { get; set; }

		System.Collections.Generic.List<String> PAddresses { get; }

		String PAlias { get; set; }

		System.Collections.Generic.List<String> PInvalidators { get; }

		String PIsAvailable { get; set; }

		String PIsImplemented { get; set; }

		String PIsLocked { get; set; }

		String PLength { get; set; }

		String PPort { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> Streamable { get; set; }

		String ToolTip { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibility { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
