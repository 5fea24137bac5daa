/*
 * Converts a BGRA texture into three planar YUV planes on a Direct3D 11 device, with one shader
 * pass per output plane. The constructor checks the requested output format against ConvertInfo.
 * CreatePasses then picks an 8- or 16-bit single-channel texture format and builds one RGB-to-YUV
 * matrix from the colour space and range. It adds a channel 0 pass at full frame size and channel
 * 1 and 2 passes at the subsampled plane size. SetInput hands the same source texture to every
 * pass, and Passes exposes them in channel order. One lock is shared by Passes, SetInput and
 * Dispose.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Filtering.DirectX.Extensions;
using MelraLin.Video.FFmpeg.Extensions;
using MelraLin.Video.Filtering.DirectX.Drawing;
using MelraLin.Video.Filtering.DirectX.Draw.Retained;
using MelraLin.Utils.Utils;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Vector3 = SharpDX.Vector3;
using Buffer = SharpDX.Direct3D11.Buffer;
using Resource = SharpDX.Direct3D11.Resource;
using Utilities = SharpDX.Utilities;
using MelraLin.Video.Filtering.DirectX.Draw;

namespace MelraLin.Video.Filtering.DirectX.Convert
{
    public sealed class BgraToYuvPlanar :
        IMultiPassOutputEffect,
        IDisposable
    {
        /// <summary>
        /// Every pass gets this resource name together with the entry point names
        /// PS_RBG_TO_YUV_PLANAR and VS.
        /// </summary>
        const string ResourceName = "DirectX.Convert.BgraToYuvPlanar.hlsl";

        /// <summary>
        /// Output pixel formats the constructor accepts; any other format makes the constructor
        /// throw before CreatePasses runs.
        /// </summary>
        public static readonly ConvertInfo ConvertInfo = new ConvertInfo(
            new[]
            {
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV444P),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV444P12LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV422P),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV422P10LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV422P16LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV420P),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV420P10LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV420P12LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV420P16LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV440P10LE),
                new ConvertInfo.Format(VideoPixelFormatEnum.YUV440P12LE),
            });

        readonly IRef<Device>                   _device;
        readonly object                         _syncRoot = new object();
        /// <summary>
        /// Filled only by CreatePasses during construction; Dispose walks this list, while callers
        /// see the array copy in _passes.
        /// </summary>
        readonly List<BgraToYuvPlanarPass>      _passesList = new List<BgraToYuvPlanarPass>();
        readonly BgraToYuvPlanarPass[]          _passes;
        readonly ShaderCompilerCaching          _shaderCompiler;
        bool _isDisposed = false;

        // Public

        public BgraToYuvPlanar(
            IRef<Device>               device,
            VideoMediaType             outputMediaType,
            ShaderCompilerCaching      shaderCompiler
            )
        {
            _device = device ?? throw new ArgumentNullException("device");

            _shaderCompiler = shaderCompiler;

            // Checked before CreatePasses, so an unlisted format surfaces as ArgumentException
            // rather than the switch's ArgumentOutOfRangeException.
            if (!ConvertInfo.ConConvert(outputMediaType.VideoFormat))
                throw new ArgumentException("Output video format is not supported", "outputMediaType");

            OutputMediaType = outputMediaType;
            CreatePasses(outputMediaType);
            // The array is copied once, after all three passes exist, so every read of Passes
            // returns this same instance.
            _passes = _passesList.ToArray();
        }

        public VideoMediaType InputMediaType { get; private set; }

        public VideoMediaType OutputMediaType { get; private set; }

        public IEffectPass[] Passes
        {
            get
            {
                lock (_syncRoot)
                {
                    return _passes;
                }
            }
        }

        /// <summary>
        /// _isDisposed is set in the finally block, so a later call returns at once even if
        /// disposing a pass threw.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                lock (_syncRoot)
                {
                    foreach (var pass in _passesList)
                        pass.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public void SetInput(IEffectTexture srcTexture)
        {
            if (srcTexture == null)
                throw new ArgumentNullException("srcTexture");

            lock (_syncRoot)
            {
                // The size comes from the texture description, not from the media types; a
                // 1920x1080 source gives Size2(1920, 1080) to all three passes, whatever their own
                // target size.
                var srcSize = new Size2(srcTexture.Texture.Description.Width, srcTexture.Texture.Description.Height);
                foreach (var pass in _passes)
                    pass.SetInput(srcSize, srcTexture);
            }
        }

        //#####################################################################
        #region Private
        //#####################################################################

        void CreatePasses(VideoMediaType mediaType)
        {
            var psd = mediaType.GetPixFmtInfo();

            // The pixel-format shifts give the subsampled plane size; with both shifts equal to 1,
            // a 1920x1080 frame gives 960x540 planes, and with a vertical shift of 0 it gives
            // 960x1080.
            int planeWidth = mediaType.Size.Width >> psd.ShiftHorizontal;
            int planeHeight = mediaType.Size.Height >> psd.ShiftVertical;

            Format intermediateFormat;
            // Formats deeper than 8 bits get a 16-bit single-channel UNorm texture; the 8-bit
            // formats get an 8-bit one.
            switch (mediaType.VideoFormat.PixelFormat)
            {
                case
                    VideoPixelFormatEnum.YUV444P16LE:
                case VideoPixelFormatEnum.YUV422P16LE:
                case VideoPixelFormatEnum.YUV420P16LE:
                case VideoPixelFormatEnum.YUV440P12LE:
                case VideoPixelFormatEnum.YUV444P12LE:
                case VideoPixelFormatEnum.YUV422P10LE:
                case VideoPixelFormatEnum.YUV420P10LE:
                case VideoPixelFormatEnum.YUV420P12LE:
                case VideoPixelFormatEnum.YUV440P10LE:
                    intermediateFormat = Format.R16_UNorm;
                    break;

                case VideoPixelFormatEnum.YUV444P:
                case VideoPixelFormatEnum.YUV422P:
                case VideoPixelFormatEnum.YUV420P:
                    intermediateFormat = Format.R8_UNorm;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("PixelFormat", "Pixel format not supported");
            }

            // Fails here if the device cannot create and render to 2D textures in the chosen
            // format, before any pass is built.
            _device.Value.AssertSupportsFormat(intermediateFormat, FormatSupport.Texture2D, FormatSupport.RenderTarget);

            var textureFormat = intermediateFormat;

            // Both descriptions use the same format; only the work frame keeps the full frame
            // size, while the result frame uses the plane size.
            var workFrameDesc = EffectConvert.CreateDescription(textureFormat, mediaType.Size.Width, mediaType.Size.Height, BindFlags.RenderTarget);
            var resultFrameDesc = EffectConvert.CreateDescription(intermediateFormat, planeWidth, planeHeight, BindFlags.RenderTarget);

            // RGB -> YUV conversion

            VideoFormat format = mediaType.VideoFormat;
            var colorSpace = format.ColorSpace;
            if (colorSpace == ColorSpace.Unspecified)
            {
                format = mediaType.VideoFormat;
                // An unspecified colour space is replaced by a guess from the pixel format and
                // frame size; a specified one is used as is.
                colorSpace = format.PixelFormat.GuessColorSpace(mediaType.Size);
            }
            format = mediaType.VideoFormat;
            VideoPixelFormatEnum pixelFormat = format.PixelFormat;
            format = mediaType.VideoFormat;
            // One matrix is shared by all three passes, so the passes differ only in Channel and
            // in target size.
            Matrix rgbToYuvCoeffs = YuvColorMatrix.CalculateRgbToYuvMatrix(pixelFormat, colorSpace, format.ColorRange, 1f, 0f);

            // Channel 0 renders at the full frame size.
            _passesList.Add(
                new BgraToYuvPlanarPass(
                    _device,
                    workFrameDesc,
                    new YuvPassParameters { RgbToYuvCoeffs = rgbToYuvCoeffs, Channel = 0 },
                    ResourceName, _shaderCompiler, "PS_RBG_TO_YUV_PLANAR", "VS"));
            // Channels 1 and 2 render at the subsampled plane size; for formats with zero shifts
            // this equals the full size.
            _passesList.Add(
                new BgraToYuvPlanarPass(
                    _device,
                    resultFrameDesc,
                    new YuvPassParameters { RgbToYuvCoeffs = rgbToYuvCoeffs, Channel = 1 },
                    ResourceName, _shaderCompiler, "PS_RBG_TO_YUV_PLANAR", "VS"));
            _passesList.Add(
                new BgraToYuvPlanarPass(
                    _device,
                    resultFrameDesc,
                    new YuvPassParameters { RgbToYuvCoeffs = rgbToYuvCoeffs, Channel = 2 },
                    ResourceName, _shaderCompiler, "PS_RBG_TO_YUV_PLANAR", "VS"));
        }

        #endregion

        /// <summary>
        /// Parameter block passed to each pass; Channel plus Unused add 16 bytes to the 64-byte
        /// matrix, so the struct is 80 bytes, and equality ignores Unused.
        /// </summary>
        public struct YuvPassParameters : IEquatable<YuvPassParameters>
        {
            public Matrix   RgbToYuvCoeffs;
            public int      Channel;
            public Vector3  Unused;

            public bool Equals(YuvPassParameters other)
            {
                return RgbToYuvCoeffs.Equals(other.RgbToYuvCoeffs)
                    && Channel == other.Channel;
            }

            public override bool Equals(object obj) => obj is YuvPassParameters cast && Equals(cast);

            /// <summary>
            /// Multiplication binds tighter than XOR, so this is (matrix hash * 397) ^ Channel; it
            /// uses the same two fields as Equals, so equal values hash alike.
            /// </summary>
            public override int GetHashCode() => RgbToYuvCoeffs.GetHashCode() * 397 ^ Channel;
        }
    }
}
