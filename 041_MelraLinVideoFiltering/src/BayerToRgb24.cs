/*
 * Wraps the static Bayer converter as a reusable filter bound to one Bayer input media type and
 * one interpolation method. The constructor checks the input format and fixes the RGB24 output
 * media type and image size. The one-argument Convert fills a destination image taken from a pool
 * this object owns, while the two-argument overload writes into a frame the caller supplies.
 * Dispose releases the pool.
 */
using System;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Common;
using MelraLin.Video.FFmpeg;
using BayerFilterInterop = MelraLin.Video.Filtering.Interop.BayerFilter;

namespace MelraLin.Video.Filtering
{
    public class BayerToRgb24 : IVideoImageFormatConverter, IVideoImageEffect, IDisposable
    {
        readonly BayerFilterInterop.dc1394bayer_method_t _bayerInterpolationMethod;
        readonly VideoMediaType _inputMediaType;
        readonly NativeImageRefPool _imagePool = new NativeImageRefPool(new FFNativeImageAllocator(null), true);
        bool _isDisposed;
        /// <summary>
        /// Computed once from the input size, RGB24 and alignment 1, and reused for every pool
        /// request.
        /// </summary>
        readonly NativeImageSize _nativeImageSize;

        public BayerToRgb24(VideoMediaType inputMediaType, bool useHighQualityBayerInterpolation)
            : this(inputMediaType, ChooseInterpolationMethod(useHighQualityBayerInterpolation))
        {
        }

        public BayerToRgb24(
            VideoMediaType inputMediaType,
            BayerFilterInterop.dc1394bayer_method_t bayerInterpolationMethod =
                BayerFilterInterop.dc1394bayer_method_t.DC1394_BAYER_METHOD_EDGESENSE)
        {
            // InputMediaType reads this field, so it must be assigned before the format check
            // below.
            _inputMediaType = inputMediaType;
            _bayerInterpolationMethod = bayerInterpolationMethod;

            if (!InputMediaType.VideoFormat.PixelFormat.IsBayerFormat())
                throw new ArgumentException("Input mediatype pixelformat must be a bayer type")
                    .AddVar(() => InputMediaType.VideoFormat.PixelFormat);

            _nativeImageSize = new NativeImageSize(InputMediaType.Size, BayerFilter.OutputFormat, BayerFilter.OutputAlignment);
            // The output is never flipped. The static converter rejects a flip mismatch, so frames
            // passed to the one-argument Convert must be unflipped.
            OutputMediaType = new VideoMediaType(
                new VideoFormat(BayerFilter.OutputFormat,
                    MelraLin.MotionCatalyst.DomainModel.Video.ColorRange.Full,
                    MelraLin.MotionCatalyst.DomainModel.Video.ColorSpace.Rgb),
                false, _inputMediaType.Size, _inputMediaType.PixelAR);
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            try
            {
                _imagePool.Dispose();
            }
            finally
            {
                // Set in finally so a throwing pool dispose still marks the object disposed and is
                // not attempted again.
                _isDisposed = true;
            }
        }

        #region IVideoImageFilter Members

        public VideoMediaType InputMediaType => _inputMediaType;

        public VideoMediaType OutputMediaType { get; }

        /// <summary>
        /// true gives HQLINEAR; false gives EDGESENSE, the same method as the other constructor's
        /// default.
        /// </summary>
        private static BayerFilterInterop.dc1394bayer_method_t ChooseInterpolationMethod(
            bool useHighQualityBayerInterpolation = false)
        {
            if (useHighQualityBayerInterpolation)
                return BayerFilterInterop.dc1394bayer_method_t.DC1394_BAYER_METHOD_HQLINEAR;
            return BayerFilterInterop.dc1394bayer_method_t.DC1394_BAYER_METHOD_EDGESENSE;
        }

        /// <summary>
        /// The srcFrame reference is consumed, because the static converter disposes it.
        /// </summary>
        public IRef<IVideoFrame> Convert(IRef<IVideoFrame> srcFrame)
        {
            using (var dstImage = Ref.Own(new VideoFrame(_imagePool.GetObject(_nativeImageSize),
                OutputMediaType,
                srcFrame.Value.MediaTimeStart,
                srcFrame.Value.MediaTimeEnd)))
            {
                // The converter disposes whatever reference it receives, so it gets a separate
                // share. Another share is returned, and the using block releases the original.
                BayerFilter.BayerToRgb24(srcFrame, dstImage.Share(), _bayerInterpolationMethod);
                return dstImage.Share();
            }
        }

        public void Convert(IRef<IVideoFrame> srcFrame, IRef<IVideoFrame> dstFrame)
        {
            BayerFilter.BayerToRgb24(srcFrame, dstFrame, _bayerInterpolationMethod);
        }

        #endregion
    }
}
