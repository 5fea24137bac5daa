/*
 * Presents a frame buffer obtained from the MVS SDK as a NativeImage1 and hands that buffer back
 * to the SDK on disposal. The public constructor chains into a private one that builds the base
 * from the frame's buffer pointer, length, row stride, size and pixel format. The public
 * constructor then stores the camera and frame so Dispose can call MV_CC_FreeImageBuffer with the
 * camera handle. GetPixelFormat and ToMvGvspPixelType are inverse tables over the same 32 formats,
 * so a round trip returns its input. Any format outside them throws ArgumentOutOfRangeException.
 */
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.MVS.SDK;
using MvCamCtrl.NET;
using System;

using static MvCamCtrl.NET.MyCamera;

namespace MelraLin.Video.MVS;

/// <summary>
/// Wrapper for unmanaged image representation.
/// </summary>
internal sealed class NativeImageMVS : NativeImage1
{
    /// <summary>
    /// Passed as the alignment of every NativeImageSize built for these frames.
    /// </summary>
    public const int Alignment = 1;

    /// <summary>
    /// Camera that owns the buffer; its handle is needed to free the frame in Dispose.
    /// </summary>
    private readonly MyCamera _camera;
    /// <summary>
    /// Copy of the descriptor the buffer came from; its pBufAddr is what Dispose releases.
    /// </summary>
    private readonly CustomSDK.MV_FRAME_OUT _frame;
    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="NativeImageMVS"/> class.
    /// </summary>
    public NativeImageMVS(ImageMediaType mediaType, MyCamera camera, CustomSDK.MV_FRAME_OUT frame)
        : this(mediaType, frame.pBufAddr, frame.stFrameInfo)
    {
        // These fields are set only after the chained constructors have run. Those constructors
        // derive the stride as nFrameLen / nHeight in integer division, so a 2073600-byte
        // 1920x1080 Mono8 frame gives 1920 bytes per row. A zero height throws
        // DivideByZeroException, and an unmapped pixel type throws, before either field is set.
        _camera = camera;
        _frame = frame;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NativeImageMVS"/> class.
    /// </summary>
    private NativeImageMVS(ImageMediaType mediaType, nint rawImage, CustomSDK.MV_FRAME_OUT_INFO_EX frameInfo)
        : base(mediaType, new NativeBufferDummy(rawImage, frameInfo.nFrameLen), (int)(frameInfo.nFrameLen / frameInfo.nHeight), new NativeImageSize(new Size((int)frameInfo.nWidth, (int)frameInfo.nHeight), GetPixelFormat(frameInfo.enPixelType), Alignment))
    {
    }

    /// <inheritdoc/>
    public override bool IsDisposed => _isDisposed;

    /// <summary>
    /// Gets the <see cref="ImagePixelFormatEnum"/> from a <see cref="MvGvspPixelType"/>.
    /// </summary>
    /// <param name="pixelFormat">The <see cref="MvGvspPixelType"/>.</param>
    /// <returns>The <see cref="ImagePixelFormatEnum"/>.</returns>
    public static ImagePixelFormatEnum GetPixelFormat(MvGvspPixelType pixelFormat)
    {
        // Each Mono and Bayer depth maps to its own target, with Packed variants kept apart from
        // unpacked ones, and the two YUV 4:2:2 types map to YUV422 and YUY2. A frame in any other
        // type makes the constructor throw, so no image is created for it.
        return pixelFormat switch
        {
            MvGvspPixelType.PixelType_Gvsp_Mono8 => ImagePixelFormatEnum.Gray8,
            MvGvspPixelType.PixelType_Gvsp_Mono10 => ImagePixelFormatEnum.Gray10,
            MvGvspPixelType.PixelType_Gvsp_Mono10_Packed => ImagePixelFormatEnum.Gray10Packed,
            MvGvspPixelType.PixelType_Gvsp_Mono12 => ImagePixelFormatEnum.Gray12,
            MvGvspPixelType.PixelType_Gvsp_Mono12_Packed => ImagePixelFormatEnum.Gray12Packed,
            MvGvspPixelType.PixelType_Gvsp_Mono16 => ImagePixelFormatEnum.Gray16,
            MvGvspPixelType.PixelType_Gvsp_BayerGR8 => ImagePixelFormatEnum.BayerGR8,
            MvGvspPixelType.PixelType_Gvsp_BayerRG8 => ImagePixelFormatEnum.BayerRG8,
            MvGvspPixelType.PixelType_Gvsp_BayerGB8 => ImagePixelFormatEnum.BayerGB8,
            MvGvspPixelType.PixelType_Gvsp_BayerBG8 => ImagePixelFormatEnum.BayerBG8,
            MvGvspPixelType.PixelType_Gvsp_BayerGR10 => ImagePixelFormatEnum.BayerGR10,
            MvGvspPixelType.PixelType_Gvsp_BayerRG10 => ImagePixelFormatEnum.BayerRG10,
            MvGvspPixelType.PixelType_Gvsp_BayerGB10 => ImagePixelFormatEnum.BayerGB10,
            MvGvspPixelType.PixelType_Gvsp_BayerBG10 => ImagePixelFormatEnum.BayerBG10,
            MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed => ImagePixelFormatEnum.BayerGR10Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed => ImagePixelFormatEnum.BayerRG10Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed => ImagePixelFormatEnum.BayerGB10Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed => ImagePixelFormatEnum.BayerBG10Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerGR12 => ImagePixelFormatEnum.BayerGR12,
            MvGvspPixelType.PixelType_Gvsp_BayerRG12 => ImagePixelFormatEnum.BayerRG12,
            MvGvspPixelType.PixelType_Gvsp_BayerGB12 => ImagePixelFormatEnum.BayerGB12,
            MvGvspPixelType.PixelType_Gvsp_BayerBG12 => ImagePixelFormatEnum.BayerBG12,
            MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed => ImagePixelFormatEnum.BayerGR12Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed => ImagePixelFormatEnum.BayerRG12Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed => ImagePixelFormatEnum.BayerGB12Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed => ImagePixelFormatEnum.BayerBG12Packed,
            MvGvspPixelType.PixelType_Gvsp_BayerGR16 => ImagePixelFormatEnum.BayerGR16,
            MvGvspPixelType.PixelType_Gvsp_BayerRG16 => ImagePixelFormatEnum.BayerRG16,
            MvGvspPixelType.PixelType_Gvsp_BayerGB16 => ImagePixelFormatEnum.BayerGB16,
            MvGvspPixelType.PixelType_Gvsp_BayerBG16 => ImagePixelFormatEnum.BayerBG16,
            MvGvspPixelType.PixelType_Gvsp_YUV422_Packed => ImagePixelFormatEnum.YUV422,
            MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed => ImagePixelFormatEnum.YUY2,
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null),
        };
    }

    /// <summary>
    /// Gets the <see cref="MvGvspPixelType"/> from a <see cref="ImagePixelFormatEnum"/>.
    /// </summary>
    /// <param name="pixelFormat">The <see cref="ImagePixelFormatEnum"/>.</param>
    /// <returns>The <see cref="MvGvspPixelType"/>.</returns>
    public static MvGvspPixelType ToMvGvspPixelType(ImagePixelFormatEnum pixelFormat)
    {
        // Mirrors GetPixelFormat entry for entry; the exception message names the format that has
        // no MVS equivalent, which lets callers reject it before configuring a camera.
        return pixelFormat switch
        {
            ImagePixelFormatEnum.Gray8 => MvGvspPixelType.PixelType_Gvsp_Mono8,
            ImagePixelFormatEnum.Gray10 => MvGvspPixelType.PixelType_Gvsp_Mono10,
            ImagePixelFormatEnum.Gray10Packed => MvGvspPixelType.PixelType_Gvsp_Mono10_Packed,
            ImagePixelFormatEnum.Gray12 => MvGvspPixelType.PixelType_Gvsp_Mono12,
            ImagePixelFormatEnum.Gray12Packed => MvGvspPixelType.PixelType_Gvsp_Mono12_Packed,
            ImagePixelFormatEnum.Gray16 => MvGvspPixelType.PixelType_Gvsp_Mono16,
            ImagePixelFormatEnum.BayerGR8 => MvGvspPixelType.PixelType_Gvsp_BayerGR8,
            ImagePixelFormatEnum.BayerRG8 => MvGvspPixelType.PixelType_Gvsp_BayerRG8,
            ImagePixelFormatEnum.BayerGB8 => MvGvspPixelType.PixelType_Gvsp_BayerGB8,
            ImagePixelFormatEnum.BayerBG8 => MvGvspPixelType.PixelType_Gvsp_BayerBG8,
            ImagePixelFormatEnum.BayerGR10 => MvGvspPixelType.PixelType_Gvsp_BayerGR10,
            ImagePixelFormatEnum.BayerRG10 => MvGvspPixelType.PixelType_Gvsp_BayerRG10,
            ImagePixelFormatEnum.BayerGB10 => MvGvspPixelType.PixelType_Gvsp_BayerGB10,
            ImagePixelFormatEnum.BayerBG10 => MvGvspPixelType.PixelType_Gvsp_BayerBG10,
            ImagePixelFormatEnum.BayerGR10Packed => MvGvspPixelType.PixelType_Gvsp_BayerGR10_Packed,
            ImagePixelFormatEnum.BayerRG10Packed => MvGvspPixelType.PixelType_Gvsp_BayerRG10_Packed,
            ImagePixelFormatEnum.BayerGB10Packed => MvGvspPixelType.PixelType_Gvsp_BayerGB10_Packed,
            ImagePixelFormatEnum.BayerBG10Packed => MvGvspPixelType.PixelType_Gvsp_BayerBG10_Packed,
            ImagePixelFormatEnum.BayerGR12 => MvGvspPixelType.PixelType_Gvsp_BayerGR12,
            ImagePixelFormatEnum.BayerRG12 => MvGvspPixelType.PixelType_Gvsp_BayerRG12,
            ImagePixelFormatEnum.BayerGB12 => MvGvspPixelType.PixelType_Gvsp_BayerGB12,
            ImagePixelFormatEnum.BayerBG12 => MvGvspPixelType.PixelType_Gvsp_BayerBG12,
            ImagePixelFormatEnum.BayerGR12Packed => MvGvspPixelType.PixelType_Gvsp_BayerGR12_Packed,
            ImagePixelFormatEnum.BayerRG12Packed => MvGvspPixelType.PixelType_Gvsp_BayerRG12_Packed,
            ImagePixelFormatEnum.BayerGB12Packed => MvGvspPixelType.PixelType_Gvsp_BayerGB12_Packed,
            ImagePixelFormatEnum.BayerBG12Packed => MvGvspPixelType.PixelType_Gvsp_BayerBG12_Packed,
            ImagePixelFormatEnum.BayerGR16 => MvGvspPixelType.PixelType_Gvsp_BayerGR16,
            ImagePixelFormatEnum.BayerRG16 => MvGvspPixelType.PixelType_Gvsp_BayerRG16,
            ImagePixelFormatEnum.BayerGB16 => MvGvspPixelType.PixelType_Gvsp_BayerGB16,
            ImagePixelFormatEnum.BayerBG16 => MvGvspPixelType.PixelType_Gvsp_BayerBG16,
            ImagePixelFormatEnum.YUV422 => MvGvspPixelType.PixelType_Gvsp_YUV422_Packed,
            ImagePixelFormatEnum.YUY2 => MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed,
            _ => throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, $"Pixel format {pixelFormat} is not supported by MVS cameras"),
        };
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // Repeated calls return here, so the SDK buffer is freed at most once per instance.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The base image is disposed before the memory it wraps is handed back to the SDK.
            base.Dispose();

            // A zero buffer pointer means there is nothing to hand back to the SDK.
            if (_frame.pBufAddr != IntPtr.Zero)
            {
                // A local copy is needed because a readonly field cannot be passed by ref, so any
                // change the SDK makes to the descriptor is not stored back in _frame.
                var frame = _frame;
                CustomSDK.MV_CC_FreeImageBuffer(_camera.GetCameraHandle(), ref frame);
            }
        }
        finally
        {
            // The flag is set even when base disposal or the free call throws, so a later call
            // never retries the free.
            _isDisposed = true;
        }
    }
}
