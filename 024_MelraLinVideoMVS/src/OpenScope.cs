/*
 * Opens an MVS camera for exclusive use and keeps it open until disposal, exposing its GenApi
 * description, frame rates, packet size and pixel format. The constructor logs the device, may
 * offer to reassign a GigE camera's IP address (which ends the open with an exception), then runs
 * OpenExclusive. OpenExclusive opens the device and calls CompleteOpen, which registers a
 * disconnect callback, reads the GenICam XML, builds the description and cache, and applies
 * settings. If any of those steps throws, the callback is unregistered and the device closed
 * before the exception is rethrown. Dispose(true) repeats that same release on an opened camera.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security;
using GalaSoft.MvvmLight.Messaging;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.GenApi;
using MotionCatalyst.Logging;
using MvCamCtrl.NET;
using TelnoRen.Model.Interfaces.Messages;
using Vanara.InteropServices;
using Vanara.PInvoke;

namespace MelraLin.Video.MVS;

public sealed class OpenScope : ICameraOpenScope, IDisposable
{
    private readonly MyCamera _camera;


    private readonly Connectivity _connectivityService;
    private readonly MyCamera.MV_CC_DEVICE_INFO _deviceInfo;
    private bool _isDisposed;
    /// <summary>
    /// Kept in a field so the delegate passed to the native library stays reachable while it is
    /// registered.
    /// </summary>
    private MyCamera.cbExceptiondelegate? _exceptionCallBack;
    /// <summary>
    /// Null until GetCachedOptimalPacketSize first queries the camera.
    /// </summary>
    private int? _optimalPacketSize;

    public OpenScope(MyCamera camera, MyCamera.MV_CC_DEVICE_INFO deviceInfo, VideoSourceMVS videoSource, Configurator configurator, Connectivity connectivityService)
    {
        VideoSource = videoSource;
        _camera = camera;
        _deviceInfo = deviceInfo;
        _connectivityService = connectivityService;

        // Only GigE and USB3 descriptions are logged; any other transport type matches no case and
        // is opened without a log line.
        switch (Connectivity.ToDeviceInfo(deviceInfo))
        {
            case Connectivity.DeviceInfoGIGE gige:
                Log.Video.Debug($"Opening device {gige.stGigEDeviceInfo.chModelName} fw: {gige.stGigEDeviceInfo.chDeviceVersion}");
                break;
            case Connectivity.DeviceInfoUSB3 usb:
                Log.Video.Debug($"Opening device {usb.stUSB3DeviceInfo.chModelName} fw: {usb.stUSB3DeviceInfo.chDeviceVersion}");
                break;
        }

        // A GigE camera not accessible even in monitor mode gets the IP reassignment offer; if the
        // user accepts, OverrideGigEDeviceIP throws and OpenExclusive is never reached.
        if (deviceInfo.nTLayerType == MyCamera.MV_GIGE_DEVICE && !MyCamera.MV_CC_IsDeviceAccessible_NET(ref deviceInfo, MyCamera.MV_ACCESS_Monitor))
            OverrideGigEDeviceIP(deviceInfo);

        // The last two delegates are the cleanup OpenExclusive runs when CompleteOpen fails,
        // unregistering before closing.
        OpenExclusive(
            () => _camera.MV_CC_OpenDevice_NET(MyCamera.MV_ACCESS_Exclusive, 0),
            () => CompleteOpen(configurator),
            () => _camera.MV_CC_RegisterExceptionCallBack_NET(null, IntPtr.Zero),
            () => _camera.MV_CC_CloseDevice_NET());
    }

    internal static void OpenExclusive(Func<int> openDevice, Action completeOpen, Action unregisterExceptionCallback,
        Func<int> closeDevice)
    {
        // A failed open throws here before any cleanup, since nothing has been acquired yet.
        VideoExceptionMVS.ThrowIfError(openDevice(), "MV_CC_OpenDevice_NET");
        try
        {
            completeOpen();
        }
        catch
        {
            try
            {
                // The close runs in a finally, so the device is closed even when unregistering
                // throws; either cleanup error is only logged.
                try { unregisterExceptionCallback(); }
                finally { VideoExceptionMVS.ThrowIfError(closeDevice(), "MV_CC_CloseDevice_NET"); }
            }
            catch (Exception cleanup) { WarnWithoutThrowing("Failed to release the camera after a failed open", cleanup); }
            // The bare rethrow keeps the original CompleteOpen exception and its stack, not any
            // cleanup error.
            throw;
        }
    }

    private static void WarnWithoutThrowing(string message, Exception exception)
    {
        // A logger failure is swallowed so it cannot replace the exception already being rethrown.
        try { Log.Video.Warn(exception, message); }
        catch (Exception) { /* logging is best-effort during cleanup */ }
    }

    private unsafe void CompleteOpen(Configurator configurator)
    {
        // Assigned to the field before registering so the registered delegate is the one kept
        // alive.
        _exceptionCallBack = ExceptionCallBack;
        VideoExceptionMVS.ThrowIfError(_camera.MV_CC_RegisterExceptionCallBack_NET(_exceptionCallBack, IntPtr.Zero),
            "MV_CC_RegisterExceptionCallBack_NET");

        uint genApiDescriptionLen = 0;
        // Called with a null buffer and size 0 only to learn the required length in
        // genApiDescriptionLen; its return code is ignored.
        _camera.MV_XML_GetGenICamXML_NET(0, 0, ref genApiDescriptionLen);
        // The zero-filled native buffer is owned by the handle and freed when the method leaves
        // this scope.
        using var genApiDescriptionMemHandle = new Vanara.InteropServices.SafeLocalHandle(
            Kernel32.LocalAlloc(
                Kernel32.LMEM.LMEM_ZEROINIT,
               genApiDescriptionLen),
            genApiDescriptionLen,
           true
        );

        VideoExceptionMVS.ThrowIfError(_camera.MV_XML_GetGenICamXML_NET(
            genApiDescriptionMemHandle,
            genApiDescriptionLen,
            ref genApiDescriptionLen), "MV_XML_GetGenICamXML_NET");

        // The bytes are copied into a managed array by ToArray before the handle frees the native
        // buffer.
        var span = new ReadOnlySpan<byte>(genApiDescriptionMemHandle.DangerousGetHandle().ToPointer(), (int)genApiDescriptionLen);
        GenApiDescription = GenApiDescriptionFactory.DeserializeCached(span.ToArray());
        GenApiTypeInvalidationCache = new GenApiTypeInvalidationCache(GenApiDescription);
        try
        {
            // User settings are loaded before gamma defaults; a failure is logged and rethrown so
            // OpenExclusive releases the camera.
            configurator.LoadUserSettings(this);
            configurator.ApplyGammaDefaults(this);
        }
        catch (Exception e)
        {
            Log.Video.Error(e, "Failed to load settings");
            throw;
        }
    }

    private void ExceptionCallBack(uint nmsgType, nint puser)
    {
        // Only disconnect notifications are forwarded; every other message type is ignored.
        if(nmsgType == MyCamera.MV_EXCEPTION_DEV_DISCONNECT)
            _connectivityService.NotifyDeviceDisconnected(VideoSource);
    }

    public MyCamera.MV_CC_DEVICE_INFO DeviceInfo => _deviceInfo;

    /// <summary>
    ///     Resolves a GigE device's current and NAT-exported addresses.
    ///     Each IPv4 address is packed with its first octet in the most
    ///     significant byte.
    /// </summary>
    [SuppressMessage("Globalization", "CA1861:Avoid constant arrays as arguments", Justification = "Less constrained runtime ajustments")]
    internal static (IPAddress CurrentIp, IPAddress IpNatExport) GigEAddresses(MyCamera.MV_GIGE_DEVICE_INFO gigE)
        => (AddressFromFirstOctetHigh(gigE.nCurrentIp), AddressFromFirstOctetHigh(gigE.nNetExport));

    /// <summary>
    ///     The address with its first octet in the most significant byte.
    /// </summary>
    private static IPAddress AddressFromFirstOctetHigh(uint packed)
        => new([(byte)(packed >> 24), (byte)(packed >> 16), (byte)(packed >> 8), (byte)packed]);

    /// <summary>
    ///     Tells a GigE Vision camera a new IP address. The camera drops off
    ///     the network, so the current open then fails and the caller
    ///     reconnects when the camera returns.
    /// </summary>
    private void OverrideGigEDeviceIP(MyCamera.MV_CC_DEVICE_INFO deviceInfo)
    {
        var gigE = Connectivity.BytesToStruct<MyCamera.MV_GIGE_DEVICE_INFO>(deviceInfo.SpecialInfo.stGigEInfo);
        // Both addresses are unpacked with the first octet in the high byte, so a packed
        // 0xC0A80164 becomes 192.168.1.100.
        var (currentIp, ipNatExport) = GigEAddresses(gigE);

        var message = new TelnoRenQuestionDialogMessage("Failed to connect to camera", "The address configuration of the camera is invalid, do you want to try to automatically configure the camera?\nPressing Yes will cause the camera to disappear from the system.\nIt may take a few seconds before it reappears.", MessageBoxButton.YesNo, true);
        Messenger.Default.Send(message);
        // Any answer other than Yes returns, and the constructor goes on to try the open normally.
        if (message.Result != MessageBoxResult.Yes)
            return;

        Log.Video.Warn($"Failed to open camera ({currentIp}), trying to auto configure IP");

        var bytes = ipNatExport.GetAddressBytes();
        bytes[3] = (byte)Random.Shared.Next(2, 255);
        var forced = new IPAddress(bytes);
        var subnetMask = IPAddress.Parse("255.255.255.0");
        // The gateway is the NAT-exported address itself, on the same /24 as the forced address.
        var gateway = ipNatExport;
        Log.Video.Info($"Attempting to override device ip config to {forced} {subnetMask} {gateway}");

        // ReadUInt32BigEndian packs each address with its first octet in the high byte, the same
        // layout AddressFromFirstOctetHigh unpacks.
        VideoExceptionMVS.ThrowIfError(_camera.MV_GIGE_ForceIpEx_NET(BinaryPrimitives.ReadUInt32BigEndian(forced.GetAddressBytes()), BinaryPrimitives.ReadUInt32BigEndian(subnetMask.GetAddressBytes()), BinaryPrimitives.ReadUInt32BigEndian(gateway.GetAddressBytes())), "MV_GIGE_ForceIpEx_NET");
        // Even after a successful reassignment this throws, so the constructor never completes and
        // the caller must reopen once the camera reappears.
        throw CameraNetworkAddress.ReassignmentOpenFailure(null);
    }

    public IGenApiDescription GenApiDescription { get; private set; }
    public IGenApiTypeInvalidationCache GenApiTypeInvalidationCache
    {
        get;
        private set;
    }

    public VideoSourceMVS VideoSource { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    [SecurityCritical]
    ~OpenScope()
    {
        Dispose(false);
    }

    /// <summary>
    /// Only the managed path unregisters the callback and closes the device, ignoring both return
    /// codes; the flag is set in finally, so a throwing call still marks the scope disposed and
    /// later calls return at once.
    /// </summary>
    public void Dispose(bool managed)
    {
        if (_isDisposed) return;

        try
        {
            if (managed)
            {
                _camera.MV_CC_RegisterExceptionCallBack_NET(null, IntPtr.Zero);
                _camera.MV_CC_CloseDevice_NET();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Returns the resulting frame rate, else the configured acquisition frame rate, else 0.0 when
    /// neither read succeeds.
    /// </summary>
    public double GetCurrentFrameRate()
    {
        var value = new MyCamera.MVCC_FLOATVALUE();

        // Try ResultingFrameRate first
        var result = _camera.MV_CC_GetFloatValue_NET("ResultingFrameRate", ref value);
        if (result == MyCamera.MV_OK)
            return value.fCurValue;

        // Fallback to configured acquisition frame rate
        result = _camera.MV_CC_GetFloatValue_NET("AcquisitionFrameRate", ref value);
        if (result == MyCamera.MV_OK)
            return value.fCurValue;

        return 0.0;
    }

    /// <summary>
    /// Returns 0.0 when the ResultingFrameRate read fails.
    /// </summary>
    public double GetMaxFrameRate()
    {
        var value = new MyCamera.MVCC_FLOATVALUE();
        var result = _camera.MV_CC_GetFloatValue_NET("ResultingFrameRate", ref value);
        return result == MyCamera.MV_OK ? value.fCurValue : 0.0;
    }

    /// <inheritdoc cref="IVideoSource.GetCachedOptimalPacketSize"/>
    public int GetCachedOptimalPacketSize()
    {
        // Whatever the first query returns is kept and returned for the rest of this scope's life.
        if (_optimalPacketSize != null) return _optimalPacketSize.Value;
        _optimalPacketSize = _camera.MV_CC_GetOptimalPacketSize_NET();
        return _optimalPacketSize.Value;
    }


    /// <inheritdoc cref="IVideoSourceProbe.GetCurrentPixelFormat"/>
    public ImagePixelFormatEnum? GetCurrentPixelFormat()
    {
        // Returns null both for a non-OK return code and for any exception, so callers only have
        // to handle one failure value.
        try
        {
            var value = new MyCamera.MVCC_ENUMVALUE();
            int result = _camera.MV_CC_GetEnumValue_NET("PixelFormat", ref value);

            if (result != MyCamera.MV_OK)
            {
                Log.Video.Warn($"Failed to get current pixel format from MVS camera: error code {result}");
                return null;
            }

            // The enum's current value is cast to the native pixel type before NativeImageMVS maps
            // it to the shared pixel format enum.
            return NativeImageMVS.GetPixelFormat((MyCamera.MvGvspPixelType)value.nCurValue);
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Failed to get current pixel format from camera");
            return null;
        }
    }
}
