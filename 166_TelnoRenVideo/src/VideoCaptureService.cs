/*
 * Runs one capture session across several video sources, with one capture worker per source. The
 * outer class is a CustomDispatcher: it builds the inner service through Invoke, exposes it either
 * directly or through a lazily built thread-safe wrapper, and re-raises worker failures as its own
 * Error event. The inner service keeps a dictionary of workers that share one precision clock and
 * sends each command (start, stop, capture, abort, file naming) to every worker. It merges the
 * workers' events: ready, buffering, saved and complete are raised only after every worker has
 * reported, and progress reports the lowest value. Add sources before setting DestinationFileName,
 * since naming only touches workers that already exist, and call StartCapture only after
 * ReadyToCaptureChanged(true).
 */
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Capture;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow;
using TelnoRen.Video.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace TelnoRen.Video
{
	/// <summary>
	/// Owns the inner service and builds it inside its own dispatcher. Callers reach it through
	/// Wrapped or Direct.
	/// </summary>
	public class VideoCaptureService : CustomDispatcher, IDisposable
	{
		/// <summary>
		/// Per-worker event handlers add to the list and dictionary fields below. An aggregate
		/// event is raised once the count of reporting workers reaches the size of _captureList.
		/// </summary>
		public class VideoCaptureServiceInternal : IVideoCaptureService, IVideoConfigurationService, IDisposable
		{
			/// <summary>
			/// Workers that have reported completion since the last reset. It is cleared when all
			/// have reported or when ClearState runs.
			/// </summary>
			readonly List<VideoCaptureWorker> _captureComplete = new List<VideoCaptureWorker>();
			/// <summary>
			/// The single registry of workers, keyed by source. The counts of every aggregate below
			/// are compared against its size.
			/// </summary>
			readonly Dictionary<VideoSource, VideoCaptureWorker> _captureList = new Dictionary<VideoSource, VideoCaptureWorker>();
			/// <summary>
			/// Last reported progress per worker. The reported value is the minimum over these
			/// entries.
			/// </summary>
			readonly Dictionary<VideoCaptureWorker, double> _captureProgress = new Dictionary<VideoCaptureWorker, double>();
			/// <summary>
			/// Workers that have reported ready since the last reset.
			/// </summary>
			readonly List<VideoCaptureWorker> _captureReady = new List<VideoCaptureWorker>();
			/// <summary>
			/// Workers that have reported buffering=true since the last reset.
			/// </summary>
			readonly List<VideoCaptureWorker> _bufferingChanged = new List<VideoCaptureWorker>();
			/// <summary>
			/// Latest saved file per worker, paired with its source, until all workers have saved.
			/// </summary>
			readonly Dictionary<VideoCaptureWorker, KeyValuePair<VideoSource,string>> _captureSave = new Dictionary<VideoCaptureWorker, KeyValuePair<VideoSource, string>>();

			/// <summary>
			/// Used to raise errors on the outer dispatcher's Error event.
			/// </summary>
			readonly VideoCaptureService _owner;

			public VideoCaptureServiceInternal(VideoCaptureService owner)
			{
				_owner = owner;
				// One clock instance is handed to every worker created in AddVideoSource. It is
				// disposed only in Dispose.
				_clock = new PrecisionClockSystemClock();
			}

			string _destinationFileName;
			/// <summary>
			/// Set only when every worker has reported ready, and cleared by any single not-ready
			/// report. StartCapture does nothing while it is false.
			/// </summary>
			bool _readyToCapture;

			IPrecisionClock _clock;
			/// <summary>
			/// Ready means buffering has started and Stop means stopped. IsBuffering and
			/// IsCapturing are derived from this value.
			/// </summary>
			CaptureStateEnum _controlStatus;

			public CaptureStateEnum ControlStatus
			{
				get { return _controlStatus; }
				set { _controlStatus = value; }
			}

			/// <summary>
			/// Stops the workers before disposing them, then disposes the shared clock last,
			/// because the workers use it.
			/// </summary>
			public void Dispose()
			{
				StopAll();
				foreach (VideoCaptureWorker vidSource in _captureList.Values)
				{
					vidSource.Dispose();
				}

				if (_clock != null)
				{
					((IDisposable)_clock).Dispose();
				}
			}

			/// <summary>
			/// Each event starts with an empty delegate, so raising it with no subscribers does not
			/// throw.
			/// </summary>
			public event System.Action CaptureStart = delegate { };

			public event System.Action CaptureAborted = delegate { };

			public event CaptureSavedDelegate CaptureSaved = delegate { };

			public event CaptureCompleteDelegate CaptureComplete = delegate { };

			public event System.Action<VideoSource> DeviceLost = delegate { };

			public event System.Action<VideoSource> DeviceFoundAgain = delegate { };

			public event System.Action<bool> BufferingChanged = delegate { };

			public event System.Action<bool> ReadyToCaptureChanged = delegate { };

			public event System.Action<VideoSource, double> EncodingProgressChanged = delegate { };

			/// <summary>
			/// Every worker is told to abort before subscribers hear of it. The stop that follows
			/// resets ControlStatus to Stop.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void AbortCapture()
			{
				foreach (VideoCaptureWorker worker in _captureList.Values)
				{
					worker.Wrapper.AbortCapture();
				}

				if (this.CaptureAborted != null)
				{
					this.CaptureAborted();
				}

				StopAll();
			}

			/// <summary>
			/// A source that is already registered is ignored, so adding it twice keeps the
			/// original worker and its handlers.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void AddVideoSource(VideoSource videoSource)
			{
				VideoCaptureWorker newWorker;

				if (!_captureList.ContainsKey(videoSource))
				{
					newWorker = new VideoCaptureWorker(videoSource, _clock);
					newWorker.Error += OnError;
					newWorker.Direct.ReadyToCaptureChanged += OnReadyToCaptureChanged;
					newWorker.Direct.BufferingChanged += OnBufferingChanged;
					newWorker.Direct.EncodingStarting += (obj) => this.CaptureStart();
					newWorker.Direct.EncodingProgressChanged += OnCaptureProgressChanged;
					newWorker.Direct.EncodingSaved += OnCaptureSaved;
					newWorker.Direct.EncodingProgressChanged += OnCaptureProgressChanged;
					newWorker.Direct.EncodingComplete += OnCaptureComplete;
					newWorker.Direct.DeviceFoundAgain += OnDeviceFoundAgain;
					newWorker.Direct.DeviceLost += OnDeviceLost;

					_captureList.Add(videoSource, newWorker);
				}
			}
			/// <summary>
			/// Sets Prioritized to true on the worker whose source equals the argument and to false
			/// on every other worker. If no source matches, no worker stays prioritized.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void SetPrioritizedVideoSource(VideoSource videoSourcePrioritized)
			{
				foreach (KeyValuePair<VideoSource, VideoCaptureWorker> worker in _captureList)
				{
					worker.Value.Direct.Prioritized = (worker.Value.Direct.VideoSource == videoSourcePrioritized);
				}
			}
			/// <summary>
			/// Returns null when the source is unknown or when the worker's GetConfig throws. In
			/// the throwing case the exception is logged and reported through the owner's Error
			/// event.
			/// </summary>
			[Synchronization(SynchronizationType.Invoke)]
			public IVideoSourceConfigurator GetConfig(VideoSource videoSource)
			{
				lock (_captureList)
				{
					if (!_captureList.ContainsKey(videoSource))
					{
						return null;
					}

					VideoCaptureWorker worker = _captureList[videoSource];
					try
					{
						return worker.Wrapper.GetConfig();
					}
					catch (Exception e)
					{
						Log.Video.WarnFormat("VideoPreviewService.GetConfig failed: " + e);
						_owner.FireError(new VideoError(e), worker.Wrapper.VideoSource);
					}
				}

				return null;
			}

			[Synchronization(SynchronizationType.Invoke)]
			public VideoSourceStatistics GetVideoSourceStatistics(VideoSource videoSource)
			{
				VideoCaptureWorker worker;

				if (!_captureList.TryGetValue(videoSource, out worker))
				{
					// There is no such source.  Return default stats.
					return new VideoSourceStatistics();
				}

				return worker.Wrapper.GetVideoSourceStatistics();
			}

			[Synchronization(SynchronizationType.Invoke)]
			public VideoEndpointStatistics GetVideoEndpointStatistics(VideoSource videoSource, IVideoEndpoint element)
			{
				VideoCaptureWorker worker;

				if (!_captureList.TryGetValue(videoSource, out worker))
				{
					// There is no such source.  Return default stats.
					return new VideoEndpointStatistics();
				}

				return worker.Wrapper.GetVideoEndpointStatistics(element);
			}

			[Synchronization(SynchronizationType.Invoke)]
			public bool IsOpen(VideoSource videoSource)
			{
				VideoCaptureWorker worker;

				if (!_captureList.TryGetValue(videoSource, out worker))
				{
					// There is no such source.
					return false;
				}

				return worker.Wrapper.IsOpen();
			}

			/// <summary>
			/// The source is ignored. This reports the service-wide buffering state (ControlStatus
			/// == Ready).
			/// </summary>
			[Synchronization(SynchronizationType.Invoke)]
			public bool IsStarted(VideoSource videoSource)
			{
				return this.IsBuffering;
			}

			[Synchronization(SynchronizationType.Invoke)]
			public void Close(VideoSource videoSource)
			{
			}

			[Synchronization(SynchronizationType.Invoke)]
			public void Open(VideoSource videoSource)
			{
			}

			/// <summary>
			/// Start and Stop for one source act on every worker, through StartAll and StopAll.
			/// </summary>
			[Synchronization(SynchronizationType.Invoke)]
			public void Start(VideoSource videoSource) { this.StartAll(); }

			[Synchronization(SynchronizationType.Invoke)]
			public void Stop(VideoSource videoSource) { this.StopAll(); }

			public double GetEncodingProgress(VideoSource videoSource)
			{
				VideoCaptureWorker worker;

				if (_captureList.TryGetValue(videoSource, out worker))
				{
					return worker.Wrapper.EncodingProgress;
				}

				return 0;
			}
			/// <summary>
			/// Stops every worker first. It then unhooks this worker's handlers before disposing
			/// it, so a late event cannot reach the aggregation.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void RemoveVideoSource(VideoSource vs)
			{
				VideoCaptureWorker worker;
				StopAll();
				if (_captureList.TryGetValue(vs, out worker))
				{
					worker.Error -= OnError;
					worker.Direct.ReadyToCaptureChanged -= OnReadyToCaptureChanged;
					worker.Direct.BufferingChanged -= OnBufferingChanged;
					worker.Direct.EncodingProgressChanged -= OnCaptureProgressChanged;
					worker.Direct.EncodingSaved -= OnCaptureSaved;
					worker.Direct.EncodingProgressChanged -= OnCaptureProgressChanged;
					worker.Direct.EncodingComplete -= OnCaptureComplete;
					worker.Direct.DeviceFoundAgain -= OnDeviceFoundAgain;
					worker.Direct.DeviceLost -= OnDeviceLost;
					worker.Dispose();

					_captureList.Remove(vs);
				}
				// Partial aggregation counts are discarded, because the "all workers reported"
				// thresholds now compare against a smaller worker count.
				ClearState();
			}
			/// <summary>
			/// A worker that throws while being disposed is logged and skipped, so the rest are
			/// still disposed and the registry is emptied.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void RemoveAllVideoSources()
			{
				StopAll();

				foreach (KeyValuePair<VideoSource, VideoCaptureWorker> worker in _captureList)
				{
					try
					{
						worker.Value.Dispose();
					}
					catch
					{
						Log.Video.DebugFormat("Failed to dispose {0}", worker.Value);
					}
				}
				_captureList.Clear();

				ClearState();
			}
			/// <summary>
			/// The source must already be registered. Otherwise Get returns null and the call
			/// throws.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void SetVideoEncodingElement(VideoSource videoSource, IVideoEndpoint element)
			{
				Get(videoSource).Wrapper.SetVideoElementEncoding(element);
			}
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void SetVideoBufferingElement(VideoSource videoSource, IVideoEndpoint element)
			{
				Get(videoSource).Wrapper.SetVideoElementBuffering(element);
			}
			/// <summary>
			/// If a worker throws, the loop stops there and ControlStatus is not set to Ready. The
			/// error is reported without a source.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void StartAll()
			{
				try
				{
					foreach (VideoCaptureWorker worker in _captureList.Values)
					{
						// With no destination set, each worker gets its own temporary file from
						// Path.GetTempFileName, which creates an empty file on disk.
						if (this.DestinationFileName == null)
						{
							worker.Wrapper.DestinationFileName = System.IO.Path.GetTempFileName();
						}

						worker.Wrapper.Start();
					}
					ControlStatus = CaptureStateEnum.Ready;
				}
				catch (Exception e)
				{
					Log.Video.Debug("VideoCaptureService: Failed to start buffering");
					_owner.FireError(new VideoError(e), null);
				}
			}
			/// <summary>
			/// ControlStatus is set to Stop before the workers stop, so IsBuffering reads false
			/// right away.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void StopAll()
			{
				ControlStatus = CaptureStateEnum.Stop;

				foreach (VideoCaptureWorker worker in _captureList.Values)
				{
					worker.Wrapper.Stop();
				}
			}
			/// <summary>
			/// Gives each worker its own file name, derived from the given ".avi" path. The value
			/// must not be null, and it must contain ".avi" somewhere after its first character, or
			/// it throws.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public string DestinationFileName
			{
				get
				{
					return _destinationFileName;
				}
				set
				{
					_destinationFileName = value;
					int index = _destinationFileName.IndexOf(".avi");

					// An index of 0 also throws, so a value that is just ".avi" is rejected.
					if (index <= 0)
						throw new System.Exception("DestinationFileName must be avi file");

					int c = 0;
					List<String> nameList = new List<String>();

					foreach (KeyValuePair<VideoSource, VideoCaptureWorker> worker in _captureList)
					{
						string sanitizedFileName = PathHelper.SanitizeFileName(worker.Key.Name + " " + worker.Key.Angle, '_');

						string possibleName = sanitizedFileName;
						int j = 0;
						// Source labels that clash get a counter appended. Two sources that both
						// sanitize to "Cam 1" become "Cam 1" and "Cam 1 0".
						while (nameList.Contains(possibleName))
						{
							possibleName = sanitizedFileName + " " + j++;
						}
						nameList.Add(possibleName);
						sanitizedFileName = possibleName;


						string extendedFile = _destinationFileName.Remove(index, 4);
						// Removing the first ".avi" and adding an index and label turns
						// "C:\rec\match.avi" into "C:\rec\match - 0 Cam 1.avi" and "C:\rec\match -
						// 1 Cam 1 0.avi". The label is cut to 255 characters.
						worker.Value.Wrapper.DestinationFileName = string.Format("{0} - {1} {2}.avi", extendedFile, c++, sanitizedFileName.Substring(0, sanitizedFileName.Length > 255 ? 255 : sanitizedFileName.Length));
					}


				}
			}

			public bool IsBuffering { get { return ControlStatus == CaptureStateEnum.Ready; } }
			public bool IsCapturing { get { return ControlStatus == CaptureStateEnum.Caputre; } }

			/// <summary>
			/// This call blocks its own thread until timeEnd has passed, then forwards the window
			/// to every worker. If the service is not ready, it only logs a warning.
			/// </summary>
			[Synchronization(SynchronizationType.BeginInvoke)]
			public void StartCapture(TimeSpan timeStart, TimeSpan timeEnd)
			{
				VideoCaptureWorker worker = null;
				try
				{
					if (_readyToCapture)
					{
						// Clears stale saved, complete and progress entries from any earlier
						// capture, so the new capture's aggregate events count from zero.
						ClearState();

						TimeSpan now = TimeUtils.SafeTickCount;
						// Both values are TimeSpans on the SafeTickCount timeline. With now at 100
						// s and timeEnd at 103 s, the thread sleeps for 3 s.
						if (timeEnd > now)
						{
							TimeSpan sleepTime = timeEnd - now;
							Log.Video.InfoFormat("VideoCaptureService: Received capture with timeEnd in the future, sleeping {0}", sleepTime);
							Thread.Sleep(sleepTime);
						}

						foreach (VideoCaptureWorker vc in _captureList.Values)
						{
							worker = vc; // In case an exception is thrown.
							vc.Wrapper.StartCapture(timeStart, timeEnd);
						}

					}
					else
					{
						Log.Video.Warn("VideoCaptureService.StartCapture: not ready to capture");
					}
				}
				catch (VideoException e)
				{
					_owner.FireError(new VideoError(e), (worker != null ? worker.Direct.VideoSource : null));
				}
				catch (Exception e)
				{
					_owner.FireError(new VideoError(e), (worker != null ? worker.Direct.VideoSource : null));
				}
			}

			/// <summary>
			/// Resets every aggregation collection but leaves the registry and _readyToCapture
			/// unchanged.
			/// </summary>
			void ClearState()
			{
				_captureProgress.Clear();
				_captureReady.Clear();
				_bufferingChanged.Clear();
				_captureSave.Clear();
				_captureComplete.Clear();
			}


			/// <summary>
			/// Errors are forwarded only when the sender is a VideoCaptureWorker, so the owner can
			/// attach that worker's source.
			/// </summary>
			void OnError(object o, IVideoError videoError)
			{
				VideoCaptureWorker worker = o as VideoCaptureWorker;

				if (worker != null)
				{
					_owner.FireError(videoError, worker.Direct.VideoSource);
				}
			}

			void OnDeviceFoundAgain(VideoCaptureWorker worker, VideoSource obj)
			{
				DeviceFoundAgain(obj);
			}

			void OnDeviceLost(VideoCaptureWorker worker, VideoSource obj)
			{
				DeviceLost(obj);
			}

			/// <summary>
			/// Not-ready is passed on at once, while ready waits for all workers. With three
			/// workers, the third distinct ready report is the one that raises
			/// ReadyToCaptureChanged(true).
			/// </summary>
			void OnReadyToCaptureChanged(VideoCaptureWorker source, bool value)
			{
				lock (_captureReady)
				{
					if (value)
					{
						if (!_captureReady.Contains(source))
						{
							_captureReady.Add(source);
						}

						if (_captureReady.Count >= _captureList.Count)
						{
							// A later "not ready" sets this back to false, which blocks
							// StartCapture.
							_readyToCapture = true;
							_captureReady.Clear();

							this.ReadyToCaptureChanged(value);
						}
					}
					else
					{
						_readyToCapture = false;
						this.ReadyToCaptureChanged(value);
					}
				}
			}

			/// <summary>
			/// Works like the ready handler. BufferingChanged(true) needs every worker to report,
			/// but a single false is passed on immediately.
			/// </summary>
			void OnBufferingChanged(VideoCaptureWorker source, bool value)
			{
				lock (_bufferingChanged)
				{
					if (value)
					{
						if (!_bufferingChanged.Contains(source))
						{
							_bufferingChanged.Add(source);
						}

						if (_bufferingChanged.Count >= _captureList.Count)
						{
							_bufferingChanged.Clear();
							this.BufferingChanged(value);
						}
					}
					else
					{
						this.BufferingChanged(value);
					}
				}
			}

			/// <summary>
			/// Records this worker's value and reports the lowest value over all workers that have
			/// reported so far, paired with the source that just reported. If A is at 0.8 and B at
			/// 0.3, an update from A still reports 0.3.
			/// </summary>
			void OnCaptureProgressChanged(VideoCaptureWorker key, double value)
			{
				lock (_captureProgress)
				{
					if (!_captureProgress.ContainsKey(key))
					{
						_captureProgress.Add(key, value);
					}
					else
					{
						_captureProgress[key] = value;
					}

					this.EncodingProgressChanged(key.Direct.VideoSource, _captureProgress.Values.Min());
				}
			}

			/// <summary>
			/// A repeat save from the same worker replaces its earlier file, so each worker counts
			/// only once toward the threshold.
			/// </summary>
			void OnCaptureSaved(VideoCaptureWorker source, VideoSource videoSource, string file)
			{
				lock (_captureSave)
				{
					if (_captureSave.ContainsKey(source))
					{
						_captureSave.Remove(source);
					}

					_captureSave.Add(source, new KeyValuePair<VideoSource, string>(videoSource, file));

					// The result maps each source to its saved file path.
					if (_captureSave.Count >= _captureList.Count)
					{
						var fileResults = _captureSave.ToDictionary(pair => pair.Value.Key, pair => pair.Value.Value);

						_captureSave.Clear();
						this.CaptureSaved(fileResults);
					}
				}
			}
			/// <summary>
			/// Duplicate reports from one worker are counted once. The event fires after all
			/// workers finish.
			/// </summary>
			void OnCaptureComplete(VideoCaptureWorker source, VideoSource videoSource)
			{
				lock (_captureComplete)
				{
					if (!_captureComplete.Contains(source))
					{
						_captureComplete.Add(source);
					}
					if (_captureComplete.Count < _captureList.Count)
					{
						return;
					}
					_captureComplete.Clear();

					// The list holds every registered source, not only the one that reported last.
					this.CaptureComplete(new List<VideoSource>(_captureList.Keys));
				}
			}

			/// <summary>
			/// Returns null for an unknown source instead of throwing.
			/// </summary>
			VideoCaptureWorker Get(VideoSource videoSource)
			{
				if (_captureList.ContainsKey(videoSource))
				{
					return _captureList[videoSource];
				}

				return null;
			}
		}

		readonly ISCLogger _logger;

		/// <summary>
		/// Create runs through Invoke, so the inner service is built inside the dispatcher before
		/// the constructor returns.
		/// </summary>
		public VideoCaptureService()
			: base(null, ApartmentState.MTA)
		{
			_logger = Log.Video;
			Invoke(new System.Action(Create), new object[0]);
		}

		VideoCaptureServiceInternal _captureService;
		IVideoCaptureService _captureServiceWrapper;

		protected override void Create()
		{
			_captureService = new VideoCaptureServiceInternal(this);
		}

		protected override void Destroy()
		{
			_captureService.Dispose();
		}

		/// <summary>
		/// Dispatcher exceptions are logged and raised as Error with no source.
		/// </summary>
		protected override bool HandleException(Exception e)
		{
			_logger.Error("VideoCaptureService.HandleException(): ", e);

			if (this.Error != null)
			{
				Error(new VideoError(e), null);
			}

			return true;
		}

		/// <summary>
		/// Built on first access and cached. The outer dispatcher is passed to Wrapper.Create with
		/// the inner service.
		/// </summary>
		public IVideoCaptureService Wrapped
		{
			get
			{
				return _captureServiceWrapper ??
					(_captureServiceWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper.Wrapper.Create(typeof(IVideoCaptureService), _captureService, this) as IVideoCaptureService);
			}
		}

		/// <summary>
		/// Bypasses the wrapper, so calls run on the caller's thread.
		/// </summary>
		public IVideoCaptureService Direct
		{
			get
			{
				return _captureService;
			}
		}

		/// <summary>
		/// Hands the Error event to BeginInvoke instead of calling it inline. This is skipped when
		/// there are no subscribers.
		/// </summary>
		void FireError(IVideoError parseException, VideoSource source)
		{
			if (Error != null)
			{
				BeginInvoke(Error, new object[] { parseException, source });
			}
		}

		public event Action<IVideoError, VideoSource> Error;
	}
}
