/*
 * Describes a struct entry with access, caching, sign and display settings. It declares
 * PInvalidators itself but does not extend ITypeCtInvalidators, so code typed against that
 * interface will not accept it.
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
	public interface IStructEntryTypeCt : GenApi.ITypeCtEx, GenApi.ITypeCt
	{
		/// <summary>
		/// AccessMode is nullable here, unlike in IStringRegTypeCt and IStructRegTypeCt, so callers
		/// must handle null.
		/// </summary>
		System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> AccessMode { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum> Cachable { get; set; }

		String DisplayName { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum> MergePriority { get; set; }

		String Name { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum> NameSpace_ { get; set; }

		System.Collections.Generic.List<String> PInvalidators { get; }

		String PIsAvailable { get; set; }

		String PIsImplemented { get; set; }

		String PIsLocked { get; set; }

		/// <summary>
		/// PSelecteds, like PInvalidators, is get-only and is changed only through the returned
		/// list.
		/// </summary>
		System.Collections.Generic.List<String> PSelecteds { get; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Sign_TEnum> Sign { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> Streamable { get; set; }

		String ToolTip { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibility { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
