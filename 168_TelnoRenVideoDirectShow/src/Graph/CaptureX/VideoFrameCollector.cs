/*
 * Acts as a video endpoint that copies each incoming frame's bytes into a sample taken from a
 * 150-frame ring buffer, and lets callers pull back the buffered frames that fall inside a
 * media-time window. UpdateFrame is the producer path. GetFramesFromQueue, ReleaseFrames, Clear
 * and Resize are the consumer and management path. The ring buffer is the only state these paths
 * share. The display properties are plain settable values that this class itself never reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities.Interop.Win32;

namespace TelnoRen.Video.DirectShow.Graph.CaptureX
{
    public class VideoFrameCollector : IVideoEndpointDS
    {
        private readonly ISCLogger _logger;
        private readonly LoggingService _loggingService;
        private readonly RingBuffer<MediaSampleDS> _memRingBuffer;

        public VideoFrameCollector(LoggingService loggingService)
        {
            _loggingService = loggingService;
            _logger = Log.Video;
            // The ring buffer starts with room for 150 frames, and Resize can change that later;
            // its allocator logs through the same video logger.
            _memRingBuffer = new RingBuffer<MediaSampleDS>(150, _logger) {Allocator = new MemoryAllocator<MediaSampleDS>(_logger)};
        }

        #region IDisposable Implementation

        // Implement IDisposable.
        public void Dispose()
        {
            // The ring buffer is the only resource released here; all other members are plain
            // values.
            MemRingBuffer.Dispose();
        }

        #endregion // IDisposable Implementation

        public bool RenderingEnabled { get; set; }

        #region IVideoElement

        public int PixelHeight { get; set; }
        public int PixelWidth { get; set; }

        public double ImageStretchX { get; set; }

        public bool Flip { get; set; }

        public bool Mirror { get; set; }
        #endregion //IVideoElement
        #region IVideoEndPoint

        public void ClearFrame()
        {
        }

        /// <summary>
        /// A null frame is ignored. Otherwise the frame's bytes are copied into a buffer owned by
        /// the ring, so the stored sample carries its own copy of the frame data together with its
        /// timing and media type.
        /// </summary>
        public void UpdateFrame(IVideoFrame videoFrame)
        {
            if (videoFrame != null)
            {
                MediaSampleDS newMediaSample;
                // When the frame reports no used size (zero or less), the whole allocated buffer
                // is copied instead. For example, a frame with BufferUsedSize 0 and BufferSize
                // 614400 yields a 614400-byte sample whose BufferUsedSize is also set to 614400.
                if (videoFrame.BufferUsedSize > 0)
                {
                    newMediaSample = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferUsedSize);
                    // The size is cast to int for CopyMemory, so a frame larger than int.MaxValue
                    // bytes cannot be copied correctly.
                    Kernel32.CopyMemory(newMediaSample.BufferPtr, videoFrame.BufferPtr, (int) videoFrame.BufferUsedSize);

                    // Fill additional MediaSample properties
                    newMediaSample.BufferUsedSize = videoFrame.BufferUsedSize;
                    newMediaSample.MediaTimeStart = videoFrame.MediaTimeStart;
                    newMediaSample.MediaTimeEnd = videoFrame.MediaTimeEnd;
                    newMediaSample.MediaType = videoFrame.MediaType;
                    // Only frames that implement IVideoFrameDS supply a DirectShow media type; for
                    // any other frame this assignment is skipped.
                    if (videoFrame is IVideoFrameDS)
                    {
                        var videoFrameDS = (IVideoFrameDS)videoFrame;
                        newMediaSample.MediaTypeDS = videoFrameDS.MediaTypeDS;
                    }
                    MemRingBuffer.EnqueueFrame(newMediaSample);
                }
                else
                {
                    newMediaSample = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferSize);
                    Kernel32.CopyMemory(newMediaSample.BufferPtr, videoFrame.BufferPtr, (int) videoFrame.BufferSize);

                    // Fill additional MediaSample properties
                    newMediaSample.BufferUsedSize = videoFrame.BufferSize;
                    newMediaSample.MediaTimeStart = videoFrame.MediaTimeStart;
                    newMediaSample.MediaTimeEnd = videoFrame.MediaTimeEnd;
                    newMediaSample.MediaType = videoFrame.MediaType;
                    if (videoFrame is IVideoFrameDS)
                    {
                        var videoFrameDS = (IVideoFrameDS) videoFrame;
                        newMediaSample.MediaTypeDS = videoFrameDS.MediaTypeDS;
                    }
                    MemRingBuffer.EnqueueFrame(newMediaSample);
                }
            }
        }

        public VideoPixelFormat InternalPixelFormat
        {
            // Reading this property always throws.
            get { throw new NotSupportedException(); }
        }

        public RingBuffer<MediaSampleDS> MemRingBuffer
        {
            get { return _memRingBuffer; }
        }

        #endregion // IVideoEndPoint

        public VideoRendererTypeEnum VideoRendererType
        {
            get { return VideoRendererTypeEnum.VideoCollector; }
        }

        public IVideoElement VideoElement { get { return this; } }

        /// <summary>
        /// Returns the buffered frames whose media start time lies between start and stop, sorted by time
        /// </summary>
        public IList<MediaSampleDS> GetFramesFromQueue(TimeSpan start, TimeSpan stop)
        {
            // This sorted snapshot of every frame is used only to log the buffer's time span.
            List<MediaSampleDS> allFrames = MemRingBuffer.GetAllFrames();
            allFrames.Sort((a, b) => a.MediaTimeStart.CompareTo(b.MediaTimeStart));

            if (allFrames.Count > 0)
            {
                // This logs the earliest and latest start times and the gap between them.
                _logger.Debug("VideoFrameCollector: Video buffer  start/end: {0} {1}, total: {2}", allFrames[0].MediaTimeStart, allFrames[allFrames.Count - 1].MediaTimeStart, allFrames[allFrames.Count - 1].MediaTimeStart - allFrames[0].MediaTimeStart);
            }
            else
            {
                _logger.Error("VideoFrameCollector: Video buffer has no frames!");
            }

            // Both ends of the window are inclusive, so with a window of 2s to 3s, frames starting
            // at exactly 2s or 3s are returned.
            List<MediaSampleDS> frames = MemRingBuffer.GetFrames(frame => start <= frame.MediaTimeStart && frame.MediaTimeStart <= stop);
            // The matching frames are sorted here so the caller receives them in ascending media
            // start time.
            frames.Sort( (a,b) => a.MediaTimeStart.CompareTo(b.MediaTimeStart));
            return frames;
        }

        public void ReleaseFrames(IEnumerable<MediaSampleDS> encodingFrames)
        {
            // Hands frames obtained from GetFramesFromQueue back to the ring buffer.
            MemRingBuffer.ReleaseFrames(encodingFrames);
        }

        public void Clear()
        {
            MemRingBuffer.Clear();
        }

        public void Resize(int bufferFrames)
        {
            MemRingBuffer.Resize(bufferFrames);
        }
    }
}
