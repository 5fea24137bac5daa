using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelraLin.Utils.Types;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Win32;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Filtering;

public static class VideoFilterChainExtensions
{
  /// <summary>Pushes <paramref name="imageRef" /> through the filter chain and returns the resulting image; the input is disposed.</summary>
  public static Ref<NativeImage> PushAndGetSingle(this IVideoFilterChain videoFilterChain, Ref<NativeImage> imageRef)
  {
    using var image = imageRef; // Release our original reference when done

    // The wrapper frame has zero timestamps, and Own hands it to Push, which consumes it.
    var frame = new VideoFrame(imageRef.Share(), TimeSpan.Zero, TimeSpan.Zero, null).Own<IVideoFrame>();
    videoFilterChain.Push(frame);
    // Only one TryReceive is made. A chain that holds frames back before emitting throws here even
    // though output would arrive later.
    if (videoFilterChain.TryReceive(out var outputFrame) && outputFrame.HasValue)
    {
      // The received frame is released, while the shared image returned to the caller stays alive.
      using var outputFrameRef = outputFrame.Value;
      return outputFrameRef.Value.ShareImage();
    }

    throw new VideoFilteringException("Failed to filter single video frame. Received no output from filter chain");
  }

  /// <summary>
  ///   Pushes <paramref name="videoFrame" /> through the filter chain and returns the resulting frame; the input is disposed.
  /// </summary>
  public static Ref<IVideoFrame> PushAndGetSingle(this IVideoFilterChain videoFilterChain, Ref<IVideoFrame> videoFrame)
  {
    using var frame = videoFrame; // Release our original reference when done

    // A shared copy is pushed so that disposing the parameter does not end the caller's frame
    // inside the chain.
    videoFilterChain.Push(videoFrame.Share());
    if (videoFilterChain.TryReceive(out var outputFrame) && outputFrame.HasValue)
      return outputFrame.Value;

    throw new VideoFilteringException("Failed to filter single video frame. Received no output from filter chain");
  }


  /// <summary>
  ///   Pushes <paramref name="videoFrame" /> through the filter chain and drains all available output frames.
  ///   The input is disposed.
  /// </summary>
  public static List<Ref<IVideoFrame>> PushAndGetAll(this IVideoFilterChain videoFilterChain, Ref<IVideoFrame> videoFrame)
  {
    using var frame = videoFrame; // Release our original reference when done

    videoFilterChain.Push(videoFrame.Share());

    var outputFrames = new List<Ref<IVideoFrame>>();
    // The loop drains until TryReceive returns false. The caller owns and must dispose every
    // returned Ref.
    while (videoFilterChain.TryReceive(out var outputFrame))
      if (outputFrame.HasValue)
        outputFrames.Add(outputFrame.Value);

    return outputFrames;
  }

  public static List<Ref<NativeImage>> PushAndGetAll(this IVideoFilterChain videoFilterChain, Ref<NativeImage> imageRef)
  {
    using var image = imageRef; // Release our original reference when done

    var frame = new VideoFrame(imageRef.Share(), TimeSpan.Zero, TimeSpan.Zero, null).Own<IVideoFrame>();
    videoFilterChain.Push(frame);

    var outputFrames = new List<Ref<NativeImage>>();
    while (videoFilterChain.TryReceive(out var outputFrame))
      if (outputFrame.HasValue)
        using (outputFrame.Value)
          outputFrames.Add(outputFrame.Value.Value.ShareImage());

    return outputFrames;
  }
}
