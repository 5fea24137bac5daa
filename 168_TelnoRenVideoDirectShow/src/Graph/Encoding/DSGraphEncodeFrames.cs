/*
 * Turns an in-memory list of video frames into an encoded file by feeding them one at a time into
 * a DirectShow graph built around a push-source filter. The constructor sorts the frames by start
 * time, checks that they share one pixel format, pads gaps with cloned frames and picks an output
 * pixel format. Graph creation and rendering then chain the push source through optional
 * decompressor, converter and deflicker filters into a tee that feeds any video renderers and the
 * encoder. While running, the push source calls back into SampleCallback or FakeSampleCallback,
 * which hand over the frame at index _videoFramesDelivered under _deliveryThreadLock. Progress,
 * frame and finish or abort notifications go out through lock-free events, and Stop sets _abort so
 * that later callbacks stop delivering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Video.DirectShow.GraphComponents;
using TelnoRen.Video.DirectShow.GraphComponents.Encoder;
using TelnoRen.Video.DirectShow.Misc;
using TelnoRen.Video.DirectShow.Definitions;
using TelnoRen.Video.DirectShow.Definitions.TelnoRen.DShowPushSource;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Common;
using TelnoRen.Video.Utilities;
using Buffer = TelnoRen.Video.Common.Buffer;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.DirectShow.Graph.Encoding
{
	public class DSGraphEncodeFrames : DSGraph, IGraphEncodeFrames, IVideoViewEndpoint, IGenericSampleCB
	{
		#region PRIVATE MEMBER VARIABLES
		/// <summary>
		/// Taken from Log.Video in the constructor and used by every method that reports frame
		/// statistics, delivery counts or failures.
		/// </summary>
		private readonly ISCLogger _logger;
		private readonly PixelFormatVideoConverter _pixelFormatVideoConverter;
	    /// <summary>
	    /// Pixel formats that can be pushed as they are. Any other source format is converted to
	    /// the first entry, Bgr24.
	    /// </summary>
	    private readonly List<VideoPixelFormat> _legalOutputFormats = new List<VideoPixelFormat>
	                                                                      {
	                                                                          VideoPixelFormat.Bgr24,
	                                                                          VideoPixelFormat.Bgra32, 
	                                                                          VideoPixelFormat.Huffyuv,
                                                                              VideoPixelFormat.DVSD,
                                                                              VideoPixelFormat.MJPEG,
	                                                                      };
	    /// <summary>
	    /// Set by Stop and cleared by Run. SampleCallback reads it under _deliveryThreadLock, so a
	    /// sample that is already being delivered finishes first.
	    /// </summary>
	    private bool _abort;
		/// <summary>
		/// Serializes SampleCallback and FakeSampleCallback, which both read VideoFrames at
		/// _videoFramesDelivered, and the increment that DeliverSample makes to that index.
		/// </summary>
		private readonly object _deliveryThreadLock = new object();
		private IBaseFilter _cDecompressor;
		private IBaseFilter _cTeeFilter;
		private IBaseFilter _cVideoSourceFilter;
		private List<IVideoFrame> _videoFrames;
		/// <summary>
		/// Index of the next frame to push. It is reset to 0 in Run and advanced once for each
		/// frame delivered, which also drives the sample timestamps and the progress value.
		/// </summary>
		private int _videoFramesDelivered;
		/// <summary>
		/// Set when the graph reports EventCode.Paused.
		/// </summary>
		private readonly ManualResetEvent _start = new ManualResetEvent(false);
		private Action _onEncodingFinished;
		private Action _onEncodingAborted;
		private Action<double> _onEncodingProgress;
		private Action<IVideoFrame> _onEncodingFrame;
		/// <summary>
		/// Built once in ConfigurePusher from the first frame, stamped on every sample in
		/// DeliverSample, and freed in CustomGraphDestruction.
		/// </summary>
		private DirectShowLib.AMMediaType _pushSamplesMediaType;
        private readonly DSFilterVideoConverter _videoConverter = new DSFilterVideoConverter();
		private IBaseFilter _cDeflickerFilter;
        #endregion
		#region CONSTRUCTOR
		/// <summary>
		/// Validates the inputs, normalizes the frame list and fixes the pixel formats.
		/// SourceSettingsEncoding is given a default here, but SourceSettingsCommon is never
		/// assigned in this class, yet CustomGraphCreation reads it.
		/// </summary>
		public DSGraphEncodeFrames(ISynchronizeInvoke comOwner, IWindowMessageHandler windowMessageHandler, IEnumerable<IVideoFrame> videoFrames) : base(comOwner, windowMessageHandler)
		{
			_logger = Log.Video;
			SourceSettingsEncoding = new VideoSourceSettingsEncoding();
		    if (comOwner == null)
		    {
		        throw new ArgumentNullException("comOwner");
		    }
		    if (windowMessageHandler == null)
		    {
		        throw new ArgumentNullException("windowMessageHandler");
		    }
			if (videoFrames == null)
			{
                throw new ArgumentNullException("videoFrames");
			}
			// Goes through the VideoFrames setter, so the list is copied and sorted by
			// MediaTimeStart before any of the checks below run.
			VideoFrames = videoFrames.ToList();
			if (!(VideoFrames.Any()))
			{
				throw new Exception("No video frames in list");
			}
			// The first frame decides the source format. A single frame in any other format makes
			// the constructor throw.
			SourcePixelFormat = VideoFrames.First().MediaType.PixelFormat;
			if (VideoFrames.Any(videoFrame => videoFrame.MediaType.PixelFormat != SourcePixelFormat))
			{
				throw new Exception("All video frames must be the same pixel format");
			}
			UseCompressor = true;
		    UseDecompressor = true;
			// Statistics built from the start times give TimePerFrame and FramesPerSecond, which
			// later set the sample timing and AvgTimePerFrame.
			VideoFramesStats = new VideoFramesStats(VideoFrames.Select(a => a.MediaTimeStart).ToList());
			_logger.Info(VideoFramesStats.Analysis);
			if (VideoFramesStats.Warning != null)
			{
				_logger.WarnFormat(VideoFramesStats.Warning);
			}
			var droppedFramesCheckResult = CheckForAndCorrectDroppedFrames(VideoFrames);
			// Two or fewer padding frames are ignored and the original list is kept. Only a larger
			// count replaces the frames and rebuilds the statistics.
			if (droppedFramesCheckResult.Item2 > 2)
			{
				_logger.Warn(string.Format("DSGraphEncodeFrames(): Detected {0} dropped frames in videoframes, adding padding frames", droppedFramesCheckResult.Item2));
				// The setter re-sorts the list, so each padding clone, whose times fall inside its
				// gap, lands between its neighbours.
				VideoFrames = droppedFramesCheckResult.Item1;
				VideoFramesStats = new VideoFramesStats(VideoFrames.Select(a => a.MediaTimeStart).ToList());
				_logger.Info(VideoFramesStats.Analysis);
				if (VideoFramesStats.Warning != null)
				{
					_logger.WarnFormat(VideoFramesStats.Warning);
				}
			}
			// For example, a Bgr24 source is pushed as Bgr24, while a format outside the list gets
			// UsePixelConverter = true and is converted to Bgr24 in DeliverSample.
			UsePixelConverter = !_legalOutputFormats.Contains(SourcePixelFormat);
            if (UsePixelConverter)
            {
				OutputPixelFormat = _legalOutputFormats.First();
            }
            else
            {
                OutputPixelFormat = VideoFrames[0].MediaType.PixelFormat;
            }
			_pixelFormatVideoConverter = new PixelFormatVideoConverter();
	        // The graph is told not to create its own reference clock when it has none.
	        CreateOwnClockIfNoClock = false;
		}

        /// <summary>
        /// Checks for dropped frames, a dropped frame will be a frame that did not arrive at the expected time 
        /// based on the average framerate. The general error is that we sometimes tend to lose 2, then doubling every buffer,
        /// so we try to find out how many times we are off at every interval, and then inject extra frames equal 
        /// to the average
        /// </summary>
        /// <param name="videoFrames"></param>
        /// <returns></returns>
        private static Tuple<List<IVideoFrame>, int> CheckForAndCorrectDroppedFrames(IList<IVideoFrame> videoFrames)
        {
            // For each interval i, frame i is copied to the output. Its gap is divided by the
            // average gap without outliers and rounded by Convert.ToInt32, and one less than that
            // quotient gives the number of clones. For example, with an average of 40 ms, a 120 ms
            // gap gives 3 - 1 = 2 clones, at +40 and +80 ms. A 100 ms gap gives 2.5, which rounds
            // to even 2, and so yields 1 clone.
            var vframeStats = new VideoFramesStats(videoFrames);
            var newVideoFrames = new List<IVideoFrame>();
            int droppedFrames = 0;
            for (int i = 0; i < vframeStats.TimeBetweenFrames.Count; i++)
            {
                newVideoFrames.Add(videoFrames[i]);
                var timeBetweenFrame = vframeStats.TimeBetweenFrames[i];
                // A gap shorter than about half the average rounds to 0 and gives -1, which the
                // check below skips.
                var droppedFramesInInterval = Convert.ToInt32((timeBetweenFrame.Ticks / (double)vframeStats.AverageTimeBetweenFramesWithoutGaps.Ticks)) - 1;
                if (droppedFramesInInterval > 0)
                {
                    droppedFrames += droppedFramesInInterval;
                    for (int d = 0; d < droppedFramesInInterval; d++)
                    {
                        // The clone comes from the current frame, the one before the gap.
                        var referenceFrame = videoFrames[i];
                        // Clones share the image of the frame before the gap. Only their start and
                        // end times are shifted.
                        var newVideoFrame = referenceFrame.Clone();
                        // Each clone in a gap is shifted by one more average interval than the
                        // previous one, so the clones keep their order after sorting.
                        var shift = TimeSpan.FromTicks(vframeStats.AverageTimeBetweenFramesWithoutGaps.Ticks * (d + 1));
                        newVideoFrame.MediaTimeStart += shift;
                        newVideoFrame.MediaTimeEnd += shift;
                        newVideoFrames.Add(newVideoFrame);
                    }
                }
            }
            // The frame after the last gap is added last. Item2 counts padding frames only.
            newVideoFrames.Add(videoFrames[videoFrames.Count - 1]);
            // Item1 is the padded list, still unsorted until it passes through the VideoFrames
            // setter. Item2 is the count that the constructor compares against its threshold.
            return Tuple.Create(newVideoFrames, droppedFrames);
        }

        public VideoFramesStats VideoFramesStats { get; private set; }

	    private VideoPixelFormat OutputPixelFormat { get; set; }

		private IDSEncoder VideoEncoder { get; set; }

	    /// <summary>
	    /// The average gap across all frames. It is used both for the timestamps of delivered
	    /// samples and for AvgTimePerFrame in the media type.
	    /// </summary>
	    private TimeSpan TimePerFrame { get { return VideoFramesStats.AverageTimeBetweenFrames; } }
       
        /// <summary>
        /// Used only for logging. For example, a 40 ms average gives 1000 / 40 = 25 fps.
        /// </summary>
        private double FramesPerSecond { get { return 1000 / TimePerFrame.TotalMilliseconds; } }

		/// <summary>
		/// Read by SampleCallback to raise the delivery thread to Highest or drop it to BelowNormal
		/// on every sample.
		/// </summary>
		public bool Prioritized { get; set; }

        public bool UsePixelConverter { get; private set; }

		#endregion
		#region EVENTS
		/// <summary>
		/// Handlers are combined with a compare-and-swap loop rather than a lock. If another thread
		/// changes the field between the read and the swap, the loop retries with the newer
		/// delegate, so no subscription is lost.
		/// </summary>
		public event Action EncodingFinished
		{
			add
			{
				Action current = _onEncodingFinished;
				Action old;
				do
				{
					old = current;
					Action newValue = (Action)Delegate.Combine(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingFinished, newValue, old);
				} while (current != old);
			}
			// Uses the same retry loop as add, so a concurrent add is not overwritten by the
			// removal.
			remove
			{
				Action current = _onEncodingFinished;
				Action old;
				do
				{
					old = current;
					Action newValue = (Action)Delegate.Remove(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingFinished, newValue, old);
				} while (current != old);
			}
		}

		/// <summary>
		/// Raised from Stop. Completion also goes through Stop, so on a normal finish these
		/// handlers run just before those of EncodingFinished.
		/// </summary>
		public event Action EncodingAborted
		{
			add
			{
				Action current = _onEncodingAborted;
				Action old;
				do
				{
					old = current;
					Action newValue = (Action)Delegate.Combine(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingAborted, newValue, old);
				} while (current != old);
			}
			remove
			{
				Action current = _onEncodingAborted;
				Action old;
				do
				{
					old = current;
					Action newValue = (Action)Delegate.Remove(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingAborted, newValue, old);
				} while (current != old);
			}
		}

		/// <summary>
		/// Event received every time a frame is encoded, reports progress as a range between 0 and 1
		/// </summary>
		public event Action<double> EncodingProgress
		{
			// Same lock-free combine loop as EncodingFinished. Run raises 0.0 and DeliverSample
			// raises delivered / total after each frame.
			add
			{
				Action<double> current = _onEncodingProgress;
				Action<double> old;
				do
				{
					old = current;
					Action<double> newValue = (Action<double>)Delegate.Combine(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingProgress, newValue, old);
				} while (current != old);
			}
			remove
			{
				Action <double> current = _onEncodingProgress;
				Action<double> old;
				do
				{
					old = current;
					Action<double> newValue = (Action<double>)Delegate.Remove(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingProgress, newValue, old);
				} while (current != old);
			}
		}

		/// <summary>
		/// Event received every time a frame is handed to the encoder
		/// </summary>
		public event Action<IVideoFrame> EncodingFrame
		{
			// Same lock-free pattern. DeliverSample raises it with the source frame after that
			// frame's data has been written into the sample.
			add
			{
				Action<IVideoFrame> current = _onEncodingFrame;
				Action<IVideoFrame> old;
				do
				{
					old = current;
					Action<IVideoFrame> newValue = (Action<IVideoFrame>)Delegate.Combine(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingFrame, newValue, old);
				} while (current != old);
			}
			remove
			{
				Action<IVideoFrame> current = _onEncodingFrame;
				Action<IVideoFrame> old;
				do
				{
					old = current;
					Action<IVideoFrame> newValue = (Action<IVideoFrame>)Delegate.Remove(old, value);
					current = Interlocked.CompareExchange(ref _onEncodingFrame, newValue, old);
				} while (current != old);
			}
		}
		#endregion
		#region PUBLIC METHODS
		/// <summary>
		/// Resets the abort flag and delivery index under _syncRoot before starting the base graph,
		/// so no callback sees the state of an earlier run. It returns true whatever base.Run
		/// returns.
		/// </summary>
		public override bool Run()
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_syncRoot, ref lockTaken);
                if (VideoFrames == null || VideoFrames.Count == 0)
				{
					throw new Exception("No video frames to encode");
				}
				_abort = false;
				_videoFramesDelivered = 0;
				_logger.InfoFormat("DSGraphEncodeFrames: Starting encoding, {0} frames at {1:0.00} fps", VideoFrames.Count, FramesPerSecond); 
				if (_onEncodingProgress != null)
				{
					_onEncodingProgress(0.0);
				}
				// Started while _syncRoot is still held, so the reset above and the start of the
				// graph happen as one step relative to Stop.
				base.Run();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(_syncRoot);
				}
			}
			return true;
		}

        /// <summary>
        /// Only the flag is set under the lock. base.Stop and the abort event run after the lock is
        /// released.
        /// </summary>
        public override bool Stop()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(_syncRoot, ref lockTaken);
                _abort = true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_syncRoot);
                }
            }
            base.Stop();
            if (_onEncodingAborted != null)
            {
                _onEncodingAborted();
            }
            return true;
        }

		public IList<IVideoFrame> VideoFrames
		{
			get
			{
				return _videoFrames;
			}
			set
			{
				// Copies the incoming sequence, so later changes to the caller's collection do not
				// affect delivery, and then orders it by MediaTimeStart.
				_videoFrames = new List<IVideoFrame>(value);
				_videoFrames.Sort((IVideoFrame a, IVideoFrame b) =>  a.MediaTimeStart.CompareTo(b.MediaTimeStart));
			}
		}

		public string OutputFilename { get; set; }

		/// <summary>
		/// Called by the push source for each sample to fill. It returns 0 while frames remain and
		/// 1 after the last frame or once aborted. If DeliverSample throws, the error is logged and
		/// the HRESULT from DeliverSample, or -1 if none was returned, goes back to the caller.
		/// </summary>
		public int SampleCallback(IMediaSample pSample)
		{
			lock (_deliveryThreadLock)
			{
				int hr = -1;
				if (!_abort)
				{
					try
					{
						// Priority is set on the push source's calling thread every time, so a
						// change to Prioritized takes effect on the next sample.
						Thread.CurrentThread.Priority = Prioritized ? ThreadPriority.Highest : ThreadPriority.BelowNormal;
						hr = DeliverSample(pSample);
						DsError.ThrowExceptionForHR(hr);
					}
					catch (Exception e)
					{
						_logger.ErrorFormat("DSGraphEncodeFrames.SampleCallback failed to deliver samples: " + e);
					}
					finally
					{
						// The sample's COM reference is released only on the delivery path. An
						// aborted callback returns without touching pSample.
						ComUtils.FinalReleaseComObject(ref pSample);
					}
				}
				else
				{
					hr = 1;
					_logger.InfoFormat("DSGraphEncodeFrames.SampleCallback delivered {0}/{1} samples before aborting", _videoFramesDelivered, VideoFrames.Count);
				}
				return hr;
			}
		}

        /// <summary>
        /// Used when no conversion is needed. It hands the push source the current frame's own
        /// buffer pointer and size, taking BufferUsedSize before BufferSize, and DeliverSample
        /// later checks that the sample points at this same buffer.
        /// </summary>
        public int FakeSampleCallback(ref IntPtr ptr, ref int size)
        {
            lock (_deliveryThreadLock)
            {
                if (UsePixelConverter)
                {
                    // ConfigurePusher registers this callback with fake samples turned off when
                    // converting, so a call here in that mode is logged and refused with 1.
                    _logger.Error("DSGraphEncodeFrames.FakeSampleCallback: got FakeSampleCallback even though configured not to use fake samples");
                    return 1;
                }
                var videoFrame = VideoFrames[_videoFramesDelivered];
                ptr = videoFrame.BufferPtr;
                if (videoFrame.BufferUsedSize > 0)
                {
                    size = (int) videoFrame.BufferUsedSize;
                }
                else if (videoFrame.BufferSize > 0)
                {
                    size = (int) videoFrame.BufferSize;
                }
                else
                {
                    // Reached only when both sizes are 0, since they are cast from unsigned
                    // fields.
                    throw new Exception("Video frame has no buffer size (both usedsize and size is < 0)");
                }
            }
            return 0;
        }

		/// <summary>
		/// Fills one sample from VideoFrames[_videoFramesDelivered], advances the index and reports
		/// progress. It returns 1 once the last frame has been delivered and 0 otherwise. Any
		/// exception is logged and rethrown to SampleCallback.
		/// </summary>
		private int DeliverSample(IMediaSample pSample)
		{
			int hr = 0;
			try
			{
				var videoFrame = VideoFrames[_videoFramesDelivered];
				IntPtr ptrSample;
				hr = pSample.GetPointer(out ptrSample);
				DsError.ThrowExceptionForHR(hr);
				int sampleSize = pSample.GetSize();
                // Without conversion, the sample must wrap the buffer that FakeSampleCallback gave
                // out for this same frame.
                if(!UsePixelConverter && ptrSample != videoFrame.BufferPtr)
                    throw new Exception("pSample buffer ptr is not same as videoframe buffer ptr");
				var mediaSampleDS = videoFrame as MediaSampleDS;
				if (mediaSampleDS != null)
				{
					hr = pSample.SetSyncPoint(mediaSampleDS.IsSyncPoint);
					DsError.ThrowExceptionForHR(hr);
					hr = pSample.SetDiscontinuity(mediaSampleDS.IsDiscontinuity);
					DsError.ThrowExceptionForHR(hr);
					hr = pSample.SetPreroll(mediaSampleDS.IsPreroll);
					DsError.ThrowExceptionForHR(hr);
				}
				else
				{
					// Frames that carry no DirectShow flags are all marked as key frames, with no
					// discontinuity or preroll.
					hr = pSample.SetSyncPoint(true);
					DsError.ThrowExceptionForHR(hr);
					hr = pSample.SetDiscontinuity(false);
					DsError.ThrowExceptionForHR(hr);
					hr = pSample.SetPreroll(false);
					DsError.ThrowExceptionForHR(hr);
				}
				// Timestamps come from the frame index, not from the frame's own times, so padded
				// and uneven input plays at a steady rate. With 40 ms per frame (400,000 ticks of
				// 100 ns, the unit DirectShow also uses), frame 3 spans 1,200,000 to 1,600,000.
				DsLong timeStart = _videoFramesDelivered * TimePerFrame.Ticks;
				DsLong timeEnd = timeStart + TimePerFrame.Ticks;
				hr = pSample.SetTime(timeStart, timeEnd);
				DsError.ThrowExceptionForHR(hr);
				hr = pSample.SetMediaTime(timeStart, timeEnd);
				DsError.ThrowExceptionForHR(hr);
				hr = pSample.SetMediaType(_pushSamplesMediaType);
				DsError.ThrowExceptionForHR(hr);
				// The sample's buffer is wrapped in a MediaSample with the pushed media type, and
				// the converter writes the frame into it in the output format.
				if (UsePixelConverter)
				{
					var fakeMediaSample = new MediaSample();
					((Buffer)fakeMediaSample).BufferPtr = ptrSample;
					((Buffer)fakeMediaSample).BufferSize = (uint)sampleSize;
					fakeMediaSample.MediaType = new MediaTypeDS(_pushSamplesMediaType);
				    _pixelFormatVideoConverter.Convert(videoFrame, fakeMediaSample, true);
				}
				else
				{
                    // A frame whose used size is smaller than the sample copies only that many
                    // bytes and shortens the sample's data length to match.
                    if (videoFrame.BufferUsedSize > 0 && videoFrame.BufferUsedSize < sampleSize)
                    {
                        // Copy only the used size
                        Kernel32.CopyMemory(ptrSample, videoFrame.BufferPtr, (int) videoFrame.BufferUsedSize);
                        hr = pSample.SetActualDataLength((int)videoFrame.BufferUsedSize);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    else
                    {
                        Kernel32.CopyMemory(ptrSample, videoFrame.BufferPtr, sampleSize);
                        // Set sample size to be the same as buffersize that host filters has requested
                        hr = pSample.SetActualDataLength(sampleSize);
                        DsError.ThrowExceptionForHR(hr);
                    }
				}

			    if (_onEncodingFrame != null)
			    {
			        _onEncodingFrame(videoFrame);
			    }
				_videoFramesDelivered++;
				if (_videoFramesDelivered == VideoFrames.Count)
				{
					_logger.DebugFormat("DSGraphEncodeFrames.SampleCallback delivered {0}/{1} samples", _videoFramesDelivered, VideoFrames.Count);
					// 1 tells SampleCallback's caller that no frames are left, while the progress
					// below still reports 1.0.
					hr = 1;
				}
				// For example, after 50 of 200 frames this gives 0.25.
				var progress = (double)_videoFramesDelivered / VideoFrames.Count;
				if (_onEncodingProgress != null)
				{
					_onEncodingProgress(progress);
				}
			}
			catch (Exception e)
			{
				_logger.ErrorFormat("DSGraphEncodeFrames.DeliveryThread failed trying to deliver frame: " + e);
				hr = 1;
                throw;
			}
			return hr;
		}

		#endregion
		#region OVERRIDES

		/// <summary>
		/// Only the pixel converter is released here. COM filters are released in
		/// CustomGraphDestruction.
		/// </summary>
		protected override void CustomDispose()
		{
			if (_pixelFormatVideoConverter != null)
                _pixelFormatVideoConverter.Dispose();
		}

		/// <summary>
		/// On Complete the graph is stopped first, which raises EncodingAborted, and then
		/// EncodingFinished is raised.
		/// </summary>
		protected override void CustomHandleGraphEvent(EventCode ec, IntPtr param1, IntPtr param2)
		{
			base.CustomHandleGraphEvent(ec, param1, param2);
			if (ec == EventCode.Complete)
			{
				Stop();
				if (_onEncodingFinished != null)
				{
					_onEncodingFinished();
				}
			}
			else if (ec == EventCode.Paused)
			{
				_start.Set();
			}
		}

		/// <summary>
		/// Creates the filters and sets up the converter. Nothing is added to or connected in the
		/// graph here; that happens in CustomGraphRendering. It needs SourceSettingsCommon and
		/// SourceSettingsEncoding to be set, and it must run before rendering, which uses every
		/// filter created here.
		/// </summary>
		protected override void CustomGraphCreation()
		{
		    _cVideoSourceFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.SC_PushSource);
            _videoConverter.InputInterlacedMode = SourceSettingsCommon.InterlacedInputMode;
		    // Deinterlacing is on unless the settings ask to keep the interlaced output.
		    _videoConverter.Deinterlace = !SourceSettingsEncoding.SaveInterlaced;

            var firstFrame = VideoFrames.First();
            // A non-zero pixel aspect ratio on the first frame brings in aspect correction, unless
            // an explicit resize is configured, in which case the explicit resize wins.
            bool hasPAR = firstFrame.MediaType.PixelAspectRatio != 0d;
            if (hasPAR)
            {
                if (SourceSettingsEncoding.ResizeEncoding.VideoResizeSizeType !=
                    VideoResizeSizeTypeEnum.NoResize)
                {
                    _logger.Warn(
                        "Encoding can not handle both specified encoding resize setting and automatic AR correction, using specified resize encoding settings");
                    _videoConverter.Resize = SourceSettingsEncoding.ResizeEncoding;
                }
                else
                {
                    // Height is kept and only the width is scaled. For example, with a width of
                    // 640 and a correction factor of 1.25, the target width is 800.
                    _videoConverter.Resize = new VideoResizeInfo
                    {
                        VideoResizeSizeType = VideoResizeSizeTypeEnum.ScaleHeightKeepAR,
                        ResizeHeight = firstFrame.MediaType.Height,
                        ResizeWidth = firstFrame.MediaType.Width*firstFrame.MediaType.AspectRatioCorrectFactorX,
                    };
                }
            }
            _videoConverter.OutputOverridePixelAspectRatioToSquare = true;
            _videoConverter.Create();

            // A failure while configuring the push source is logged and not rethrown, so creation
            // continues without the media type or callback being set.
            try
			{
				IPin pin = DsFindPin.ByDirection(_cVideoSourceFilter, PinDirection.Output, 0);
				ConfigurePusher(pin);
			}
			catch (Exception ex)
			{
				_logger.ErrorFormat("Failed to configure the CSSource directshow filter:\n{0}", ex);
			}
			// An encoder assigned earlier is reused. Otherwise FFDShow is chosen when compressing,
			// with its interlace mode taken from the input only when SaveInterlaced is set.
			if (VideoEncoder == null)
			{
			    if (UseCompressor)
			    {
			        var encoder = new DSEncoderFFDShow();
			        encoder.InterlacedMode = SourceSettingsEncoding.SaveInterlaced
			                                     ? SourceSettingsCommon.InterlacedInputMode
			                                     : VideoInterlacedMode.Progressve;
                    VideoEncoder = encoder;
			    }
			    else
			    {
					VideoEncoder = new DSEncoderAviFileWriter();
			    }
			}
			// The decoder is always created, but CustomGraphRendering adds it only when
			// ConfigurePusher leaves UseDecompressor true.
			_cDecompressor = InstalledFilters.CreateDirectshowFilter(ScDsFilters.FFDShowDecoder);
			if(SourceSettingsEncoding.EncodeWithDeflickerFilter)
			{
				_cDeflickerFilter = InstalledFilters.CreateDirectshowFilter(ScDsFilters.SC_Deflicker);
			}
			_cTeeFilter = (IBaseFilter)new InfTee();
		    // The renderer list is locked while iterating so that it does not change during
		    // creation.
		    lock(VideoRenderers)
		    {
                foreach (var renderer in VideoRenderers)
                {
                    renderer.Create(CGraphBuilder);
                }
		    }
		}

		/// <summary>
		/// Builds the media type for the pushed samples from the first frame, decides whether a
		/// decoder is needed, and registers this object as the source's callback.
		/// </summary>
		private void ConfigurePusher(IPin outputPin)
		{
		    
			if (VideoFrames != null && VideoFrames.Count > 0)
			{
				var firstFrame = VideoFrames[0];
                _pushSamplesMediaType = CreateMediaType(firstFrame);
                
                IDShowPushSourceConfig pConfig = (IDShowPushSourceConfig)outputPin;
				int hr;
                var ffdDecoderCompatibleInput = new List<VideoPixelFormat>
                                                {
                                                    VideoPixelFormat.Bgra32,
                                                    VideoPixelFormat.Bgr24
                                                };
			    // Bgra32 and Bgr24 need no decoder, and converted output is always Bgr24. Those
			    // streams are declared as fixed-size, uncompressed samples.
			    if (ffdDecoderCompatibleInput.Contains(SourcePixelFormat) || UsePixelConverter)
			    {
			        UseDecompressor = false;
			        _pushSamplesMediaType.fixedSizeSamples = true;
			        _pushSamplesMediaType.temporalCompression = false;
			    }
			    else
			    {
			        UseDecompressor = true;
			    }
				// The allocator size given to the source is ten times the first frame's buffer
				// size.
				hr = pConfig.SetMediaTypeEx(_pushSamplesMediaType, (int)(firstFrame.BufferSize) * 10);
				DsError.ThrowExceptionForHR(hr);
				// Fake samples, which use FakeSampleCallback, are enabled only when frames are
				// pushed unconverted.
				hr = pConfig.SetBitmapCB(this, !UsePixelConverter);
				DsError.ThrowExceptionForHR(hr);
			}
		}

        /// <summary>
        /// Frames that already carry a DirectShow type get a cloned copy of it. Other frames get a
        /// new VIDEOINFOHEADER built from the output format. In both cases sampleSize is the first
        /// frame's BufferSize.
        /// </summary>
        private DirectShowLib.AMMediaType CreateMediaType(IVideoFrame firstFrame)
        {
            DirectShowLib.AMMediaType mediaType;
            if (firstFrame is MediaSampleDS)
            {
                mediaType = MediaTypeDS.CloneAmMediaType(((MediaSampleDS) firstFrame).MediaTypeDS.AMMediaType);
            }
            else
            {
                mediaType = new DirectShowLib.AMMediaType
                    {
                        majorType = DirectShowLib.MediaType.Video,
                        subType = OutputPixelFormat.GetDSGuid(),
                        formatType = DirectShowLib.FormatType.VideoInfo,
                    };
                // For uncompressed RGB subtypes a negative height marks a top-down bitmap. It is
                // set when the frame is not already flipped and no conversion is applied.
                bool flipVertical = false;
                if (!UsePixelConverter)
                {
                    if (mediaType.subType == MediaSubType.RGB24 ||
                        mediaType.subType == MediaSubType.RGB32 ||
                        mediaType.subType == MediaSubType.RGB555 ||
                        mediaType.subType == MediaSubType.RGB565)
                    {
                        flipVertical = !firstFrame.MediaType.IsFlipped;
                    }
                }
                // For example, Bgr24 at 640×480 gives BitCount 24 and ImageSize 24 / 8 × 640 × 480
                // = 921,600 bytes.
                DirectShowLib.VideoInfoHeader header = new DirectShowLib.VideoInfoHeader
                    {
                        AvgTimePerFrame = TimePerFrame.Ticks,
                        BmiHeader = new BitmapInfoHeader
                            {
                                Size = Marshal.SizeOf(typeof (BitmapInfoHeader)),
                                Width = firstFrame.MediaType.Width,
                                Height = (flipVertical ? -1 : 1)*firstFrame.MediaType.Height,
                                Planes = 1,
                                BitCount = (short) OutputPixelFormat.BitsPerPixel,
                                Compression = 0x0000, // BI_RGB
                                ImageSize = OutputPixelFormat.BitsPerPixel/8*firstFrame.MediaType.Width*
                                            firstFrame.MediaType.Height
                                ,
                                XPelsPerMeter = 0,
                                YPelsPerMeter = 0,
                                ClrUsed = 0,
                                ClrImportant = 0
                            },
                    };
                int size = Marshal.SizeOf(header);
                // The format block is allocated with CoTaskMem and stays owned by
                // _pushSamplesMediaType until FreeAMMediaType in CustomGraphDestruction.
                var blankBitmapData = Marshal.AllocCoTaskMem(size);
                Marshal.StructureToPtr(header, blankBitmapData, true);
                mediaType.formatPtr = blankBitmapData;
                mediaType.formatSize = size;
            }
            mediaType.sampleSize = (int) firstFrame.BufferSize;
            return mediaType;
        }

        public VideoSourceSettingsCommon SourceSettingsCommon { get; set; }

        public VideoSourceSettingsEncoding SourceSettingsEncoding { get; set; }

	    protected VideoPixelFormat SourcePixelFormat { get; private set; }

	    private bool UseDecompressor { get; set; }

        private bool UseCompressor { get; set; }

		/// <summary>
		/// Connects the chain push source, optional decoder, optional converter, optional
		/// deflicker, then tee. With SaveRawFrames set, the source connects straight to the tee.
		/// Each renderer and the encoder then hang off the tee.
		/// </summary>
		protected override void CustomGraphRendering()
		{
			base.CustomGraphRendering();
			// Add the source filter to the graph
			int hr = CGraphBuilder.AddFilter(_cVideoSourceFilter, "SC PushSource");
			DsError.ThrowExceptionForHR(hr);
			IBaseFilter lastFilter = _cVideoSourceFilter;
		    if (!SourceSettingsEncoding.SaveRawFrames)
		    {
                if (UseDecompressor)
                {
                    lastFilter = ConnectDecompressor(_cVideoSourceFilter);
                }
                if (_videoConverter.UseProcessingFilter())
                {
                    lastFilter = _videoConverter.Render(CGraphBuilder, CCaptureGraphBuilder2, lastFilter, 0);
                }
				if(SourceSettingsEncoding.EncodeWithDeflickerFilter)
				{
					hr = CGraphBuilder.AddFilter(_cDeflickerFilter, "Deflicker");
					DsError.ThrowExceptionForHR(hr);
					hr = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, lastFilter, _cDeflickerFilter, 0, 0, null);
					DsError.ThrowExceptionForHR(hr);
					lastFilter = _cDeflickerFilter;
				}
		    }
		    hr = CGraphBuilder.AddFilter(_cTeeFilter, "InfTee");
			DsError.ThrowExceptionForHR(hr);
            hr = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, lastFilter, _cTeeFilter, 0, 0, null);
			DsError.ThrowExceptionForHR(hr);

		    // Each renderer is added and connected to tee output 0, and the number connected is
		    // passed on to the encoder's Render call.
		    int rendererCount = 0;
		    lock (VideoRenderers)
		    {
                foreach(var renderer in VideoRenderers)
                {
                    renderer.Add(CGraphBuilder);
                    renderer.Connect(CCaptureGraphBuilder2, _cTeeFilter, 0);
                    rendererCount++;
                }
		    }
			// OutputFilename must be set before rendering, as it is copied into the encoder just
			// before the encoder is created.
			VideoEncoder.OutputFileName = OutputFilename;
			VideoEncoder.Create();
			VideoEncoder.Render(CGraphBuilder, CCaptureGraphBuilder2, _cTeeFilter, null, true, false, 
                rendererCount, 0);
		}

		/// <summary>
		/// Adds the FFDShow decoder and connects it directly after the given filter. It returns the
		/// decoder so that the next stage connects to it.
		/// </summary>
		private IBaseFilter ConnectDecompressor(IBaseFilter filter)
		{
			int hr = CGraphBuilder.AddFilter(_cDecompressor, "FFDShowDec");
			DsError.ThrowExceptionForHR(hr);
			hr = DSUtilities.TryConnectDirectVideo(CCaptureGraphBuilder2, filter, _cDecompressor, 0, 0, null);
			DsError.ThrowExceptionForHR(hr);
			return _cDecompressor;
		}

		/// <summary>
		/// Removes and destroys the encoder. The other filters stay created until
		/// CustomGraphDestruction.
		/// </summary>
		protected override void CustomGraphDerendering()
		{
			base.CustomGraphDerendering();
			VideoEncoder.Derender(CGraphBuilder, CCaptureGraphBuilder2, _cVideoSourceFilter, null);
			VideoEncoder.Destroy();
		}

		/// <summary>
		/// Releases the COM filters made in CustomGraphCreation. The deflicker filter is released
		/// only under the same setting that created it, and the pushed media type is freed last.
		/// </summary>
		protected override void CustomGraphDestruction()
		{
			base.CustomGraphDestruction();
			// Kill the CSSource instance
			ComUtils.ReleaseComObject(ref _cVideoSourceFilter);
			ComUtils.ReleaseComObject(ref _cTeeFilter);
		    ComUtils.ReleaseComObject(ref _cDecompressor);
		    if (SourceSettingsEncoding.EncodeWithDeflickerFilter)
		    {
                ComUtils.ReleaseComObject(ref _cDeflickerFilter);
		    }
		    _videoConverter.Destroy();
            lock(VideoRenderers)
            {
                foreach(var renderer in VideoRenderers)
                {
                    renderer.Destroy();
                }
            }
			DsUtils.FreeAMMediaType(_pushSamplesMediaType);
		}
		#endregion
	}
}
