using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.Filtering.CV;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

/// <summary>
///   CPU-based ffmpeg filtering pipeline. Takes <see cref="IVideoFrame.ShareImage" /> as input and generates CPU
///   <see cref="NativeImage" /> frames.
///   Includes a ffmpeg software decoder as well (if input is encoded)
/// </summary>
public sealed class VideoFilterChainCpu : IVideoFilterChain
{
  private readonly bool _scaleToRemoveNonSquarePixels;
  private bool _isDisposed;
  private FFmpegFilterGraph? _filterFFmpeg;
  private ImageMediaType _inputMediaType;
  private IVideoStreamDecoder? _decoder;
  private bool _isTensorOutput;
  private VideoNormalizationFilter? _normalization;
  private readonly object _lock = new();
  private ImageProcessingTransforms _inputTransforms = ImageProcessingTransforms.Default;
  private ImageFormat[] _outputFormats = Array.Empty<ImageFormat>();

  public VideoFilterChainCpu(bool scaleToRemoveNonSquarePixels = true)
  {
    _scaleToRemoveNonSquarePixels = scaleToRemoveNonSquarePixels;
  }

  /// <summary>
  /// The graph-reported output format, after <see cref="Configure"/>.
  /// </summary>
  public ImageMediaType OutputMediaType { get; private set; }

  /// <summary>
  /// The graph-reported output time base, after <see cref="Configure"/>.
  /// </summary>
  public Rational OutputTimeBase { get; private set; }

  public void Dispose()
  {
    // Calling Dispose again does nothing.
    if (_isDisposed)
      return;

    try
    {
      _filterFFmpeg?.Dispose();
      _filterFFmpeg = null;

      _decoder?.Dispose();
      _decoder = null;
    }
    finally
    {
      // This runs in finally, so the chain is marked disposed even if disposing the graph or
      // decoder throws.
      _isDisposed = true;
    }
  }

  public bool Configure(ImageMediaType inputMediaType, ImageProcessingTransforms inputTransforms, params ImageFormat[] outputFormats)
  {
    ArgumentNullException.ThrowIfNull(inputMediaType, nameof(inputMediaType));

    // Packed-Bayer formats require GPU processing (ComputeShaders with PackedBayerTransformer)
    // CPU filtering cannot handle them
    if (inputMediaType.ImageFormat.PixelFormat.IsBayerPackedFormat())
    {
      throw new NotSupportedException(
        $"CPU filtering does not support packed Bayer format {inputMediaType.ImageFormat.PixelFormat}. " +
        $"GPU processing is required for packed Bayer formats.");
    }

    // The lock serialises Configure with Push and TryReceive, so the graph is never replaced in
    // the middle of a push.
    lock (_lock)
    {
      // Check if input has changed
      if (inputMediaType.Equals(_inputMediaType) && _inputTransforms.Equals(inputTransforms) && _outputFormats.SequenceEqual(outputFormats))
        return false;

      Log.Video.Debug($"{inputMediaType}, Transforms: {inputTransforms}");

      _inputMediaType = inputMediaType;
      _inputTransforms = inputTransforms;
      _outputFormats = outputFormats;
      
      // inputMediaType is replaced by the decoder's output type, so the graph is described for
      // decoded frames rather than encoded ones.
      VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _decoder, inputMediaType, out inputMediaType);

      _isTensorOutput = IsTensorOutput(outputFormats);
      _normalization = inputTransforms.NormalizationFilter;
      // A tensor request is replaced by a single RGB48 graph output. The CHW conversion is done
      // later, in TryReceive.
      if (_isTensorOutput) // for tensor output formats, we need to convert the output to RGB48 and scale it to CHW format, so we must specify that output to ffmpeg
        outputFormats = [new ImageFormat(ImagePixelFormatEnum.RGB48, ColorRange.Full, ColorSpace.Unknown)];

      var desc = new FFmpegFilterGraphDescription(inputTransforms, inputMediaType, outputFormats, _scaleToRemoveNonSquarePixels);

      // Check if pipeline already configured with same properties
      if (_filterFFmpeg is null || !_filterFFmpeg.Description.Equals(desc))
      {
        _filterFFmpeg?.Dispose();
        _filterFFmpeg = new FFmpegFilterGraph(desc);
        OutputMediaType = _filterFFmpeg.OutputMediaType;
        OutputTimeBase = _filterFFmpeg.OutputTimeBase;
        return true;
      }

      // This returns false when the description matched, even if the decoder was created or
      // released above.
      return false;
    }
  }

  /// <summary>
  ///   Determines if the filter chain is configured to produce tensor output, which is used by some filters to
  ///   determine if they should be disabled (e.g. ROI filter).
  /// </summary>
  /// <param name="outputFormats"></param>
  /// <returns></returns>
  private static bool IsTensorOutput(ImageFormat[] outputFormats)
  {
    var formats = outputFormats.Select(v => v.PixelFormat).ToArray();

    // Only U8 (8-bit CHW) and CHWTensorU8 count as tensor output. An empty array gives false.
    return formats.Contains(ImagePixelFormatEnum.U8) || formats.Contains(ImagePixelFormatEnum.CHWTensorU8);
  }

  public string? DescribeDecoderRejects()
  {
    lock (_lock)
    {
      return (_decoder as VideoStreamDecoder)?.DescribeRejectedMjpegInput();
    }
  }

  /// <summary>
  ///   Performs the filtering operation using FFmpeg's filter graph, can be <see cref="VideoFrame" />
  ///   (from video player) or regular NativeImage (from image decoder)
  /// </summary>
  /// <param name="inputFrame"></param>
  /// <exception cref="InvalidOperationException"></exception>
  public void Push(Ref<IVideoFrame> inputFrame)
  {
    lock (_lock)
    {
      // The caller's reference is released at the end of this scope. Anything passed on gets its
      // own Share.
      using var helper = inputFrame; // Release our original reference when done

      ObjectDisposedException.ThrowIf(_isDisposed, this);

      // Check if decoder is needed for CPU filter
      if (_decoder is not null)
      {
        // Encoded frames need decoder first
        var frameMediaTime = inputFrame.Value.MediaTimeStart;          
        _decoder.SendFrame(inputFrame.Share()); // decoded software frame, decoder will Dispose raw frame
        // One encoded frame can yield zero or several decoded frames, so the loop drains all of
        // them.
        while (_decoder.ReceiveVideoFrame(out var srcSample, frameMediaTime) == FFEncoderCodecContext.ReceivePacketResultEnum.Success)
        {
          // PushInternal takes ownership of the decoded sample and disposes it.
          PushInternal(srcSample.Value);
        }
      }
      else
      {
        // Raw CPU frames can be pushed directly to filter graph
        PushInternal(inputFrame.Share());
      }
    }
  }
  
  private void PushInternal(Ref<IVideoFrame> srcSample)
  {
    using var helper = srcSample; // Release our original reference when done

    if (_filterFFmpeg is null) throw new InvalidOperationException("Need to call UpdatePipeline() first");

    _filterFFmpeg.Push(srcSample.Share());
  }

  /// <summary>
  ///   Try to receive a filtered video frame from the video filter chain. False indicates no frame is available yet.
  /// </summary>
  /// <param name="outFrame"></param>
  /// <returns></returns>
  /// <exception cref="InvalidOperationException"></exception>
  public bool TryReceive([MaybeNullWhen(false)] out Ref<IVideoFrame>? outFrame)
  {
    lock (_lock)
    {
      ObjectDisposedException.ThrowIf(_isDisposed, this);
      if (_filterFFmpeg is null) throw new InvalidOperationException("Need to call UpdatePipeline() first");

      var ret = _filterFFmpeg.TryReceive(out outFrame);

      // The conversion runs only when a frame was received. Without a normalization filter,
      // VideoNormalizationFilter.Default is used.
      if (_isTensorOutput && ret)
        outFrame = ConvertReceivedFrameToTensor(outFrame.Value, _normalization ?? VideoNormalizationFilter.Default);

      return ret;
    }
  }

  internal static Ref<IVideoFrame> ConvertReceivedFrameToTensor(Ref<IVideoFrame> receivedFrame, VideoNormalizationFilter normalization)
  {
    // The RGB48 frame is released once the tensor has been built from a shared copy of its image.
    using var helper = receivedFrame; // Release our original reference when done

    var tensor = OpenCvOperations.NormalizeAndConvertToCHWTensor(receivedFrame.Value.ShareImage(), normalization, ImagePixelFormatEnum.U8);
    // The tensor frame carries zero start and end times and no link to the source timestamps.
    return new VideoFrame(tensor, TimeSpan.Zero, TimeSpan.Zero, null).Own<IVideoFrame>();
  }
}
