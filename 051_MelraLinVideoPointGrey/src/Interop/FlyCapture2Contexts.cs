/*
 * Declares empty classes named after FlyCapture2 C handle types, and the P/Invoke entry points of
 * the FlyCapture2 GUI library. fc2CreateGUIContext writes a new GUI context into an IntPtr. Every
 * other GUI call takes that context as its first argument, and fc2DestroyGUIContext releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Threading;
using MelraLin.Video.PointGrey.Error;
using Timer = System.Threading.Timer;

namespace MelraLin.Video.PointGrey.Interop;

/// <summary>
/// Has no members; only the type name is declared, as with the other empty classes below.
/// </summary>
public class fc2Context
{
}

public class fc2GuiContext
{
}

public class fc2ImageImpl
{
}

public class fc2AVIContext
{
}

public class fc2ImageStatisticsContext
{
}

public class fc2TopologyNodeContext
{
}

public class fc2CallbackHandle
{
}

public class FlyCapture2GUI_C
{
   /// <summary>
   /// Every DllImport in this class names this file, so the runtime loads it by this exact name.
   /// </summary>
   public const string DLL_NAME = "FlyCapture2GUI_C_v140.dll";

   /// <summary>
   /// ExactSpelling makes the runtime look up the entry point by exactly the method name, with no A
   /// or W suffix. Through the ref, native code writes the new context into the caller's variable.
   /// The fc2Error result reports whether it succeeded.
   /// </summary>
   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern fc2Error fc2CreateGUIContext(ref IntPtr pContext);

   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern fc2Error fc2DestroyGUIContext(IntPtr context);

   /// <summary>
   /// The camera context goes across as a raw pointer; nothing is marshalled or pinned for it.
   /// </summary>
   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern unsafe void fc2GUIConnect(IntPtr context, void* cameraContext);

   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern void fc2GUIDisconnect(IntPtr context);

   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern void fc2Disonnect(IntPtr context);

   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern void fc2Show(IntPtr context);

   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern void fc2Hide(IntPtr context);

   /// <summary>
   /// The result comes back as a plain int, because no bool marshalling is declared.
   /// </summary>
   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern int fc2IsVisible(IntPtr context);

   /// <summary>
   /// All three arguments are raw pointers, so the caller must keep their memory fixed for the
   /// length of the call.
   /// </summary>
   [DllImport(DLL_NAME, SetLastError = false, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
   [SuppressUnmanagedCodeSecurity]
   public static extern unsafe void fc2ShowModal(IntPtr context, int* pOkSelected, fc2PGRGuid* guidArray, uint* size);
}
