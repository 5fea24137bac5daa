/*
 * Extends only ITypeCtInvalidators, so it has no Name and cannot stand in for ITypeCt or
 * ITypeCtEx, even though it declares Description and DisplayName itself. It adds Comment and
 * Endianess, and it lacks MergePriority and NameSpace_.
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
	public interface IStructRegTypeCt : GenApi.ITypeCtInvalidators
	{
		MelraLin.Video.GenICam.GenApi1.Access_TEnum AccessMode { get; set; }

		System.Collections.Generic.List<String> Addresses { get; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.CachingMode_TEnum> Cachable { get; set; }

		String Comment { get; set; }

		String Description { get; set; }

		String DisplayName { get; set; }

		/// <summary>
		/// Endianess, like AccessMode, is non-nullable, so it always holds a value and defaults to
		/// LittleEndian, which is 0.
		/// </summary>
		MelraLin.Video.GenICam.GenApi1.Endianess_TEnum Endianess { get; set; }

		String EventID { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessMode { get; set; }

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
