/*
 * Collects raw MediaSample frames into a ring buffer in one of two modes, watches the drop rate,
 * and raises NewFrame for each good frame. In CopyBufferDeepCopyToRingBuffer mode, every incoming
 * sample is copied into a fresh ring buffer entry. In DirectIntoRingBuffer mode, the producer gets
 * an entry through DirectRingBufferGetEmptyBuffer and enqueues it itself, so the frame callback
 * only flags and announces it. Frame callbacks pass through DoStatCheck, which, after more than a
 * second, compares drops to receipts and reports HighDroppedFrameRate to the owner above 5%. A
 * monitor on this instance guards ring buffer access and Mode. A separate _locked flag blocks
 * changes to the buffer after LockAndPreallocateRingBuffer fixes its frame size and preallocates
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Video.Common;
using TelnoRen.Video.Common.Utils;
using TelnoRen.Video.Interfaces;
using TelnoRen.Services.Logging;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Interop.Win32;
using Buffer = TelnoRen.Video.Common.Buffer;
using IVideoErrorOwner = TelnoRen.Video.Interfaces.IVideoErrorOwner;

namespace TelnoRen.Video.DirectShow.Graph.CaptureX
{
    [Serializable]
    public class VideoFrameCollectorRawPtr : IVideoFrameCollectorLockable
    {
        /// <summary>
        /// Initial capacity, used until SetMaximumFrameRate or Resize replaces it.
        /// </summary>
        const int _defaultRingBufferFrames = 50;
        readonly ISCLogger _logger;
        readonly LoggingService _loggingService;
        readonly double _ringbufferSeconds;
        readonly IVideoErrorOwner _owner;

        public VideoFrameCollectorRawPtr(IVideoErrorOwner owner,
            LoggingService loggingService, double ringbufferSeconds)
        {
            _owner = owner;
            _loggingService = loggingService;
            _ringbufferSeconds = ringbufferSeconds;
            _logger = Log.Video;
            MemRingBuffer = new RingBuffer<MediaSample>(_defaultRingBufferFrames, _logger);
        }

        public RingBuffer<MediaSample> MemRingBuffer { get; private set; }

        /// <summary>
        /// Time of the last drop warning; it throttles warnings to one per half second.
        /// </summary>
        DateTime _lastFrameDropTime;
        /// <summary>
        /// These three fields hold the baseline of the current statistics window that DoStatCheck
        /// compares against.
        /// </summary>
        DateTime _lastStatCheckTime;
        uint _lastStatFramesDropped;
        uint _lastStatFramesReceived;
        VideoFrameCollectorModeEnum _mode;
        /// <summary>
        /// Set by Lock and cleared by Unlock. While it is set, ReleaseFrames, Clear, Resize and
        /// SetConstantSizeBuffers throw.
        /// </summary>
        bool _locked;
        double _maximumFps;

        public void Dispose()
        {
            lock (this)
            {
                MemRingBuffer.Dispose();
                // After disposal, any member that reaches MemRingBuffer hits a null reference, so
                // the instance must not be used again.
                MemRingBuffer = null;
            }
        }

        public void FrameReceived(MediaSample mediaSample)
        {
            // The counters and the statistics check run before taking the monitor, so only the
            // buffer work is serialized.
            DateTime now = DateTime.Now;
            NumFramesReceived++;
            DoStatCheck(now);

            lock (this)
            {
                HandleNewFrame(mediaSample);
            }
        }

        public void FrameDropped(MediaSample mediaSample)
        {
            DateTime now = DateTime.Now;
            NumFramesDropped++;
            DoStatCheck(now);

            // For example, after a warning at time T, further drops stay silent until the first
            // drop more than 500 ms after T.
            if((now - _lastFrameDropTime) > 500.ms())
            {
                _logger.WarnFormat("VideoFrameCollectorRawPtr.FrameCallback: dropped frame ({0} so far)", NumFramesDropped);
                _lastFrameDropTime = now;
            }

            lock (this)
            {
                // Dropped samples are still handled, but with dataOk false. They are stored or
                // flagged that way, and NewFrame is not raised for them.
                HandleNewFrame(mediaSample, false);
            }
        }

        public void FramesDropped(uint num)
        {
            // A batch of drops is counted without storing anything, then checked against the
            // drop-rate limit.
            NumFramesDropped += num;

            DateTime now = DateTime.Now;
            DoStatCheck(now);
        }

        public uint NumFramesReceived { get; private set; }
        public uint NumFramesDropped { get; private set; }

        public IEnumerable<IVideoFrame> GetFramesFromQueue(TimeSpan start, TimeSpan stop)
        {
            // Held for the whole query, so frames cannot be enqueued or resized away between the
            // snapshot and the filtered read.
            lock (this)
            {
                List<MediaSample> allFrames = MemRingBuffer.GetAllFrames();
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
                List<MediaSample> videoFrames = MemRingBuffer.GetFrames(frame => start <= frame.MediaTimeStart && frame.MediaTimeStart <= stop);
                videoFrames.Sort((a, b) => (int)(a.MediaTimeStart.Ticks / 1000) - (int)(b.MediaTimeStart.Ticks / 1000));
                return videoFrames;
            }
        }

        public void ReleaseFrames(IEnumerable<MediaSample> encodingFrames)
        {
            // The lock flag is checked without taking the monitor, unlike in Resize.
            if (_locked) throw new Exception("VideoFrameCollectorRawPtr is locked");

            MemRingBuffer.ReleaseFrames(encodingFrames);
        }

        public void Clear()
        {
            if (_locked) throw new Exception("VideoFrameCollectorRawPtr is locked");

            MemRingBuffer.Clear();
        }

        public void SetMaximumFrameRate(double fps)
        {
            _maximumFps = fps;

            // allow calibration time, keeping N sconds of frames in buffer @fps
            int fullBufferCount = (int)Math.Ceiling(fps * _ringbufferSeconds);
            // Capacity is ceil(fps × seconds), with a floor of 10. For example, 25 fps × 4 s gives
            // 100.
            Resize(Math.Max(fullBufferCount, 10));
        }

        public void Resize(int bufferFrames)
        {
            lock (this)
            {
                if (_locked) throw new Exception("VideoFrameCollectorRawPtr is locked");

                MemRingBuffer.Resize(bufferFrames);
            }
        }

        public int QueueSize
        {
            get
            {
                lock (this)
                {
                    return MemRingBuffer.QueueSize;
                }
            }
        }

        public int QueueCapacity
        {
            get
            {
                lock (this)
                {
                    return MemRingBuffer.QueueCapacity;
                }
            }
        }
        public VideoFrameCollectorModeEnum Mode
        {
            get
            {
                lock (this)
                {
                    return _mode;
                }
            }
            set
            {
                lock (this)
                {
                    _mode = value;
                }
            }
        }

        public IEnumerable<IVideoFrame> GetQueueCopy()
        {
            lock (this)
            {
                return MemRingBuffer.GetQueueCopy();
            }
        }

        /// <summary>
        /// Usable only in DirectIntoRingBuffer mode. The producer fills the returned entry, hands
        /// it to DirectRingBufferEnqueueBuffer, and then calls FrameReceived, which announces it
        /// without enqueuing it again.
        /// </summary>
        public MediaSample DirectRingBufferGetEmptyBuffer(uint frameSize)
        {
            lock (this)
            {
                if (Mode != VideoFrameCollectorModeEnum.DirectIntoRingBuffer)
                {
                    throw new NotSupportedException(
                        "You can not use the DirectRingBuffer methods when not in DirectIntoRingBuffer mode!");
                }

                return MemRingBuffer.GetEmptyBuffer(frameSize);
            }
        }
        /// <summary>
        /// Enqueues a sample filled by the producer, under the same mode check as
        /// DirectRingBufferGetEmptyBuffer.
        /// </summary>
        public void DirectRingBufferEnqueueBuffer(MediaSample mediaSample)
        {
            lock (this)
            {
                if (Mode != VideoFrameCollectorModeEnum.DirectIntoRingBuffer)
                {
                    throw new NotSupportedException("You can not use the DirectRingBuffer methods when not in DirectIntoRingBuffer mode!");
                }

                MemRingBuffer.EnqueueFrame(mediaSample);
            }
        }

        public void Start()
        {
            NumFramesReceived = 0;
            NumFramesDropped = 0;
            _lastStatFramesDropped = 0;
            _lastStatFramesReceived = 0;

            // Both timers start now, so the first statistics window and the first drop warning are
            // measured from Start.
            _lastFrameDropTime = _lastStatCheckTime = DateTime.Now;
        }

        public void Stop()
        {
            // Unlike Start, Stop leaves the two timestamps untouched.
            NumFramesReceived = 0;
            NumFramesDropped = 0;
            _lastStatFramesDropped = 0;
            _lastStatFramesReceived = 0;
        }

        /// <summary>
        /// Pins the allocator's minimum and maximum to bufferSize with over-allocation turned off,
        /// so that every entry is requested at that one size. It throws once locked, which is why
        /// LockAndPreallocateRingBuffer calls it before Lock.
        /// </summary>
        public void SetConstantSizeBuffers(uint bufferSize)
        {
            if (_locked) throw new Exception("locked");

            BufferSize = bufferSize;
            MemRingBuffer.Allocator.UseOverAllocation = false;
            MemRingBuffer.Allocator.MaxBufferSize = bufferSize;
            MemRingBuffer.Allocator.MinBufferSize = bufferSize;
        }
        public uint BufferSize { get; private set; }

        /// <summary>
        /// Raised from HandleNewFrame while the monitor on this instance is held. Handlers on other
        /// threads that call into the collector block until the handler returns.
        /// </summary>
        public event Action<MediaSample> NewFrame;

        /// <summary>
        /// Runs only from frame callbacks, and only after more than 1 s since the last check. For
        /// example, 3 dropped against 50 received gives 0.06, which is over 0.05, so a warning is
        /// logged and the owner gets HighDroppedFrameRate. 2 against 50 gives 0.04 and passes. The
        /// baselines move forward on every check.
        /// </summary>
        void DoStatCheck(DateTime now)
        {
            TimeSpan timeSince = 1.s();

            if ((now - _lastStatCheckTime) > timeSince)
            {
                double droppedFromLast = NumFramesDropped - _lastStatFramesDropped;
                double receivedFromLast = NumFramesReceived - _lastStatFramesReceived;

                // This is double division. With zero received and some dropped, the ratio is
                // Infinity and triggers the error; with none of either, it is NaN, which compares
                // false and stays quiet.
                double percentDropped = droppedFromLast / receivedFromLast;
                if (percentDropped > 0.05)
                {
                    _logger.WarnFormat("VideoFrameCollectorRawPtr.DoStatCheck: frame dropping during last {0:0.00}s is {1:0.0%}, above limit of {2:0.0%}, dropped {3}, received {4}",
                        timeSince.TotalSeconds, percentDropped, 0.05, droppedFromLast, receivedFromLast);
                    _owner.FireError(new VideoError(VideoErrorEnum.HighDroppedFrameRate));
                }

                _lastStatFramesDropped = NumFramesDropped;
                _lastStatFramesReceived = NumFramesReceived;
                _lastStatCheckTime = now;
            }
        }

        /// <summary>
        /// Called only inside lock(this). A null sample is ignored.
        /// </summary>
        void HandleNewFrame(MediaSample videoFrame, bool dataOk = true)
        {
            if (videoFrame == null) return;

            switch (Mode)
            {
                case VideoFrameCollectorModeEnum.CopyBufferDeepCopyToRingBuffer:
                    // As in the copy path of the other collector, a zero BufferUsedSize means the
                    // whole BufferSize is copied and recorded as used.
                    if (videoFrame.BufferUsedSize > 0)
                    {
                        MediaSample mds = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferUsedSize);
                        Kernel32.CopyMemory(mds.BufferPtr, videoFrame.BufferPtr, (int)videoFrame.BufferUsedSize);
                        mds.BufferUsedSize = videoFrame.BufferUsedSize;
                        mds.MediaTimeStart = videoFrame.MediaTimeStart;
                        mds.MediaTimeEnd = videoFrame.MediaTimeEnd;
                        mds.MediaType = videoFrame.MediaType.DeepCopy();

                        MemRingBuffer.EnqueueFrame(mds);
                        // DataOk is set after enqueuing, but still under the caller's monitor, so
                        // readers that lock see it already set.
                        mds.DataOk = dataOk;
                        if (dataOk && NewFrame != null)
                        {
                            NewFrame(mds);
                        }
                    }
                    else
                    {
                        MediaSample mds = MemRingBuffer.GetEmptyBuffer(videoFrame.BufferSize);
                        Kernel32.CopyMemory(mds.BufferPtr, videoFrame.BufferPtr, (int)videoFrame.BufferSize);
                        mds.BufferUsedSize = videoFrame.BufferSize;
                        mds.MediaTimeStart = videoFrame.MediaTimeStart;
                        mds.MediaTimeEnd = videoFrame.MediaTimeEnd;
                        mds.MediaType = videoFrame.MediaType.DeepCopy();

                        MemRingBuffer.EnqueueFrame(mds);
                        mds.DataOk = dataOk;
                        if (dataOk && NewFrame != null)
                        {
                            NewFrame(mds);
                        }
                    }
                    break;
                // The sample is expected to be in the buffer already, through
                // DirectRingBufferEnqueueBuffer, so it is only flagged and announced.
                case VideoFrameCollectorModeEnum.DirectIntoRingBuffer:
                    // should already be enqueued!
                    videoFrame.DataOk = dataOk;
                    if (dataOk && NewFrame != null)
                    {
                        NewFrame(videoFrame);
                    }
                    break;
                default:
                    // Any other Mode value fails the frame callback.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region IVideoFrameCollectorLockable Members

        /// <summary>
        /// Not reentrant: a second Lock throws until Unlock is called. Unlock clears the flag
        /// unconditionally.
        /// </summary>
        public void Lock()
        {
            if (_locked) throw new Exception("VideoFrameCollectorRawPtr already locked");

            _locked = true;
        }

        public void Unlock()
        {
            _locked = false;
        }

        /// <summary>
        /// The order matters. The buffers are fixed to framesize first, because
        /// SetConstantSizeBuffers throws once locked. Then the collector is locked, every slot is
        /// allocated at framesize, and the full list of entries is returned.
        /// </summary>
        public IList<MediaSample> LockAndPreallocateRingBuffer(uint framesize)
        {
            SetConstantSizeBuffers(framesize);

            Lock();

            MemRingBuffer.AllocateAllFrames(framesize);

            return MemRingBuffer.GetAllFrames();
        }
        #endregion
    }
}
