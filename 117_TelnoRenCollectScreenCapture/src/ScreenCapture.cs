/*
 * Records the program's main window to a file through a video screen-capture service, with an
 * optional microphone, and offers start, pause, resume and stop plus events for each state.
 * StartCapture either restarts the existing service after a pause or disposes it and builds a new
 * one wired to this class's handlers. Graph events from the service update IsCapturing and
 * IsPaused and are passed on to subscribers. Errors show a dialog and are then treated as a stop.
 * The _recreate flag records when the next start must build a fresh service.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using MelraLin.Utils;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Audio;
using TelnoRen.Video;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Collect.ScreenCapture
{
	public class ScreenCapture : IDisposable
	{
		private readonly object _syncroot = new object();

		/// <summary>
		/// Each handler starts as an empty lambda, so it can be invoked without a null check even
		/// when nobody has subscribed.
		/// </summary>
		private Action _starting = () => { };
		private Action _started = () => { };
		private Action _paused = () => { };
		private Action _stopped = () => { };
		private Action<TimeSpan> _durationChanged = p => { };

		private AudioDevice _audioInput;
		/// <summary>
		/// Set at construction, when a different audio device is assigned, on graph stop and on
		/// error; cleared only after a newly built service has started.
		/// </summary>
		private bool _recreate;

		private VideoScreenCaptureService _videoScreenCapture;

		public ScreenCapture()
		{
			_recreate = true;
		}

		public AudioDevice AudioInput
		{
			get { return _audioInput; }
			set
			{
				// Assigning the same device again leaves _recreate alone, so a paused capture can
				// still be resumed with its current service.
				if (value != _audioInput)
				{
					_recreate = true;
				}
				_audioInput = value;
			}
		}

		/// <summary>
		/// The general settings the capture reads its frame rate from; defaults until the program hands in the loaded ones.
		/// </summary>
		public GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

		public bool IsCapturing { get; private set; }

		public bool IsPaused { get; set; }

		public TimeSpan Duration
		{
			// Zero before the first start and after StopCapture, because both leave the field
			// null.
			get { return _videoScreenCapture == null ? TimeSpan.Zero : _videoScreenCapture.Wrapped.Duration; }
		}

		public event Action Starting
		{
			add { _starting += value; }
			remove { _starting -= value; }
		}

		public event Action Started
		{
			add { _started += value; }
			remove { _started -= value; }
		}

		public event Action Paused
		{
			add { _paused += value; }
			remove { _paused -= value; }
		}

		public event Action Stopped
		{
			add { _stopped += value; }
			remove { _stopped -= value; }
		}

		~ScreenCapture()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Both the finalizer and Dispose() route here; the service is disposed whatever the flag
		/// is.
		/// </summary>
		public void Dispose(bool managedStuff)
		{
			DisposeUtils.Dispose(ref _videoScreenCapture);
		}

		public event Action<TimeSpan> DurationChanged
		{
			add { _durationChanged += value; }
			remove { _durationChanged -= value; }
		}

		//---------------------------
		// CAPTURE 	

		public void StartCapture(string path)
		{
			lock (_syncroot)
			{
				// Starting is raised inside the lock, before either branch runs.
				_starting();
				// After a pause with the same audio device, _recreate is false and IsPaused is
				// true, so the existing graph is restarted and path is not used.
				if (!_recreate && IsPaused)
				{
					_videoScreenCapture.Wrapped.StartCapture();
				}
				else
				{
					//Make sure we clean up
					if (_videoScreenCapture != null)
					{
						DisposeUtils.Dispose(ref _videoScreenCapture);
					}

					var mainWindow = Application.Current.MainWindow;
					// This window handle is later given to the service as its source window.
					var mainWindowHandle = new WindowInteropHelper(mainWindow).Handle;

					_videoScreenCapture = new VideoScreenCaptureService();
					_videoScreenCapture.Error += HandleVideoScreenCaptureError;
					_videoScreenCapture.Wrapped.GraphStarted += OnScreenCaptureOnGraphStarted;
					_videoScreenCapture.Wrapped.GraphPaused += OnScreenCaptureOnGraphPaused;
					_videoScreenCapture.Wrapped.GraphStopped += OnScreenCaptureOnGraphStopped;
					_videoScreenCapture.DurationChanged += OnScreenCaptureDurationChanged;

					// If the audio filter cannot be resolved, the failure is logged and capture
					// still goes ahead without audio.
					try
					{
						if (AudioInput == null)
						{
							Log.Collect.Info("Wrapped: No screen capture audio input device is set");
						}
						else
						{
							_videoScreenCapture.Wrapped.AudioInput = AudioInput.GetDirectXCaptureFilter();
							Log.Collect.Info("Wrapped: Screen Capture audio device set to: " + _videoScreenCapture.Wrapped.AudioInput);
						}
					}
					catch (Exception e)
					{
						Log.Collect.Error("Wrapped: Failed to set audio capture device: " + e);
					}

					_videoScreenCapture.Wrapped.OutputFilename = path;
					// Clamps the setting to at least one, so 0 or -5 becomes 1 frame per second.
					_videoScreenCapture.Wrapped.FramesPerSecond = Math.Max(1, GeneralSettings.ScreenCaptureFPS);
					_videoScreenCapture.Wrapped.PanAndZoom = false;
					_videoScreenCapture.Wrapped.SourceWindowHandle = mainWindowHandle;
					_videoScreenCapture.Wrapped.StartCapture();

					// Reached only if StartCapture returns without throwing; after a throw,
					// _recreate stays true and the next call rebuilds the service.
					_recreate = false;
				}
			}
		}

		private void OnScreenCaptureOnGraphPaused(IGraph graph)
		{
			// A paused graph counts as not capturing but resumable, which lets StartCapture reuse
			// it.
			IsPaused = true;
			IsCapturing = false;
			_paused();
		}

		private void OnScreenCaptureDurationChanged(TimeSpan timeSpan)
		{
			_durationChanged(timeSpan);
		}

		private void OnScreenCaptureOnGraphStopped(IGraph graph)
		{
			IsPaused = false;
			IsCapturing = false;
			// After a stop, the next StartCapture must build a new service rather than restart
			// this one.
			_recreate = true;
			_stopped();
		}

		private void OnScreenCaptureOnGraphStarted(IGraph graph)
		{
			IsPaused = false;
			IsCapturing = true;
			_started();
		}

		private void HandleVideoScreenCaptureError(object src, IVideoError obj)
		{
			Log.Collect.Debug(obj.ToString());
			switch (obj.ErrorType)
			{
				case VideoErrorEnum.MissingAudioInput:
					MessageDialog.ShowErrorDialog("Missing audio input source", "Could not connect to the microphone. Please ensure the selected microphone is working, go to 'Main Menu' > 'Settings' > 'Screen' to reconfigure your microphone.");
					break;
				case VideoErrorEnum.MissingVideoInput:
					MessageDialog.ShowErrorDialog("Missing video input source", "Could not start screen capture, please reinstall the application or contact support.");
					break;
				default:
					MessageDialog.ShowErrorDialog("Unspecified error", "Encountered an error when trying to screen capture.\nPlease make sure you have selected a microphone and that the microphone is working properly.");
					break;
			}
			// Passing null runs the normal stop path, so the state is reset and Stopped
			// subscribers learn that capture ended.
			OnScreenCaptureOnGraphStopped(null);
			_recreate = true;
		}

		public void ResumeCapture()
		{
			if (_videoScreenCapture == null)
				return;
			// Starting is not raised here, and the flags are set directly rather than through
			// GraphStarted.
			_videoScreenCapture.Wrapped.StartCapture();
			IsPaused = false;
			IsCapturing = true;
		}

		public void PauseCapture()
		{
			if (_videoScreenCapture == null)
				return;

			// Only asks the service to pause; IsPaused changes when GraphPaused arrives.
			_videoScreenCapture.Wrapped.PauseCapture();
		}

		public void StopCapture()
		{
			VideoScreenCaptureService screenCapture;
			lock (_syncroot)
			{
				screenCapture = _videoScreenCapture;
				if (_videoScreenCapture == null)
					return;
				_videoScreenCapture.Wrapped.StopCapture();

				// The handlers are detached before the field is cleared, so this object no longer
				// reacts to events raised while the old service is torn down.
				_videoScreenCapture.Error -= HandleVideoScreenCaptureError;
				_videoScreenCapture.Wrapped.GraphStarted -= OnScreenCaptureOnGraphStarted;
				_videoScreenCapture.Wrapped.GraphPaused -= OnScreenCaptureOnGraphPaused;
				_videoScreenCapture.Wrapped.GraphStopped -= OnScreenCaptureOnGraphStopped;
				_videoScreenCapture.DurationChanged -= OnScreenCaptureDurationChanged;

				_videoScreenCapture = null;
			} //could take some time to complete
			// Disposed outside the lock using the copy taken under the lock, so a slow teardown
			// does not block StartCapture; the field is already null, so no other path can reach
			// this instance.
			DisposeUtils.Dispose(ref screenCapture);
		}
	}
}
