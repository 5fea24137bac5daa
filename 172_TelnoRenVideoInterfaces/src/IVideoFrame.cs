/*
 * Describes a video frame backed by an unmanaged buffer: its pointer, allocated size and used
 * size, stride and first scan line. The frame also carries media start and end times, its
 * MediaType and the image transforms to apply, and Clone returns another IVideoFrame.
 */
using TelnoRen.Common;
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoFrame
    {
        MediaType MediaType { get; }

        /// <summary>
        /// BufferPtr can be set, while the sizes, stride and Scan0 are read-only.
        /// </summary>
        IntPtr BufferPtr { get; set; }

        UInt32 BufferSize { get; }

        UInt32 BufferUsedSize { get; }

        TimeSpan MediaTimeStart { get; set; }

        TimeSpan MediaTimeEnd { get; set; }

        Boolean DataOk { get; }

        Int32 Stride { get; }

        IntPtr Scan0 { get; }

        ImageProcessingTransforms ProcessingTransforms { get; set; }

        IVideoFrame Clone();
        
    }
}
