/*
 * Video frame whose image lives in a shared memory section; the image goes to the base frame as a
 * plain NativeImage, and the typed reference is kept so callers can reach the section.
 */
using System;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.GUI.WPF.InteropBitmap;

internal sealed class VideoFrameMemorySection : VideoFrameBase
{
    public VideoFrameMemorySection(Ref<NativeImageMemorySection> image, ImageMediaType mediaType,
        TimeSpan mediaTimeStart, TimeSpan mediaTimeEnd, ImageProcessingTransforms? processingTransforms, InterlaceOptions interlaced) : base(
        image.Cast<NativeImage>(), mediaType, mediaTimeStart, mediaTimeEnd, processingTransforms, interlaced) =>
        Image = image;

    public Ref<NativeImageMemorySection> Image { get; }
}
