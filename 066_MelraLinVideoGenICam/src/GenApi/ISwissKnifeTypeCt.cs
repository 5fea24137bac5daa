/*
 * Carries a Formula string plus imposed access, merge, alias, availability and display settings.
 * Name, Description and DisplayName come from ITypeCtEx, and it has no PValue or addresses.
 */
#pragma warning disable 1591

using System;

//lx-ignore partial

//lx-ignore namespace
namespace MelraLin.Video.GenICam.GenApi
{
	#region Interfaces

	//lx-ignore In clash
	public interface ISwissKnifeTypeCt : GenApi.ITypeCtEx, GenApi.ITypeCt
	{
		/// <summary>
		/// Formula is a plain string, and nothing here parses or checks it.
		/// </summary>
		String Formula { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Access_TEnum> ImposedAccessMode { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.MergePriority_T1Enum> MergePriority { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.NameSpace_TEnum> NameSpace_ { get; set; }

		String PAlias { get; set; }

		String PIsAvailable { get; set; }

		String PIsImplemented { get; set; }

		String PIsLocked { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.YesNo_TEnum> Streamable { get; set; }

		String ToolTip { get; set; }

		System.Nullable<MelraLin.Video.GenICam.GenApi1.Visibility_TEnum> Visibility { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
