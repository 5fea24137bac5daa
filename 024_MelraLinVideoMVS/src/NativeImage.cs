/*
 * Presents a frame grabbed from an MvCamCtrl camera as a NativeImageBase. The public constructor
 * first chains to a private one, which derives the size, pixel format, a single buffer and its
 * line size from the frame info, and then stores the camera and the frame. Dispose releases the
 * buffer wrappers and then hands the frame back to the SDK through the camera's handle.
 */
namespace MelraLin.Video.MVS;

using System.Diagnostics.CodeAnalysis;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MelraLin.Video.MVS.SDK;
using static MelraLin.Video.MVS.SDK.CustomSDK;
using MvCamCtrl.NET;

[SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression", Justification = "False alarm.")]
[SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "MvsNativeImage is not responsible for disposing the camera.")]
internal sealed class NativeImage : NativeImageBase
{
    public const int Alignment = 1;

    private readonly MyCamera _camera;
    /// <summary>
    /// Not readonly because Dispose passes it by ref to MV_CC_FreeImageBuffer.
    /// </summary>
    private MV_FRAME_OUT _frame;
    private bool _isDisposed;

    /// <summary>
    /// The chained constructor runs first, so Size, Buffers and LineSizes are set before _camera
    /// and _frame are assigned.
    /// </summary>
    public NativeImage(MyCamera camera, MV_FRAME_OUT frame) : this(frame.pBufAddr, frame.stFrameInfo)
    {
        _camera = camera;
        _frame = frame;
    }

    private NativeImage(IntPtr rawImage, MV_FRAME_OUT_INFO_EX frameInfo)
    {
        Size = new NativeImageSize(new Utils.Types.Size((int)frameInfo.nWidth, (int)frameInfo.nHeight), GetPixelFormat(frameInfo.enPixelType), Alignment);
        // Stride is total length divided by height: a 1920x1080 Mono8 frame of 2,073,600 bytes
        // gives 1920 bytes per line. Integer division truncates any remainder, and a height of
        // zero throws DivideByZeroException.
        uint lineSize = frameInfo.nFrameLen / frameInfo.nHeight;
        // Wraps the SDK's frame address and its full length in one buffer.
        NativeBuffer buffer = new(new DummyHandle(rawImage, frameInfo.nFrameLen), frameInfo.nFrameLen);
        Buffers = [buffer];
        LineSizes = [(int)lineSize];
    }

    public override bool IsDisposed => _isDisposed;

    public static VideoPixelFormatEnum GetPixelFormat(MyCamera.MvGvspPixelType pixelFormat)
    {
        // Packed 12-bit Bayer types map to the same formats as unpacked ones. Any type not listed
        // throws, which makes the constructor fail.
        return pixelFormat switch
        {
            MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8 => VideoPixelFormatEnum.Gray8,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16 => VideoPixelFormatEnum.Gray16,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8 => VideoPixelFormatEnum.BayerGR8,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8 => VideoPixelFormatEnum.BayerRG8,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8 => VideoPixelFormatEnum.BayerGB8,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8 => VideoPixelFormatEnum.BayerBG8,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12 => VideoPixelFormatEnum.BayerGR12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12 => VideoPixelFormatEnum.BayerRG12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12 => VideoPixelFormatEnum.BayerGB12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12 => VideoPixelFormatEnum.BayerBG12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed => VideoPixelFormatEnum.BayerGR12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed => VideoPixelFormatEnum.BayerRG12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed => VideoPixelFormatEnum.BayerGB12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed => VideoPixelFormatEnum.BayerBG12,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16 => VideoPixelFormatEnum.BayerGR16,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16 => VideoPixelFormatEnum.BayerRG16,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16 => VideoPixelFormatEnum.BayerGB16,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16 => VideoPixelFormatEnum.BayerBG16,
            MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_Packed => VideoPixelFormatEnum.Uyvy422,
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null)
        };
    }

    public override void Dispose()
    {
        // A second call does nothing, so the frame is freed at most once.
        if (_isDisposed) { return; }
        try
        {
            // Buffer wrappers are disposed before the frame memory they point at is returned, and
            // null entries are skipped.
            foreach (NativeBufferBase buffer in Buffers)
            {
                buffer?.Dispose();
            }
            // Only the frame is released here, not the camera.
            CustomSDK.MV_CC_FreeImageBuffer(_camera.GetCameraHandle(), ref _frame);
        }
        finally
        {
            // Set even if the release throws, so a later call won't try again.
            _isDisposed = true;
        }
    }
}
