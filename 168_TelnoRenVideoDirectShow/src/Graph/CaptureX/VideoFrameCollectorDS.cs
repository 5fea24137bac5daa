/*
 * Keeps its own copies of incoming video frames in a ring buffer, so that the frames in a time
 * window can later be fetched, sorted by start time, and released. The MediaSample callback counts
 * the frame and casts it to reach the IVideoFrame overload, which does the copying. That overload
 * takes an empty ring buffer entry sized to the payload, copies the raw bytes and timing, and
 * enqueues the entry. SetMaximumFrameRate resizes the buffer to hold the configured number of
 * seconds of frames. Most rendering members of the endpoint interface throw NotSupportedException,
 * and Mode is fixed at deep copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using TelnoRen.Video.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Interop.Win32;
using Buffer = TelnoRen.Video.Common.Buffer;
using IVideoErrorOwner = TelnoRen.Video.Interfaces.IVideoErrorOwner;

namespace TelnoRen.Video.DirectShow.Graph.CaptureX
{
    [Serializable]
    public class VideoFrameCollectorDS : IVideoEndpointDS, IVideoElementRawBitmapPtr
    {
        readonly ISCLogger _logger;
        readonly IVideoErrorOwner _owner;
        readonly LoggingService _loggingService;
        /// <summary>
        /// Seconds of video that SetMaximumFrameRate sizes the ring buffer to hold.
        /// </summary>
        readonly double _ringbufferSeconds;

        public VideoFrameCollectorDS(IVideoErrorOwner owner,
            LoggingService loggingService, double ringbufferSeconds)
        {
            _owner = owner;
            _loggingService = loggingService;
            _ringbufferSeconds = ringbufferSeconds;
            _logger = Log.Video;
            // Starts at 150 frames until SetMaximumFrameRate or Resize changes the capacity.
            _memRingBuffer = new RingBuffer<MediaSampleDS>(150, _logger);
        }

        readonly RingBuffer<MediaSampleDS> _memRingBuffer;
        double _maximumFrameRate;

        /// <summary>
        /// Only the ring buffer is disposed; the owner, logging service and logger passed in or
        /// fetched are left alone.
        /// </summary>
        public void Dispose()
        {
            MemRingBuffer.Dispose();
        }

        // DirectShow frame converter has copied the buffer
        public void FrameReceived(MediaSample videoFrame)
        {
            // The counter is bumped before the null check in the other overload, so a null sample
            // is counted but never stored.
            NumFramesReceived++;

            // The cast is required: with a MediaSample argument, overload resolution would pick
            // this same method and recurse forever. The IVideoFrame overload does not touch the
            // counters.
            FrameReceived((IVideoFrame)videoFrame);
        }

        public void FrameDropped(MediaSample mediaSample)
        {
            // Dropped frames are only counted; nothing is stored for them.
            NumFramesDropped++;
        }

        public void FramesDropped(uint num)
        {
            // Adds a batch of drops reported at once.
            NumFramesDropped += num;
        }

        public void FrameReceived(IVideoFrame videoFrame)
        {
            // A null frame is ignored without counting or logging.
            if (videoFrame != null)
            {
                MediaSampleDS mds;

                // A positive BufferUsedSize limits the copy to the used bytes. When it is zero,
                // the whole BufferSize is taken as payload. For example, used 0 and size 614400
                // copies 614400 bytes and records 614400 as the used size.
                if (videoFrame.BufferUsedSize > 0)
                {
                    // The entry is requested at exactly the copy length, so CopyMemory stays
                    // inside the destination buffer.
                    mds = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferUsedSize);
                    Kernel32.CopyMemory(mds.BufferPtr, videoFrame.BufferPtr, (int)videoFrame.BufferUsedSize);
                    mds.BufferUsedSize = videoFrame.BufferUsedSize;
                    mds.MediaTimeStart = videoFrame.MediaTimeStart;
                    mds.MediaTimeEnd = videoFrame.MediaTimeEnd;
                    mds.MediaType = videoFrame.MediaType.DeepCopy();

                    // Enqueued only after bytes, timing and media type are all filled in, so a
                    // reader of the queue never sees a half-written entry.
                    MemRingBuffer.EnqueueFrame(mds);
                }
                else
                {
                    mds = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferSize);
                    Kernel32.CopyMemory(mds.BufferPtr, videoFrame.BufferPtr, (int)videoFrame.BufferSize);
                    mds.BufferUsedSize = videoFrame.BufferSize;
                    mds.MediaTimeStart = videoFrame.MediaTimeStart;
                    mds.MediaTimeEnd = videoFrame.MediaTimeEnd;
                    mds.MediaType = videoFrame.MediaType.DeepCopy();

                    MemRingBuffer.EnqueueFrame(mds);
                }
            }
        }

        #region IVideoEndpointDS

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public VideoPixelFormat InternalPixelFormat
        {
            get { throw new NotSupportedException(); }
        }

        public RingBuffer<MediaSampleDS> MemRingBuffer
        {
            get { return _memRingBuffer; }
        }

        public bool RenderingEnabled
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            set { throw new NotSupportedException(); }
        }

        public int PixelHeight
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
        }

        public int PixelWidth
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
        }

        public double ImageStretchX
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            set { throw new NotSupportedException(); }
        }

        public double ImageStretchY
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            set { throw new NotSupportedException(); }
        }

        public double ImageRotationAngle
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            set { throw new NotSupportedException(); }
        }

        public bool Flip
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
        }

        public bool Mirror
        {
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            get { throw new NotSupportedException(); }
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public ImageProcessingTransforms SourceImageTransforms
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Nothing is drawn, so there is no frame to clear.
        /// </summary>
        public void ClearFrame()
        {
        }

        public VideoRendererTypeEnum VideoRendererType
        {
            get { return VideoRendererTypeEnum.DirectX9; }
        }

        public IVideoElement VideoElement
        {
            // The collector serves as its own video element.
            get { return this; }
        }

        /// <summary>
        /// The frames whose start time lies in the inclusive range [start, stop] are returned in
        /// ascending start order. The comparer divides ticks (100 ns) by 1000, so it orders at 0.1
        /// ms steps. For example, 1 s = 10,000,000 ticks becomes 10,000, and starts less than 1000
        /// ticks apart compare equal.
        /// </summary>
        public IEnumerable<IVideoFrame> GetFramesFromQueue(TimeSpan start, TimeSpan stop)
        {
            // This full snapshot feeds only the log line that reports the span of time the buffer
            // holds.
            List<MediaSampleDS> allFrames = MemRingBuffer.GetAllFrames();
            allFrames.Sort((a, b) => (int)(a.MediaTimeStart.Ticks / 1000) - (int)(b.MediaTimeStart.Ticks / 1000));
            if (allFrames.Count > 0)
            {
                _logger.DebugFormat("VideoFrameCollectorDS.GetFramesFromQueue: Video buffer  start/end: {0} {1}, total: {2}",
                    allFrames[0].MediaTimeStart, allFrames[allFrames.Count - 1].MediaTimeStart,
                    allFrames[allFrames.Count - 1].MediaTimeStart - allFrames[0].MediaTimeStart);
            }
            else
            {
                _logger.ErrorFormat("VideoFrameCollectorDS.GetFramesFromQueue: Video buffer has no frames!");
            }
            // Both bounds are inclusive, so frames starting exactly at start or at stop are
            // returned.
            List<MediaSampleDS> videoFrames = MemRingBuffer.GetFrames(
                delegate (MediaSampleDS frame) { return start <= frame.MediaTimeStart && frame.MediaTimeStart <= stop; });
            videoFrames.Sort((a, b) => (int)(a.MediaTimeStart.Ticks / 1000) - (int)(b.MediaTimeStart.Ticks / 1000));
            return videoFrames;
        }

        /// <summary>
        /// Each sample is cast to MediaSampleDS as it is enumerated, so passing samples that did
        /// not come from this collector raises InvalidCastException.
        /// </summary>
        public void ReleaseFrames(IEnumerable<MediaSample> encodingFrames)
        {
            MemRingBuffer.ReleaseFrames(encodingFrames.Select(a => (MediaSampleDS)a));
        }

        public void Clear()
        {
            MemRingBuffer.Clear();
        }

        /// <summary>
        /// Capacity is ceil(fps × seconds), with a floor of 10. For example, 29.97 fps × 5 s =
        /// 149.85 gives 150, while 1 fps × 2 s = 2 is raised to 10.
        /// </summary>
        public void SetMaximumFrameRate(double fps)
        {
            _maximumFrameRate = fps;

            // allow calibration time, keeping N sconds of frames in buffer @fps
            int fullBufferCount = (int)Math.Ceiling(fps * _ringbufferSeconds);
            Resize(Math.Max(fullBufferCount, 10));
        }

        public void Resize(int bufferFrames)
        {
            MemRingBuffer.Resize(bufferFrames);
        }

        public int QueueSize
        {
            get { return MemRingBuffer.QueueSize; }
        }

        public int QueueCapacity
        {
            get { return MemRingBuffer.QueueCapacity; }
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public VideoFrameCollectorModeEnum Mode
        {
            // Always reports deep copy, matching what FrameReceived does; setting a mode is
            // refused.
            get { return VideoFrameCollectorModeEnum.CopyBufferDeepCopyToRingBuffer; }
            set { throw new NotSupportedException(); }
        }

        public uint NumFramesReceived { get; private set; }

        public uint NumFramesDropped { get; private set; }

        public IEnumerable<IVideoFrame> GetQueueCopy()
        {
            return MemRingBuffer.GetQueueCopy();
        }

        /// <summary>
        /// Direct writes into the ring buffer are not offered here; frames enter only through the
        /// copying FrameReceived path.
        /// </summary>
        public MediaSample DirectRingBufferGetEmptyBuffer(uint frameSize)
        {
            throw new NotSupportedException();
        }

        public void DirectRingBufferEnqueueBuffer(MediaSample mediaSample)
        {
            throw new NotSupportedException();
        }

        public void Start()
        {
            // Start resets only the counters; frames already in the ring buffer stay.
            NumFramesReceived = 0;
            NumFramesDropped = 0;
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public void Stop()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
