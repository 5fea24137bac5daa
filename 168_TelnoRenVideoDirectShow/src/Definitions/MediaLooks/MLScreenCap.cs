/*
 * Declares two creatable COM coclasses for MediaLooks screen capture, one per class id, each
 * exposing the same IMLScreenCap members for choosing a source window or rectangle, output size,
 * frame rate, mouse pointer capture, background, aspect ratio and pan-and-zoom. Constructing
 * either class with new makes the runtime create the native COM object from its Guid. Each extern
 * method has no managed body; the runtime dispatches it to the matching method on that object.
 * Most settings come as a setter paired with an Is or Get method that reports the value back
 * through out parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using TelnoRen.Utilities.Interop;
using RECT = TelnoRen.Utilities.Interop.Win32.RECT;

namespace TelnoRen.Video.DirectShow.Definitions.MediaLooks
{
    /// <summary>
    /// The Guid is the class id used at creation. ClassInterfaceType.None means no class interface
    /// is generated, so members are reached through the implemented interfaces, and FCanCreate
    /// marks the coclass as instantiable.
    /// </summary>
    [ComImport(), Guid("10360012-2216-4246-B3AF-5CB99BE58D62"), ClassInterface(ClassInterfaceType.None), 
    TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoMLScreenCapClass : CoMLScreenCap, IMLScreenCap
    {
        /// <summary>
        /// InternalCall with MethodCodeType.Runtime gives the method no IL body; the runtime
        /// supplies the call into the COM object, so each signature must match the interface member
        /// it implements.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void CaptureMousePointer([In] eSC_MouseCapture _eType, [In] int _nMSecBeforeHide);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void EnableBackground([In] bool _bEnable, [In] int _nColor);
        /// <summary>
        /// The value arrives only through the out parameter; the method itself returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetFrameRate(out double _pdblFPS);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetOutputSize(out int _pnWidth, out int _pnHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetPanAndZoom(out int _nMsecTime, out double _pdblMaxScale);
        /// <summary>
        /// _bFromHwnd is an input flag passed alongside the out rectangle; the RECT layout comes
        /// from the shared Win32 interop type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetSourceRect(out RECT _prcSource, [In] bool _bFromHwnd);
        /// <summary>
        /// ComAliasName only records the native type name in metadata; the marshaled type is the
        /// declared int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetSourceWindow([ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] out int _phWnd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsBackgroundEnabled(out bool _pbEnable, out int _pnColor);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsCaptureMousePointer(out eSC_MouseCapture _peType, out int _pnMSecBeforeHide);
        /// <summary>
        /// Two values come back at once, a flag and a double, both through out parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsMaintainAspectRatio(out bool _pbEnable, out double _pdblSetAR);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsOverlappedWindowCapture(out bool _pbCapture);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsTrackActiveWindow(out bool _pbTrack);
        /// <summary>
        /// Takes the flag and the ratio together, matching the pair IsMaintainAspectRatio returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void MaintainAspectRatio([In] bool _bEnable, [In] double _dblSetAR);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void OverlappedWindowCapture([In] bool _bCapture);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetFrameRate([In] double _dblFPS);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetOutputSize([In] int _nWidth, [In] int _nHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetPanAndZoom([In] int _nMsecTime, [In] double _dblMaxScale);
        /// <summary>
        /// The RECT is passed by value as input, so the caller's copy is not changed by the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetSourceRect([In] RECT _rcSource);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetSourceWindow([In, ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] IntPtr _hWnd);
        /// <summary>
        /// The parent window handle is an IntPtr, which matches the pointer size of the running
        /// process.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void ShowPropertiesPage([In] IntPtr _lHWndParent);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void TrackActiveWindow([In] bool _bTrack);
    }

    /// <summary>
    /// Same member set as CoMLScreenCapClass; only the class id and the first base interface
    /// differ, so new here creates a different native coclass.
    /// </summary>
    [ComImport(), Guid("10360013-2216-4246-B3AF-5CB99BE58D62"), ClassInterface(ClassInterfaceType.None), 
    TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CoMLScreenCapFileClass : CoMLScreenCapFile, IMLScreenCap
    {
        /// <summary>
        /// Like every member below, an extern runtime-supplied call that must keep the exact
        /// signature of the interface member it implements.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void CaptureMousePointer([In] eSC_MouseCapture _eType, [In] int _nMSecBeforeHide);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void EnableBackground([In] bool _bEnable, [In] int _nColor);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetFrameRate(out double _pdblFPS);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetOutputSize(out int _pnWidth, out int _pnHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetPanAndZoom(out int _nMsecTime, out double _pdblMaxScale);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetSourceRect(out RECT _prcSource, [In] bool _bFromHwnd);
        /// <summary>
        /// ComAliasName here, as in the other class, does not alter marshaling; the handle comes
        /// back as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void GetSourceWindow([ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] out int _phWnd);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsBackgroundEnabled(out bool _pbEnable, out int _pnColor);
        /// <summary>
        /// Returns the mouse capture type and the millisecond value together through out
        /// parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsCaptureMousePointer(out eSC_MouseCapture _peType, out int _pnMSecBeforeHide);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsMaintainAspectRatio(out bool _pbEnable, out double _pdblSetAR);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsOverlappedWindowCapture(out bool _pbCapture);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void IsTrackActiveWindow(out bool _pbTrack);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void MaintainAspectRatio([In] bool _bEnable, [In] double _dblSetAR);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void OverlappedWindowCapture([In] bool _bCapture);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetFrameRate([In] double _dblFPS);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetOutputSize([In] int _nWidth, [In] int _nHeight);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetPanAndZoom([In] int _nMsecTime, [In] double _dblMaxScale);
        /// <summary>
        /// The rectangle is copied into the call as input; the caller's RECT is left as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetSourceRect([In] RECT _rcSource);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void SetSourceWindow([In, ComAliasName("MLSCREENCAPTURELib.LONG_PTR")] IntPtr _hWnd);
        /// <summary>
        /// Takes the parent window handle as an IntPtr sized to the running process.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void ShowPropertiesPage([In] IntPtr _lHWndParent);
        /// <summary>
        /// Takes a single flag; IsTrackActiveWindow reports it back through an out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public extern virtual void TrackActiveWindow([In] bool _bTrack);
    }
}
