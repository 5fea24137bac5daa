#pragma warning disable 1591

using System;

//lx-ignore partial

//lx-ignore namespace
namespace MelraLin.Video.GenICam.GenApi
{
	#region Interfaces

	//lx-ignore In clash
	public interface ITypeCtEx : GenApi.ITypeCt
	{
		/// <summary>
		/// This interface is shared by entries that carry human-readable text in addition to Name.
		/// </summary>
		String Description { get; set; }

		String DisplayName { get; set; }
	}
	#pragma warning restore 1591
	#endregion

}
#pragma warning restore 1591
