/*
 * Declares the COM interface that sets a deflicker filter's tuning values; each setter returns its
 * HRESULT as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace TelnoRen.Video.DirectShow.Definitions.TelnoRen
{
	public static partial class DShowDeflicker
	{
		#region IDShowDeflickerConfig Interface
		/// <summary>
		/// Provides SetWindowSize and other methods to configure the deflicker filter
		/// </summary>
		[Guid("35ACA989-579F-4559-9FBB-DF911789AC2F")]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IDShowDeflickerConfig
		{
			/// <summary>
			/// PreserveSig makes a failed call return a negative code instead of throwing, so
			/// callers must check it.
			/// </summary>
			[PreserveSig]
			int SetWindowSize(int windowSize);

			[PreserveSig]
			int SetSoftening(int windowSize);

			[PreserveSig]
			int SetSceneChangeThreshold(int windowSize);

			[PreserveSig]
			int SetShowSceneChange(int windowSize);
		}
		#endregion
	}
}
