/*
 * Declares the FlyCapture2 C API as P/Invoke entry points bound with the cdecl convention, ANSI
 * strings and exact export names. It also defines two SafeHandle types that create a standard or a
 * GigE context and destroy it when released. Functions that take a context accept those handles,
 * so for the length of each call the marshaller holds a reference that stops the handle from being
 * released and passes the raw pointer. Several functions come as pairs for one export that differ
 * only in how an output pointer is passed, and most return fc2Error codes that callers hand to
 * PointGreyError.ThrowExceptionForError.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using MelraLin.Video.PointGrey.Error;
using Microsoft.Win32.SafeHandles;

namespace MelraLin.Video.PointGrey.Interop;

/// <summary>
/// Callers reach the nested handle types and the externs either through using static or through the
/// class name.
/// </summary>
public class FlyCapture2_C
{
    /// <summary>
    /// Owns a standard context; zero and -1 count as invalid, so ReleaseHandle runs only for a
    /// pointer that fc2CreateContext actually produced.
    /// </summary>
    public sealed class PointGreyContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// base(true) marks the handle as owned, so Dispose or finalization calls ReleaseHandle
        /// once.
        /// </summary>
        public PointGreyContextHandle() : base( true )
        {
            // Starts at zero so that, when creation fails, the SafeHandle never receives a value
            // and stays invalid.
            IntPtr handle = IntPtr.Zero;

            // If ThrowExceptionForError throws, SetHandle is skipped and the exception leaves the
            // constructor; the connectivity service catches it, while VideoStreamerPointGrey lets
            // it propagate.
            PointGreyError.ThrowExceptionForError( FlyCapture2_C.fc2CreateContext( ref handle ) );

            // Stored only after creation succeeded; every context-taking extern below then
            // receives this pointer for each call.
            this.SetHandle( handle );
        }

        /// <summary>
        /// Runs at most once, from Dispose or the finalizer; the runtime reports a false result as
        /// a failed release instead of throwing it.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            // Success means fc2DestroyContext returned FC2_ERROR_OK; any other code counts as a
            // failed release.
            return FlyCapture2_C.fc2DestroyContext( handle ) == fc2Error.FC2_ERROR_OK;
        }
    }

    /// <summary>
    /// Same pattern for a context from fc2CreateGigEContext; externs typed with this handle will
    /// not accept a standard context, so the compiler keeps the two apart.
    /// </summary>
    public sealed class PointGreyGigEContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public PointGreyGigEContextHandle() : base( true )
        {
            IntPtr handle = IntPtr.Zero;

            // A creation failure is handled as in PointGreyContextHandle: no handle is set and the
            // exception propagates to the caller.
            PointGreyError.ThrowExceptionForError( FlyCapture2_C.fc2CreateGigEContext( ref handle ) );

            this.SetHandle( handle );
        }

        protected override bool ReleaseHandle()
        {
            // The release result is compared with FC2_ERROR_OK exactly as for the standard
            // context.
            return FlyCapture2_C.fc2DestroyContext( handle ) == fc2Error.FC2_ERROR_OK;
        }
    }

    /// <summary>
    /// Every import binds to this library name; the runtime loads it on the first call to any
    /// extern, so a missing library shows up as DllNotFoundException at that call, not when the
    /// class loads.
    /// </summary>
    public const string DLL_NAME = "FlyCapture2_C_v140.dll";

    // Context functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2CreateContext( ref IntPtr pContext );

    /// <summary>
    /// ExactSpelling stops the runtime from also trying A- or W-suffixed export names, and
    /// SuppressUnmanagedCodeSecurity skips the security stack walk only on runtimes that enforce
    /// code access security. The ref IntPtr lets native code write the new context into the
    /// caller's local, which PointGreyGigEContextHandle then stores.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2CreateGigEContext( ref IntPtr pContext );

    /// <summary>
    /// Takes a raw IntPtr because it is called from ReleaseHandle, where the SafeHandle is already
    /// closed and could no longer be marshalled as a SafeHandle argument.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2DestroyContext( IntPtr context );

    // Bus functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2FireBusReset( PointGreyContextHandle context, fc2PGRGuid* pGuid );

    /// <summary>
    /// Writes the camera count through the pointer; FindCameras passes the address of a stack local
    /// and then loops over the indices below that count.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetNumOfCameras( PointGreyContextHandle context, uint* pNumCameras );

    /// <summary>
    /// fc2IPAddress is passed by value, so its bytes are copied into the call and only the GUID
    /// comes back through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCameraFromIPAddress( PointGreyContextHandle context,
        fc2IPAddress ipAddress, fc2PGRGuid* pGuid );

    /// <summary>
    /// Index-based GUID lookup; FindCameras uses the same zero-based indexing with the serial
    /// lookup further down.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCameraFromIndex( PointGreyContextHandle context, uint index,
        fc2PGRGuid* pGuid );

    /// <summary>
    /// Resolves a serial to the GUID that fc2Connect needs; GetModelNameForCamera and
    /// CreateVideoSource call it first and stop with an exception when it fails.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCameraFromSerialNumber( PointGreyContextHandle context,
        uint serialNumber, fc2PGRGuid* pGuid );

    /// <summary>
    /// FindCameras calls this once per index to turn enumeration positions into serials, which
    /// become the identifiers in the Devices list.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCameraSerialNumberFromIndex(
        PointGreyContextHandle context, uint index, uint* pSerialNumber );

    /// <summary>
    /// The input GUID also goes by pointer, so the caller needs an addressable local, taken with
    /// &amp; in unsafe code, even though only the interface type is written back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetInterfaceTypeFromGuid(
        PointGreyContextHandle context, fc2PGRGuid* pGuid, fc2InterfaceType* pInterfaceType );

    /// <summary>
    /// Reports its count through a pointer like fc2GetNumOfCameras; fc2GetDeviceFromIndex below is
    /// the lookup that goes with it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetNumOfDevices( PointGreyContextHandle context, uint* pNumDevices );

    /// <summary>
    /// Writes the GUID for the given index into the caller's fc2PGRGuid, so that struct must be a
    /// local or fixed storage whose address stays valid for the call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetDeviceFromIndex( PointGreyContextHandle context, uint index,
        fc2PGRGuid* pGuid );

    /// <summary>
    /// Unlike most lookups here, the GUID is passed by value, so the struct is copied into the call
    /// and needs no address; the read result still returns through pValue.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadPhyRegister( PointGreyContextHandle context, fc2PGRGuid guid,
        uint page, uint port, uint address, uint* pValue );

    /// <summary>
    /// Write counterpart of fc2ReadPhyRegister with the same page, port and address arguments; the
    /// value goes by value, so nothing is written back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2WritePhyRegister( PointGreyContextHandle context, fc2PGRGuid guid,
        uint page, uint port, uint address, uint value );

    /// <summary>
    /// Another by-value GUID; the link information arrives through the uint pointer, which must
    /// address writable memory for the call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetUsbLinkInfo( PointGreyContextHandle context, fc2PGRGuid guid,
        uint* pValue );

    /// <summary>
    /// Same shape as fc2GetUsbLinkInfo: GUID copied in by value, result returned through a uint
    /// pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetUsbPortStatus( PointGreyContextHandle context, fc2PGRGuid guid,
        uint* pValue );

    /// <summary>
    /// Native code writes a topology context through the void**, so the caller declares a void*
    /// local and passes its address.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTopology( PointGreyContextHandle context,
        void** pTopologyNodeContext );

    /// <summary>
    /// Same export as the overload above; ref void* lets the caller pass a void* variable directly
    /// instead of taking its address, and both produce the same native call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTopology( PointGreyContextHandle context,
        ref void* pTopologyNodeContext );

    /// <summary>
    /// Raw variant: the callback is a function pointer the caller already owns, for example from
    /// Marshal.GetFunctionPointerForDelegate, and the registration handle comes back through the
    /// void**.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2RegisterCallback( PointGreyContextHandle context,
        IntPtr enumCallback, fc2BusCallbackType callbackType, void* pParameter, void** pCallbackHandle );

    /// <summary>
    /// The overload the connectivity service uses: the delegate is turned into a native function
    /// pointer for the call, but the marshaller does not keep it alive afterwards, so the caller
    /// has to hold a reference until it unregisters. The handle written through ref IntPtr is the
    /// value fc2UnregisterCallback expects later.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2RegisterCallback( PointGreyContextHandle context,
        fc2BusEventCallback enumCallback, fc2BusCallbackType callbackType, void* pParameter,
        ref IntPtr pCallbackHandle );

    /// <summary>
    /// Takes the IntPtr returned by fc2RegisterCallback; the connectivity service calls it only for
    /// non-zero handles and only while its context is still valid.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2UnregisterCallback( PointGreyContextHandle context, IntPtr callbackHandle );

    /// <summary>
    /// Takes only the context, so it acts on whatever bus state that context currently tracks.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2RescanBus( PointGreyContextHandle context );

    /// <summary>
    /// The MAC and IP structures are all copied by value into the call, so nothing is written back
    /// to the caller.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2ForceIPAddressToCamera( PointGreyContextHandle context, fc2MACAddress macAddress, fc2IPAddress ipAddress,
        fc2IPAddress subnetMask, fc2IPAddress defaultGateway );

    /// <summary>
    /// Takes no context at all, so it can be called before any context handle exists.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2ForceAllIPAddressesAutomatically();

    /// <summary>
    /// Identifies the camera by serial number alone, again without a context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2ForceIPAddressAutomatically( uint serialNumber );

    /// <summary>
    /// The array behind gigECameras must have room for as many fc2CameraInfo entries as the size
    /// passed in, because native code writes into it directly; with arraySize set to 8, the buffer
    /// needs space for 8 structs.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DiscoverGigECameras(
        PointGreyContextHandle context, fc2CameraInfo* gigECameras, uint* arraySize );

    // Camera functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2IsCameraControlable( PointGreyContextHandle context,
        fc2PGRGuid* pGuid, int* pControlable );

    /// <summary>
    /// Binds the context to the camera with that GUID; GetModelNameForCamera and CreateVideoSource
    /// connect here and always disconnect in a finally block afterwards.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2Connect(PointGreyContextHandle context, fc2PGRGuid* guid );

    /// <summary>
    /// Same export as above, picked by the C# compiler when a GigE context is passed; native code
    /// receives the raw pointer either way.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2Connect(PointGreyGigEContextHandle context, fc2PGRGuid* guid );

    /// <summary>
    /// Disconnect for a GigE context; as with fc2Connect, the handle type alone chooses the
    /// overload.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2Disconnect(PointGreyGigEContextHandle context );

    /// <summary>
    /// Called in the finally blocks after each connect; its return value is ignored there, so a
    /// failing disconnect does not replace an exception already in flight.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2Disconnect(PointGreyContextHandle context );

    /// <summary>
    /// Returns a plain int instead of fc2Error, so its result is not meant for
    /// ThrowExceptionForError.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fc2IsConnected(PointGreyContextHandle context );

    /// <summary>
    /// The callback arrives as IntPtr, so the caller must keep alive whatever produced that
    /// pointer; pCallbackData is passed through as an opaque pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetCallback( PointGreyContextHandle context,
        IntPtr pCallbackFn, void* pCallbackData );

    /// <summary>
    /// Takes only the context, so capture starts on whichever camera that context was connected to
    /// with fc2Connect.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2StartCapture(PointGreyContextHandle context );

    /// <summary>
    /// Unlike fc2SetCallback this takes a typed delegate, so the fc2RegisterCallback lifetime rule
    /// applies: the delegate must stay referenced for as long as capture can still invoke it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2StartCaptureCallback( PointGreyContextHandle context,
        fc2ImageEventCallback pCallbackFn, void* pCallbackData );

    /// <summary>
    /// Takes raw context pointers, not SafeHandles: two cameras need an array of two pointers, and
    /// the owning handles must stay alive meanwhile, because nothing here adds a reference to them.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2StartSyncCapture( uint numCameras, void** pContexts );

    /// <summary>
    /// ref void* form of the same export, letting the caller pass the first element of such an
    /// array by reference instead of a pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2StartSyncCapture( uint numCameras, ref void* pContexts );

    /// <summary>
    /// The three arrays run in parallel: entry i of the contexts, the callback pointers and the
    /// data pointers belongs to one camera, and each array must hold numCameras entries.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2StartSyncCaptureCallback( uint numCameras, void** pContexts,
        IntPtr* pCallbackFns, void** pCallbackDataArray );

    /// <summary>
    /// Reference form of the same call; each ref targets element zero of its array, which works
    /// because managed arrays are laid out contiguously.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2StartSyncCaptureCallback( uint numCameras, ref void* pContexts,
        ref IntPtr pCallbackFns, ref void* pCallbackDataArray );

    /// <summary>
    /// fc2Image is exchanged by pointer, so the caller's struct must sit at a fixed address for the
    /// call, such as a stack local or a fixed block.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2RetrieveBuffer(PointGreyContextHandle context, fc2Image* pImage );

    /// <summary>
    /// Takes only the context, mirroring fc2StartCapture.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2StopCapture(PointGreyContextHandle context );

    /// <summary>
    /// Image struct by pointer, as with fc2RetrieveBuffer, plus an event number passed by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2WaitForBufferEvent(PointGreyContextHandle context, fc2Image* pImage,
        uint eventNumber );

    /// <summary>
    /// The byte pointer is passed unchanged and is not pinned by the marshaller, so the caller must
    /// keep that memory in place for as long as the library may use it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetUserBuffers( PointGreyContextHandle context, byte* ppMemBuffers,
        int size, int nNumBuffers );

    /// <summary>
    /// Pairs with fc2SetConfiguration below; both pass fc2Config by pointer, so one struct value
    /// can be read, changed and written back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetConfiguration(PointGreyContextHandle context, fc2Config* config );

    /// <summary>
    /// Setter for fc2Config; it takes a pointer even though the struct is only supplied to native
    /// code.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetConfiguration(PointGreyContextHandle context, fc2Config* config );

    /// <summary>
    /// Fills the caller's fc2CameraInfo; the connectivity service calls it only after fc2Connect
    /// succeeded and then reads modelName and vendorName with Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCameraInfo(PointGreyContextHandle context, fc2CameraInfo* pCameraInfo );

    // Properties
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetPropertyInfo(PointGreyContextHandle context, fc2PropertyInfo* propInfo );

    /// <summary>
    /// Property goes by pointer, so native code reads and fills it in place rather than through a
    /// copy.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetProperty(PointGreyContextHandle context, Property* prop );

    /// <summary>
    /// Setter for the same Property struct, also passed by pointer instead of by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetProperty(PointGreyContextHandle context, Property* prop );

    /// <summary>
    /// Broadcast form taking the same Property pointer as fc2SetProperty, so one prepared struct
    /// serves either call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetPropertyBroadcast(PointGreyContextHandle context, Property* prop );

    // GPIO
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGPIOPinDirection(PointGreyContextHandle context, uint pin, uint* pDirection );

    /// <summary>
    /// The direction is passed by value here, while the getter above returns it through a pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetGPIOPinDirection(PointGreyContextHandle context, uint pin, uint direction );

    /// <summary>
    /// Broadcast form with the same by-value pin and direction as fc2SetGPIOPinDirection.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetGPIOPinDirectionBroadcast(PointGreyContextHandle context, uint pin, uint direction );

    // Trigger mode
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTriggerModeInfo(PointGreyContextHandle context, fc2TriggerModeInfo* triggerModeInfo );

    /// <summary>
    /// Getter and setter share the fc2TriggerMode struct, so a value read here can be handed back
    /// to fc2SetTriggerMode unchanged.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTriggerMode(PointGreyContextHandle context, fc2TriggerMode* triggerMode );

    /// <summary>
    /// Setter for fc2TriggerMode, taking the struct by pointer like its getter.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetTriggerMode(PointGreyContextHandle context, fc2TriggerMode* triggerMode );

    /// <summary>
    /// Broadcast form with the same fc2TriggerMode pointer as fc2SetTriggerMode.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetTriggerModeBroadcast(PointGreyContextHandle context, fc2TriggerMode* triggerMode );

    /// <summary>
    /// Takes only the context, so the software trigger goes to the camera that context is connected
    /// to.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2FireSoftwareTrigger(PointGreyContextHandle context );

    /// <summary>
    /// Broadcast form, again with no argument beyond the context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2FireSoftwareTriggerBroadcast(PointGreyContextHandle context );

    // Trigger delay
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTriggerDelayInfo(PointGreyContextHandle context, fc2PropertyInfo* triggerDelayInfo );

    /// <summary>
    /// Trigger delay uses Property, the same struct as fc2GetProperty, so the same layout applies
    /// to both.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetTriggerDelay(PointGreyContextHandle context, Property* triggerDelay );

    /// <summary>
    /// Setter for the trigger delay Property, passed by pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetTriggerDelay(PointGreyContextHandle context, Property* triggerDelay );

    /// <summary>
    /// Broadcast form with the same Property pointer as fc2SetTriggerDelay.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetTriggerDelayBroadcast(PointGreyContextHandle context, Property* triggerDelay );

    // Strobe control
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetStrobeInfo(PointGreyContextHandle context, fc2StrobeInfo* strobeInfo );

    /// <summary>
    /// Strobe settings travel as fc2StrobeControl by pointer in both the get and set direction.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetStrobe(PointGreyContextHandle context, fc2StrobeControl* strobeControl );

    /// <summary>
    /// Setter for fc2StrobeControl; a struct read through fc2GetStrobe can be changed and passed
    /// back here.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetStrobe(PointGreyContextHandle context, fc2StrobeControl* strobeControl );

    /// <summary>
    /// Broadcast form with the same fc2StrobeControl pointer as fc2SetStrobe.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetStrobeBroadcast(PointGreyContextHandle context, fc2StrobeControl* strobeControl );

    // LUT
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetLUTInfo(PointGreyContextHandle context, fc2LUTData* pData );

    /// <summary>
    /// Two int outputs written through pointers, one per capability, and the caller must supply
    /// both addresses.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetLUTBankInfo( PointGreyContextHandle context, uint bank,
        int* pReadSupported, int* pWriteSupported );

    /// <summary>
    /// The active bank number comes back through the uint pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetActiveLUTBank( PointGreyContextHandle context, uint* pActiveBank );

    /// <summary>
    /// The bank number goes in by value, matching the value read by fc2GetActiveLUTBank.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetActiveLUTBank( PointGreyContextHandle context, uint activeBank );

    /// <summary>
    /// on is declared as int, so no bool conversion takes place and 0 and 1 reach native code
    /// exactly as written.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2EnableLUT( PointGreyContextHandle context, int on );

    /// <summary>
    /// sizeEntries tells native code how many uint values pEntries holds; a 1024-entry table needs
    /// 4096 bytes behind the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetLUTChannel( PointGreyContextHandle context, uint bank, uint channel,
        uint sizeEntries, uint* pEntries );

    /// <summary>
    /// Setter with the same bank, channel, size and buffer arguments as fc2GetLUTChannel.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetLUTChannel( PointGreyContextHandle context, uint bank, uint channel,
        uint sizeEntries, uint* pEntries );

    // Memory channel
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetMemoryChannel(PointGreyContextHandle context, uint* pCurrentChannel );

    /// <summary>
    /// The channel number goes in by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SaveToMemoryChannel(PointGreyContextHandle context, uint channel );

    /// <summary>
    /// Restores from a channel given by value, the counterpart of fc2SaveToMemoryChannel.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2RestoreFromMemoryChannel(PointGreyContextHandle context, uint channel );

    /// <summary>
    /// The channel count comes back through the uint pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetMemoryChannelInfo(PointGreyContextHandle context, uint* pNumChannels );

    // Embedded image info and register interface
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2GetEmbeddedImageInfo(PointGreyContextHandle context, ref fc2EmbeddedImageInfo pInfo );

    /// <summary>
    /// ref passes the caller's struct by address; a blittable struct is pinned in place, otherwise
    /// the marshaller copies it in and back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetEmbeddedImageInfo(PointGreyContextHandle context, ref fc2EmbeddedImageInfo pInfo );

    /// <summary>
    /// Register address and value both go by value, so only the error code comes back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2WriteRegister(PointGreyContextHandle context, uint address, uint value );

    /// <summary>
    /// Pointer form of the register read; the overload below returns the same value through out
    /// uint.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadRegister(PointGreyContextHandle context, uint address, uint* pValue );

    /// <summary>
    /// Same export as the uint* overload; out uint lets callers read a register without unsafe code
    /// at the call site.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2ReadRegister(PointGreyContextHandle context, uint address, out uint pValue );

    /// <summary>
    /// Broadcast write with the same by-value address and value as fc2WriteRegister.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2WriteRegisterBroadcast(PointGreyContextHandle context, uint address, uint value );

    /// <summary>
    /// The address is split into a 16-bit high part and a 32-bit low part, and the block is written
    /// from pBuffer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2WriteRegisterBlock( PointGreyContextHandle context, ushort addressHigh, uint addressLow,
        uint* pBuffer, uint length );

    /// <summary>
    /// Read counterpart: pBuffer must have room for the requested length, because native code
    /// writes straight into it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadRegisterBlock( PointGreyContextHandle context, ushort addressHigh, uint addressLow,
        uint* pBuffer, uint length );

    /// <summary>
    /// Returns a raw ANSI char pointer; a string return type would make the marshaller free the
    /// native buffer with CoTaskMemFree, while sbyte* leaves it alone. Convert it with new
    /// string(sbyte*) or Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* fc2GetRegisterString( uint registerVal );

    // Timestamps
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetCycleTime(PointGreyContextHandle context, fc2TimeStamp* pTimeStamp );

    // Statistics functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetStats(PointGreyContextHandle context, fc2CameraStats* pCameraStats );

    /// <summary>
    /// The managed method is named ResetStats, so EntryPoint supplies the export name, and with
    /// ExactSpelling that export must be spelled exactly fc2ResetStats.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, EntryPoint = "fc2ResetStats", CallingConvention = CallingConvention.Cdecl,
                CharSet = CharSet.Ansi, ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error ResetStats();

    // Events
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2RegisterEvent(PointGreyContextHandle context, fc2EventOptions* pOpts );

    /// <summary>
    /// Deregistration takes the same fc2EventOptions pointer shape as registration.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DeregisterEvent(PointGreyContextHandle context, fc2EventOptions* pOpts );

    /// <summary>
    /// Registers for all events in one call, using the same fc2EventOptions pointer as
    /// fc2RegisterEvent.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2RegisterAllEvents( PointGreyContextHandle context, fc2EventOptions* pOpts );

    /// <summary>
    /// Takes only the context; no options struct is involved.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2DeregisterAllEvents(PointGreyContextHandle context );

    // Frame Rate/Video Mode functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetVideoModeAndFrameRateInfo(PointGreyContextHandle context, fc2VideoMode videoMode,
        fc2FrameRate frameRate, int* pSupported );

    /// <summary>
    /// Both outputs are written through pointers, while the info call above takes mode and rate by
    /// value and answers through pSupported.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetVideoModeAndFrameRate(PointGreyContextHandle context, fc2VideoMode* videoMode,
        fc2FrameRate* frameRate );

    /// <summary>
    /// Takes mode and frame rate by value, the same pair fc2GetVideoModeAndFrameRate writes out.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetVideoModeAndFrameRate(PointGreyContextHandle context, fc2VideoMode videoMode,
        fc2FrameRate frameRate );

    // Format 7 functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetFormat7Info(PointGreyContextHandle context, fc2Format7Info* info, int* pSupported );

    /// <summary>
    /// Three pointers: the settings struct going in, and an int flag and packet info coming back.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ValidateFormat7Settings(PointGreyContextHandle context, fc2Format7ImageSettings* imageSettings,
        int* settingsAreValid, fc2Format7PacketInfo* packetInfo );

    /// <summary>
    /// Returns settings, packet size and a float percentage through three pointers in one call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetFormat7Configuration(PointGreyContextHandle context, fc2Format7ImageSettings* imageSettings,
        uint* packetSize, float* percentage );

    /// <summary>
    /// Takes an explicit packet size by value, while fc2SetFormat7Configuration below takes a float
    /// percentage instead.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetFormat7ConfigurationPacket(PointGreyContextHandle context, fc2Format7ImageSettings* imageSettings,
        uint packetSize );

    /// <summary>
    /// Same settings pointer as the packet-size setter, but sized by a percentage value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetFormat7Configuration(PointGreyContextHandle context, fc2Format7ImageSettings* imageSettings,
        float percentSpeed );

    // Register functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2WriteGVCPRegister(PointGreyGigEContextHandle context, uint address, uint value );

    /// <summary>
    /// This broadcast write takes a standard context while fc2WriteGVCPRegister above takes a GigE
    /// one, so the compiler accepts only the matching handle type for each.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2WriteGVCPRegisterBroadcast(PointGreyContextHandle context, uint address, uint value );

    /// <summary>
    /// Standard context here as well; the register value comes back through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadGVCPRegister(PointGreyContextHandle context, uint address, uint* pValue );

    /// <summary>
    /// Writes length uint values from pBuffer, so the buffer must hold at least that many entries.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2WriteGVCPRegisterBlock(PointGreyContextHandle context, uint address, uint* pBuffer,
        uint length );

    /// <summary>
    /// Block read typed with the GigE handle, so a standard context will not compile here.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadGVCPRegisterBlock(PointGreyGigEContextHandle context, uint address, uint* pBuffer,
        uint length );

    // Memory functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2WriteGVCPMemory(PointGreyContextHandle context, uint address, byte* pBuffer, uint length );

    /// <summary>
    /// Byte-level memory read: pBuffer must hold length bytes, since the library writes into it
    /// directly.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ReadGVCPMemory(PointGreyContextHandle context, uint address, byte* pBuffer, uint length );

    // GigE specific functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEProperty(PointGreyGigEContextHandle context, fc2GigEProperty* pGigEProp );

    /// <summary>
    /// GigE property set by pointer; the GigE handle type restricts it to contexts made by
    /// fc2CreateGigEContext.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetGigEProperty(PointGreyGigEContextHandle context, fc2GigEProperty* pGigEProp );

    /// <summary>
    /// The packet size is written back through the uint pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DiscoverGigEPacketSize(PointGreyGigEContextHandle context, uint* packetSize );

    /// <summary>
    /// fc2Mode goes in by value and the answer comes back as an int through isSupported.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2QueryGigEImagingMode( PointGreyGigEContextHandle context, fc2Mode mode,
        int* isSupported );

    /// <summary>
    /// Reads the current mode through a pointer, the counterpart of the by-value setter below.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEImagingMode(PointGreyGigEContextHandle context, fc2Mode* mode );

    /// <summary>
    /// The mode goes in by value on a GigE context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetGigEImagingMode(PointGreyGigEContextHandle context, fc2Mode mode );

    /// <summary>
    /// Info, get and set for image settings all take GigE contexts and pass their structs by
    /// pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEImageSettingsInfo(
        PointGreyGigEContextHandle context, fc2GigEImageSettingsInfo* pInfo );

    /// <summary>
    /// Reads fc2GigEImageSettings in place through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEImageSettings(
        PointGreyGigEContextHandle context, fc2GigEImageSettings* pImageSettings );

    /// <summary>
    /// Writes fc2GigEImageSettings, so a struct read by the getter above can be adjusted and passed
    /// here.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetGigEImageSettings(
        PointGreyGigEContextHandle context, fc2GigEImageSettings* pImageSettings );

    // Image Binning functions
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEImageBinningSettings(
        PointGreyGigEContextHandle context, uint* horzBinnningValue, uint* vertBinnningValue );

    /// <summary>
    /// The setter takes both binning values by value, while the getter above writes them through
    /// two pointers.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetGigEImageBinningSettings(
        PointGreyGigEContextHandle context, uint horzBinnningValue, uint vertBinnningValue );

    // StreamChannel
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetNumStreamChannels(
        PointGreyContextHandle context, uint* numChannels );

    /// <summary>
    /// channel selects which stream channel struct is read; get and set share fc2GigEStreamChannel.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEStreamChannelInfo(
        PointGreyGigEContextHandle context, uint channel, fc2GigEStreamChannel* pChannel );

    /// <summary>
    /// Writes the fc2GigEStreamChannel for the chosen channel number.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetGigEStreamChannelInfo(
        PointGreyGigEContextHandle context, uint channel, fc2GigEStreamChannel* pChannel );

    // GigEConfig
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetGigEConfig( PointGreyGigEContextHandle context,
        fc2GigEConfig* pConfig );

    /// <summary>
    /// Config struct by pointer, on a GigE context only.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetGigEConfig( PointGreyGigEContextHandle context,
        fc2GigEConfig* pConfig );

    // FlyCapture2Image functions

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetDefaultColorProcessing( fc2ColorProcessingAlgorithm defaultMethod );

    /// <summary>
    /// Reads the default color processing into the caller's variable; like the setter above it
    /// takes no context, so it is not tied to one camera.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetDefaultColorProcessing(
        fc2ColorProcessingAlgorithm* pDefaultMethod );

    /// <summary>
    /// Takes the pixel format by value and no context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2SetDefaultOutputFormat( fc2PixelFormat format );

    /// <summary>
    /// Reads the default output format through the pointer, again without a context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetDefaultOutputFormat(
        fc2PixelFormat* pFormat );

    /// <summary>
    /// Maps a pixel format to a bit count, needing neither a context nor an image.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DetermineBitsPerPixel(
        fc2PixelFormat format, uint* pBitsPerPixel );

    /// <summary>
    /// Works on a caller-owned fc2Image with no context involved, so images exist independently of
    /// cameras.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateImage( fc2Image* pImage );

    /// <summary>
    /// No SafeHandle wraps fc2Image, so this call is never made automatically and the caller has to
    /// make it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DestroyImage( fc2Image* image );

    /// <summary>
    /// Sets rows, columns, stride and the pixel and Bayer formats in one call, all by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetImageDimensions( fc2Image* pImage, uint rows, uint cols,
        uint stride, fc2PixelFormat pixelFormat, fc2BayerTileFormat bayerFormat );

    /// <summary>
    /// Five output pointers receive the same five values fc2SetImageDimensions takes, and each must
    /// be a valid address.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageDimensions( fc2Image* pImage, uint* pRows,
        uint* pCols,
        uint* pStride, fc2PixelFormat* pPixelFormat, fc2BayerTileFormat* pBayerFormat );

    /// <summary>
    /// The algorithm goes in by value on the given image.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetImageColorProcessing(fc2Image* pImage, fc2ColorProcessingAlgorithm colorProc );

    /// <summary>
    /// Reads the image's algorithm back through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageColorProcessing(fc2Image* pImage, fc2ColorProcessingAlgorithm* pColorProc );

    /// <summary>
    /// The caller's byte buffer and its size in bytes are passed; the marshaller neither copies nor
    /// pins what pData points at.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetImageData(fc2Image* pImage, byte* pData, uint dataSize );

    /// <summary>
    /// Only a pointer value comes back through the byte**; the pixel bytes themselves are not
    /// copied into managed memory.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageData( fc2Image* pImage, byte** ppData );

    /// <summary>
    /// ref byte* form of the same export, for a byte* local passed without taking its address.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageData( fc2Image* pImage, ref byte* ppData );

    /// <summary>
    /// Metadata is written into the caller's fc2ImageMetadata struct through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageMetadata( fc2Image* pImage,
        fc2ImageMetadata* pImageMetaData );

    /// <summary>
    /// Returns fc2TimeStamp by value instead of an error code, so there is nothing to pass to
    /// ThrowExceptionForError.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2TimeStamp fc2GetImageTimeStamp( fc2Image* pImage );

    /// <summary>
    /// pFilename is converted to a null-terminated ANSI string for the call, so characters the
    /// current ANSI code page lacks are not kept.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SaveImage(fc2Image* pImage, string pFilename, fc2ImageFileFormat format );

    /// <summary>
    /// pOption is a void*, so nothing checks that it matches the chosen format; the caller has to
    /// pass the matching options struct.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SaveImageWithOption(fc2Image* pImage, string pFilename, fc2ImageFileFormat format,
        void* pOption );

    /// <summary>
    /// Source and destination are separate fc2Image pointers.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ConvertImage(fc2Image* pImageIn, fc2Image* pImageOut );

    /// <summary>
    /// Takes the target pixel format explicitly, unlike fc2ConvertImage.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ConvertImageTo(fc2PixelFormat format, fc2Image* pImageIn, fc2Image* pImageOut );

    /// <summary>
    /// The statistics context goes through void**, so the caller passes the address of its void*
    /// variable.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CalculateImageStatistics(fc2Image* pImage, void** pImageStatisticsContext );

    /// <summary>
    /// ref void* form of the same export, for a void* variable passed directly.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CalculateImageStatistics( fc2Image* pImage,
        ref void* pImageStatisticsContext );

    /// <summary>
    /// Creates an opaque statistics context through the void**; it is a raw pointer, not a
    /// SafeHandle, so the caller keeps it and later passes it to fc2DestroyImageStatistics.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateImageStatistics( void** pImageStatisticsContext );

    /// <summary>
    /// ref void* form of the creation call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateImageStatistics( ref void* pImageStatisticsContext );

    /// <summary>
    /// Takes the context pointer itself, not its address.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DestroyImageStatistics(void* imageStatisticsContext );

    /// <summary>
    /// Like the functions below, it acts on the context pointer passed by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ImageStatisticsEnableAll(void* imageStatisticsContext );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ImageStatisticsDisableAll(void* imageStatisticsContext );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ImageStatisticsEnableGreyOnly(void* imageStatisticsContext );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ImageStatisticsEnableRGBOnly(void* imageStatisticsContext );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2ImageStatisticsEnableHSLOnly(void* imageStatisticsContext );

    /// <summary>
    /// pEnabled receives a C int, so compare it with zero instead of expecting a bool.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelStatus( void* imageStatisticsContext,
        fc2StatisticsChannel channel,
        int* pEnabled );

    /// <summary>
    /// enabled goes in as an int, for the same reason as the getter above.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2SetChannelStatus( void* imageStatisticsContext,
        fc2StatisticsChannel channel, int enabled );

    /// <summary>
    /// Minimum and maximum come back through two separate pointers.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelRange( void* imageStatisticsContext,
        fc2StatisticsChannel channel,
        uint* pMin, uint* pMax );

    /// <summary>
    /// Pixel value bounds come back through two pointers, just as the range does above.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelPixelValueRange(
        void* imageStatisticsContext, fc2StatisticsChannel channel,
        uint* pPixelValueMin, uint* pPixelValueMax );

    /// <summary>
    /// The pixel value count is written through one uint pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelNumPixelValues(
        void* imageStatisticsContext, fc2StatisticsChannel channel,
        uint* pNumPixelValues );

    /// <summary>
    /// The mean comes back as a float through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelMean( void* imageStatisticsContext,
        fc2StatisticsChannel channel,
        float* pPixelValueMean );

    /// <summary>
    /// The histogram arrives as a pointer to int values held in native memory, not as a managed
    /// array.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelHistogram( void* imageStatisticsContext,
        fc2StatisticsChannel channel, int** ppHistogram );

    /// <summary>
    /// ref int* form of the same export.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetChannelHistogram( void* imageStatisticsContext,
        fc2StatisticsChannel channel, ref int* ppHistogram );

    /// <summary>
    /// Reads all figures for one channel in a single call, each through its own pointer; the last
    /// one receives the histogram pointer as in fc2GetChannelHistogram.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageStatistics(void* imageStatisticsContext,
        fc2StatisticsChannel channel,
        uint* pRangeMin, uint* pRangeMax,
        uint* pPixelValueMin, uint* pPixelValueMax,
        uint* pNumPixelValues,
        float* pPixelValueMean, int** ppHistogram );

    /// <summary>
    /// Same export with ref int* for the histogram, while the other outputs stay as pointers.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetImageStatistics(void* imageStatisticsContext,
        fc2StatisticsChannel channel,
        uint* pRangeMin, uint* pRangeMax,
        uint* pPixelValueMin, uint* pPixelValueMax,
        uint* pNumPixelValues,
        float* pPixelValueMean, ref int* ppHistogram );


    /// <summary>
    /// Writes an opaque writer context through void**; like the statistics context, it is a raw
    /// pointer that nothing releases automatically.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateAVI( void** pAVIContext );

    /// <summary>
    /// ref void* form of the writer creation call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateAVI( ref void* pAVIContext );

    /// <summary>
    /// pFileName is marshalled as ANSI and the option struct goes by pointer; the MJPG and H264
    /// variants below differ only in the option struct type.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2AVIOpen(void* AVIContext, string pFileName, fc2AVIOption* pOption );

    /// <summary>
    /// Same writer context and file name as fc2AVIOpen, with an fc2MJPGOption pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2MJPGOpen(void* AVIContext, string pFileName, fc2MJPGOption* pOption );

    /// <summary>
    /// Same writer context and file name as fc2AVIOpen, with an fc2H264Option pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2H264Open(void* AVIContext, string pFileName, fc2H264Option* pOption );

    /// <summary>
    /// Takes the writer context and an fc2Image pointer for the frame to append.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2AVIAppend(void* AVIContext, fc2Image* pImage );

    /// <summary>
    /// The size limit goes in by value on the writer context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2AVISetMaximumSize(void* AVIContext, uint size );

    /// <summary>
    /// Close and destroy are separate calls on the same context pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2AVIClose(void* AVIContext );

    /// <summary>
    /// Takes the same raw writer context pointer as the calls above.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DestroyAVI(void* AVIContext );

    // Topology node API
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateTopologyNode( void** pTopologyNodeContext );

    /// <summary>
    /// ref void* form for creating a topology node.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CreateTopologyNode( ref void* pTopologyNodeContext );

    /// <summary>
    /// Each node getter takes the node context pointer itself and writes its result through a typed
    /// pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetGuid(void* TopologyNodeContext, fc2PGRGuid* pGuid );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetDeviceId(void* TopologyNodeContext, int* pID );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetNodeType(void* TopologyNodeContext,
        fc2NodeType* pNodeType );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetInterfaceType(void* TopologyNodeContext,
        fc2InterfaceType* pInterfaceType );

    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetNumChildren(void* TopologyNodeContext,
        uint* pNumChildNodes );

    /// <summary>
    /// Writes the child node context through void**, selected by position.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetChild( void* TopologyNodeContext, uint position,
        void** pChildTopologyNodeContext );

    /// <summary>
    /// ref void* form of the child lookup.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetChild( void* TopologyNodeContext, uint position,
        ref void* pChildTopologyNodeContext );

    /// <summary>
    /// Both the parent and the child go in as raw context pointers.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeAddChild( void* TopologyNodeContext,
        void* TopologyNodeChildContext );

    /// <summary>
    /// The port count comes back through the pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetNumPorts(void* TopologyNodeContext,
        uint* pNumPorts );

    /// <summary>
    /// Port type lookup by position, written through an fc2PortType pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeGetPortType(void* TopologyNodeContext,
        uint position, fc2PortType* pPortType );

    /// <summary>
    /// The port type goes in by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2TopologyNodeAddPortType( void* TopologyNodeContext,
        fc2PortType portType );

    /// <summary>
    /// Returns an int instead of fc2Error and takes the GUID by value.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fc2TopologyNodeAssignGuidToNode(
        void* TopologyNodeContext, fc2PGRGuid guid, int deviceId );

    /// <summary>
    /// Adds a node type after the same GUID and device id as fc2TopologyNodeAssignGuidToNode.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int fc2TopologyNodeAssignGuidToNodeEx(
        void* TopologyNodeContext, fc2PGRGuid guid, int deviceId, fc2NodeType nodeType );

    /// <summary>
    /// Takes the node context pointer created earlier.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2DestroyTopologyNode(void* TopologyNodeContext );

    /// <summary>
    /// Needs no context, only a GUID pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2CheckDriver( fc2PGRGuid* pGuid );

    /// <summary>
    /// StringBuilder marshals as an ANSI buffer sized by its Capacity and is copied back after the
    /// call, so set the capacity before calling; deviceNameLength passes its size in by pointer.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetDriverDeviceName( fc2PGRGuid* pGuid,
        System.Text.StringBuilder pDeviceName,
        uint* deviceNameLength );

    /// <summary>
    /// System info struct by pointer, without a context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetSystemInfo( fc2SystemInfo* pSystemInfo );

    /// <summary>
    /// Library version struct by pointer, without a context.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2GetLibraryVersion( fc2Version* pVersion );

    /// <summary>
    /// The string is marshalled as ANSI for this call only, and no context is needed.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2LaunchBrowser( string pAddress );

    /// <summary>
    /// Same ANSI string marshalling as fc2LaunchBrowser.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2LaunchHelp( string pFileName );

    /// <summary>
    /// Same ANSI string marshalling; the command string is released after the call.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern fc2Error fc2LaunchCommand( string pCommand );

    /// <summary>
    /// pCallback is a raw function pointer, so whatever produced it must stay alive for as long as
    /// the library may call it.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe fc2Error fc2LaunchCommandAsync( string pCommand, IntPtr pCallback,
        void* pUserData );

    /// <summary>
    /// Returns a native ANSI description as sbyte*, read by the caller without freeing it, as with
    /// fc2GetRegisterString.
    /// </summary>
    [DllImport( FlyCapture2_C.DLL_NAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
                ExactSpelling = true )]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* fc2ErrorToDescription( fc2Error error );
}
