#pragma warning disable 1591

using System;

//lx-ignore partial

//lx-ignore namespace
namespace MelraLin.Video.GenICam.GenApi
{
	#region Interfaces

	//lx-ignore In clash
	public interface ITypeCt
	{
		/// <summary>
		/// Name is the key that the P-prefixed string properties of other entries refer to.
		/// </summary>
		String Name { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
