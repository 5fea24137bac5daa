#pragma warning disable 1591

using System;

//lx-ignore partial

//lx-ignore namespace
namespace MelraLin.Video.GenICam.GenApi
{
	#region Interfaces

	//lx-ignore In clash
	public interface IValueTypeCt : GenApi.ITypeCtEx, GenApi.ITypeCt
	{
		/// <summary>
		/// PValue names the node holding the value, not the value itself.
		/// </summary>
		String PValue { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
