using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DirectShowLib;
using TelnoRen.Utilities.Interop.Win32;

namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
	/// <summary>
	/// Values are positional from zero and must match the native enum order, so new members go only
	/// at the end.
	/// </summary>
	public enum eSC_MouseCapture
	{// mouse capture type
	  eSCMC_None,
	  eSCMC_Pointer,// capture mouse pointer
	  eSCMC_Hilight,// capture mouse pointer with mouse click hilights
	  eSCMC_HilightStatic,// capture mouse pointer with mouse click hilights - hilight does not diminish
	  eSCMC_PointerNoClicks // mouse movement's only - no mouse clicks
	};
	/// <summary>
	/// Passed to the native converter as a plain integer, so member order is part of the binary
	/// contract.
	/// </summary>
	public enum eVCResize // resize method types
	{
	  eVCR_Nearest, // nearest neighbor - poor
	  eVCR_Linear, // linear interpolation
	  eVCR_Cubic,// cubic
	  eVCR_Super,// super sampling
	  eVCR_Lanczos,// Lanczos
	  eVCR_CubicWithMP,// cubic with Mitchell-Netravali parameter - note: all interpolations always use Mitchell-Netravali parameter since C = 0.75
	  eVCR_MPLinear, // trick to use Mitchell-Netravali for linear - B = 1.0 and C = 1.0 for linear interpolation = Mitchell-Netravali
	  eVCR_MPGauss,// Mitchell-Netravali with B and C for Gaussian approximation
	  eVCR_MPBlackman,// Mitchell-Netravali with B and C for Blackman-harris approximation
	  eVCR_MPHamming // Mitchell-Netravali with B and C for Hamming approximation
	};
	/// <summary>
	/// eVCFP_DoubleRate and eVCFP_DoubleRateAndSwap double the output frame rate, so downstream
	/// timing must expect twice as many frames.
	/// </summary>
	public enum eVCFieldProcess // video field process type
	{
	  eVCFP_None, // none - don't interpolate fields
	  eVCFP_Auto, // automatically determine interlacing
	  eVCFP_SwapAndDown, // swap fields and interpolate down
	  eVCFP_SwapAndUp,// swap fields and interpolate up
	  eVCFP_Swap, // swap fields
	  eVCFP_FirstField, // use the first field
	  eVCFP_SecondField, // use the second field
	  eVCFP_DoubleRate, // deinterlace the two fields by generating new fields - output frame rate double that of input!!
	  eVCFP_SecondBlack, // every other output field with black for emphasis - e.g. simulate interlacing
	  eVCFP_FirstBlack, // every other output field with black for emphasis - e.g. simulate interlacing -- start with black - not image
	  eVCFP_DoubleRateAndSwap // double rate and swap!!
	};
	/// <summary>
	/// Positional values read by native code; reordering changes which threading mode is selected.
	/// </summary>
	public enum eOptimization
	{
	  eOneThread, // only one thread
	  eThreadPerProc, // thread per processor
	  eThreadPerProcAF, // thread per processor assigned to processors
	  eDblThreadPerProc, // 2 threads per processor
	  eDblThreadPerProcAF // 2 threads per processor assigned to processors
	};
	public enum eVCInterlace
	{
	  eVCI_Auto, // automatically determine how to interlace
	  eVCI_Field1First, // field one then field two then...
	  eVCI_Field2First, // field two then field one then ...
	  eVCI_Progressive, // progressive (not interlaced) - used only if input is interlaced
	  eVCI_ProgressiveVIOnly // use the VIDEOINFOHEADER interlace flags to determine
	};
	public enum eVCKeepAspect // keep the aspect when resizing
	{
	  eVCKA_None, // don't keep the aspect ratio
	  eVCKA_LetterBox, // Letter box the video and center 
	  eVCKA_Crop, // Crop to keep aspect ratio
	  eVCKA_LetterBoxTopLeft, // Letter box position top left
	  eVCKA_LetterBoxBottomRight, // Letter box position bottom right
	  eVCKA_LetterBoxCenterDownRight // Letter box center but column down to right
	};
	/// <summary>
	/// Pack = 4 with two ints gives an 8-byte layout matching the native SIZE structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential,
		 Pack = 4
		 )]
	public struct tagSIZE
	{
		public int cx;
		public int cy;
	}
	/// <summary>
	/// No InterfaceType is given, so the runtime uses its default dual-interface layout; the method
	/// order here must match the native vtable.
	/// </summary>
	[ComImport,
	  Guid("24465C14-816A-41E3-BC83-E1A04D502CF3")]
	public interface IMLProxy
	{
		int GetData([Out] out int _pnFirst, [Out] out int _pnSecond);
		int SetData([In] int _nFirst, [In] int _nSecond, [In] int _nFirstRes, [In] int _nSecondRes);
	};
	/// <summary>
	/// Every method keeps PreserveSig, so failures come back as HRESULT values the caller must
	/// check rather than as exceptions.
	/// </summary>
	[ComImport,
	Guid("073B667B-A815-40C1-9BF5-27B472E980B4"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoConverter2
	{
		/// <summary>
		/// The mask is in and out: the caller passes which fields to apply and the filter can write
		/// back which ones it used.
		/// </summary>
		[PreserveSig]
		int SetConversionProps2([In] ref CONVERTER_PROPS2 _pProps, [In, Out] ref Int32 _pnMask);
		[PreserveSig]
		int GetConversionProps2([Out] out CONVERTER_PROPS2 _pProps);
		[PreserveSig]
		int SetShift([In] double _dblShift);
		[PreserveSig]
		int GetConverterRects([Out] out CONVERTER_RECTS _pCnvRect);
		[PreserveSig]
		int SetConverterRects([In] ref CONVERTER_RECTS _pCnvRect);
		[PreserveSig]
		int SetBorders([In] ref RECT _pBorders);
		[PreserveSig]
		int GetBorders([Out] out RECT _pBorders);
		/// <summary>
		/// The rate goes by reference as a 64-bit value, so the caller must keep a local variable
		/// to pass in.
		/// </summary>
		[PreserveSig]
		int SetOutputRate([In] ref Int64 _ptrRate);
		[PreserveSig]
		int SetBorderColor([In] int _nColor);
		[PreserveSig]
		int GetBorderColor([Out] out int _pnColor);
		[PreserveSig]
		int UseVideoInfo2Only([In] int _bUse);
	};

	/// <summary>
	/// Without PreserveSig these void methods turn a failing HRESULT into a thrown COMException.
	/// </summary>
	[ComImport, Guid("1F3E1C26-3939-4FFC-AA03-EEE317286726"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMLScreenCap
	{
		void SetFrameRate([In]double _dblFPS);
		void GetFrameRate([Out]out double _pdblFPS);
		void SetOutputSize([In]Int32 _nWidth, [In]Int32 _nHeight);
		void GetOutputSize([Out] out Int32 _pnWidth, [Out] out Int32 _pnHeight);
		void SetSourceRect([In] RECT _rcSource);
		/// <summary>
		/// The flag chooses whether the rectangle comes from the stored source rectangle or from
		/// the source window.
		/// </summary>
		void GetSourceRect([Out] out RECT _prcSource, [In]Boolean _bFromHwnd);
		/// <summary>
		/// The window handle goes in as IntPtr but comes back from GetSourceWindow as Int32, so on
		/// 64-bit a handle read back may not round-trip.
		/// </summary>
		void SetSourceWindow([In][ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] IntPtr _hWnd);
		void GetSourceWindow([Out][ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] out Int32 _phWnd);
		void OverlappedWindowCapture([In]Boolean _bCapture);
		void IsOverlappedWindowCapture([Out] out Boolean _pbCapture);
		/// <summary>
		/// The millisecond value sets how long the pointer stays visible before it is hidden.
		/// </summary>
		void CaptureMousePointer([In] eSC_MouseCapture _eType, [In]Int32 _nMSecBeforeHide);
		void IsCaptureMousePointer([Out] out eSC_MouseCapture _peType, [Out]out Int32 _pnMSecBeforeHide);
		void TrackActiveWindow([In]Boolean _bTrack);
		void IsTrackActiveWindow([Out] out Boolean _pbTrack);
		void MaintainAspectRatio([In]Boolean _bEnable, [In]Double _dblSetAR);
		void IsMaintainAspectRatio([Out]out Boolean _pbEnable, [Out]out Double _pdblSetAR);
		void EnableBackground([In]Boolean _bEnable, [In]Int32 _nColor);
		void IsBackgroundEnabled([Out]out Boolean _pbEnable, [Out]out Int32 _pnColor);
		void SetPanAndZoom([In]Int32 _nMsecTime, [In]Double _dblMaxScale);
		void GetPanAndZoom([Out]out Int32 _nMsecTime, [Out]out Double _pdblMaxScale);
		void ShowPropertiesPage([In]IntPtr _lHWndParent);
	};

	/// <summary>
	/// Creating this class makes the COM object from its CLSID, and a cast to IVideoConverter2
	/// calls through the runtime-implemented externs below.
	/// </summary>
	[
	   ClassInterface(ClassInterfaceType.None),
	   Guid("82EE9DBD-3432-437E-A676-7153B6245304"),
	   TypeLibType(TypeLibTypeFlags.FCanCreate),
	   ComImport
	]
	public class CoVidConverterClass : CoVidConverter
	  , IVideoConverter2
	{
		// Methods
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int GetBorderColor([Out] out Int32 _pnColor);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int GetBorders([Out] out RECT _pBorders);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int GetConversionProps2([Out] out CONVERTER_PROPS2 _pProps);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int GetConverterRects([Out] out CONVERTER_RECTS _pCnvRect);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetBorderColor([In] Int32 _nColor);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetBorders([In] ref RECT _pBorders);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetConversionProps2([In] ref CONVERTER_PROPS2 _pProps, [In, Out] ref Int32 _pnMask);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetConverterRects([In] ref CONVERTER_RECTS _pCnvRect);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetOutputRate([In] ref Int64 _ptrRate);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int SetShift([In] Double _dblShift);
		[PreserveSig]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern int UseVideoInfo2Only([In] Int32 _bUse);
	}
}
