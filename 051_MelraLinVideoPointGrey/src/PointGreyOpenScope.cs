/*
 * Keeps a connection to one camera open for as long as the object lives. The constructor parses
 * the video source identifier as a serial number, finds the camera's GUID, connects the main
 * context and reads the camera info. For GigE cameras it also connects the GigE context with the
 * same GUID. If any step fails it disconnects and rethrows. The frame-rate queries use the main
 * context, so they need that connection. Dispose and the finalizer share one path that disconnects
 * both contexts at most once.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PointGrey;

/// <summary>
/// Provides IDIsposble class that does proper GC and to return useful information about the camera
/// </summary>
public sealed class PointGreyOpenScope : ICameraOpenScope, IDisposable
{
    #region Fields

    /// <summary>
    /// Lets Dispose run more than once, for example from a failed constructor, an explicit call and
    /// the finalizer, while disconnecting only the first time.
    /// </summary>
    private bool _isDisposed;
    private readonly PointGreyContextHandle _pContext;
    private readonly PointGreyGigEContextHandle _pContextGigE;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Connects to the camera sever
    /// </summary>
    /// <param name="pContext">Handle to the created context</param>
    /// <param name="pContextGigE">Handle to the created context</param>
    /// <param name="videoSource">The video source used to determine the serial number</param>
    /// <exception cref="VideoExceptionPointGrey"></exception>
    public unsafe PointGreyOpenScope(PointGreyContextHandle pContext, PointGreyGigEContextHandle pContextGigE, VideoSourcePointGrey videoSource)
    {
        _pContext = pContext ?? throw new ArgumentNullException(nameof(pContext));
        _pContextGigE = pContextGigE ?? throw new ArgumentNullException(nameof(pContextGigE));

        try
        {
            fc2PGRGuid guid = default;
            // uint.Parse throws if the identifier is not a decimal number that fits in 32 bits.
            // That exception also passes through the catch below, so it triggers Dispose and is
            // rethrown.
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraFromSerialNumber(_pContext, uint.Parse(videoSource.Identifier), &guid));

            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2Connect(_pContext, &guid));

            //Get the Camera Info
            fc2CameraInfo cameraInfo;
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetCameraInfo(_pContext, &cameraInfo));

            CameraInfo = cameraInfo;
            // A GigE camera also gets the second context connected to the same GUID, which Dispose
            // must then disconnect as well.
            if (CameraInfo.interfaceType == fc2InterfaceType.FC2_INTERFACE_GIGE)
            {
                PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2Connect(_pContextGigE, &guid));
            }

            PrintCameraInfo(CameraInfo);
        }
        catch
        {
            // Disconnects whatever got connected before the failure. The bare throw keeps the
            // original exception and its stack trace. If the failure happened before CameraInfo
            // was set, Dispose sees the default struct.
            Dispose();
            throw;
        }
    }

    #endregion Constructors

    #region Properties

    public fc2CameraInfo CameraInfo { get; }

    #endregion Properties

    #region Methods

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Each text field is read from its pointer as a null-terminated ANSI string, and everything is
    /// written as one log entry.
    /// </summary>
    private static unsafe void PrintCameraInfo(fc2CameraInfo camInfo)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("\n*** CAMERA INFORMATION ***\n");
        stringBuilder.AppendFormat("Serial number - {0}\n", camInfo.serialNumber);
        stringBuilder.AppendFormat("Camera model - {0}\n", Marshal.PtrToStringAnsi(new IntPtr(camInfo.modelName)));
        stringBuilder.AppendFormat("Camera vendor - {0}\n", Marshal.PtrToStringAnsi(new IntPtr(camInfo.vendorName)));
        stringBuilder.AppendFormat("Sensor - {0}\n", Marshal.PtrToStringAnsi(new IntPtr(camInfo.sensorInfo)));
        stringBuilder.AppendFormat("Resolution - {0}", Marshal.PtrToStringAnsi(new IntPtr(camInfo.sensorResolution)));
        Log.Video.Info(stringBuilder.ToString());
    }

    /// <summary>
    /// Reads the camera's frame-rate property and returns its absolute value as the camera reports
    /// it. Errors throw.
    /// </summary>
    public unsafe double GetCurrentFrameRate()
    {
        Property prop = new() { type = fc2PropertyType.FC2_FRAME_RATE };
        PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetProperty(_pContext, &prop));
        return prop.absValue;
    }

    /// <summary>
    /// Reads the frame-rate property range and casts its upper bound to int, which drops the
    /// fraction: 59.94 becomes 59.
    /// </summary>
    public unsafe int GetMaxFrameRate()
    {
        fc2PropertyInfo prop = new() { type = fc2PropertyType.FC2_FRAME_RATE };
        PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2GetPropertyInfo(_pContext, &prop));
        return (int)prop.absMax;
    }

    /// <summary>
    /// Does not query the camera. It decides only from the stored isColorCamera flag: 1 gives
    /// RggbBayer8, and any other value gives Mono8.
    /// </summary>
    public ImagePixelFormatEnum? GetCurrentPixelFormat()
    {
        try
        {
            // Just based on AOI being color or not
            if (CameraInfo.isColorCamera == 1)
            {
                return ImagePixelFormatEnum.RggbBayer8;
            }

            // Assume the pixel format type is mono 8bit
            return ImagePixelFormatEnum.Mono8;
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to get current pixel format from camera");
        }

        return null;
    }

    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
            {
                return;
            }

            // Disconnects only while the main handle is valid. The GigE context is disconnected
            // first, and only when the stored camera info says GigE. Error codes from
            // fc2Disconnect are ignored, so cleanup does not throw because of them.
            if (!_pContext.IsInvalid)
            {
                if (CameraInfo.interfaceType == fc2InterfaceType.FC2_INTERFACE_GIGE)
                {
                    FlyCapture2_C.fc2Disconnect(_pContextGigE);
                }

                FlyCapture2_C.fc2Disconnect(_pContext);
            }
        }
        finally
        {
            // Runs even if a disconnect throws, so a failed disposal is not repeated later by the
            // finalizer.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Covers scopes that are never disposed. The _isDisposed check makes this do nothing after an
    /// explicit Dispose.
    /// </summary>
    ~PointGreyOpenScope()
    {
        Dispose(false);
    }

    #endregion Methods
}
