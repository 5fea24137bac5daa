/*
 * Declares the flag enums and the COM interface used to list and switch the streams a DirectShow
 * filter exposes. Count gives the number of streams, Info reports one stream by index with its
 * media type, flags, group and name, and Enable switches streams using the enable flags.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using DirectShowLib;

namespace TelnoRen.Video.DirectShow.Definitions.FFDShow.Interfaces
{
	[Flags]
	public enum AMStreamSelectInfoFlags
	{
		Disabled = 0x00000000,
		Enabled = 0x00000001,
		Exclusive = 0x00000002
	}

	[Flags]
	public enum AMStreamSelectEnableFlags
	{
		DisableAll = 0,
		Enable = 1,
		EnableAll = 2
	}

	public enum FFshowParamType
	{
		FFDSHOW_PARAM_INT,
		FFDSHOW_PARAM_STRING
	}

	[ComImport, Guid("c1960960-17f5-11d1-abe1-00a0c905f375")
	 , InterfaceType(ComInterfaceType.InterfaceIsIUnknown), SuppressUnmanagedCodeSecurity]
	public interface IAMStreamSelect
	{
		/// <summary>
		/// PreserveSig makes each method hand back its HRESULT as an int instead of throwing, so
		/// callers must check the returned value themselves.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Count(out int pcStreams);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[PreserveSig]
		int Info([In] int lIndex, [Out] out AMMediaType ppmt,
		         [Out] out AMStreamSelectInfoFlags pdwFlags,
		         [Out] out int plcid,
		         [Out] out int pdwGroup,
		         [MarshalAs(UnmanagedType.LPWStr)] out string ppszName,
		         [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppObject,
		         [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[PreserveSig]
		int Enable([In] int lIndex, [In] AMStreamSelectEnableFlags dwFlags);
	}
}
