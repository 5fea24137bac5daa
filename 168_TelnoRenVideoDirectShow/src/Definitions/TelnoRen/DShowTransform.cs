/*
 * Declares the COM interface that gives a transform filter the name of its shared-memory file.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	public static class DShowTransform
	{
		#region ITransformFilter
		/// <summary>
		/// Provides SetSharedMemoryFileName to configure the transform filter
		/// </summary>
		[ComImport, Guid("DE60F718-BE79-42f2-90EE-29B4F4BDD161")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[SuppressUnmanagedCodeSecurity]
		public interface ITransformFilter
		{
			/// <summary>
			/// LPStr marshals the name as a null-terminated ANSI string in the current code page.
			/// </summary>
			[PreserveSig]
			int SetSharedMemoryFileName([In, MarshalAs(UnmanagedType.LPStr)]String strFile);
		}
		#endregion
	}
}
