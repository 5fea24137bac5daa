/*
 * Gives the get-only PInvalidators list to every type that extends it, such as IStringRegTypeCt
 * and IStructRegTypeCt.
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
	public interface ITypeCtInvalidators
	{
		System.Collections.Generic.List<String> PInvalidators { get; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
