using System;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using ReactiveUI;
using Splat;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF;

/// <summary>
/// Turns decoded frames into a drawable render source for the WPF display.
/// </summary>
interface IRenderSourceFactory : IReactiveObject, IEnableLogger, IDisposable
{
    bool ProcessVideoFrame(Ref<IVideoFrame>? videoFrame, ImageProcessingTransforms imageFilterTransforms);

    /// <summary>
    /// Attempts to process video frames with temporal deinterlacing context available.
    /// </summary>
    bool ProcessVideoFrameWithTemporal(
        Ref<IVideoFrame>? videoFrame,
        Ref<NativeImage>? temporalPrev,
        Ref<NativeImage>? temporalNext,
        int fieldParity,
        ImageProcessingTransforms imageFilterTransforms)
    {
        // Default: dispose temporal refs (they're owned by us) and fall back to base
        temporalPrev?.Dispose();
        temporalNext?.Dispose();
        return ProcessVideoFrame(videoFrame, imageFilterTransforms);
    }

    void NotifyClear();

    IRenderSource RenderSource { get; }
}
