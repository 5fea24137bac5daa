/*
 * Runs live video capture for the swing screens. It gives each enabled video source a buffer image
 * and a capture image, registers them with the shared auto-swing capture engine as preview
 * targets, and places the buffer images in the single-swing or two-swing view. Activate is the
 * entry point: it calls Load, creates the per-source elements, unbinds and rebinds the views,
 * starts buffering, then sets the view mode and layout. Engine events may arrive on another thread
 * and are re-posted to the window's dispatcher. There they switch between buffering mode and
 * storing mode, update the student screen and status text, and raise VideoCaptureComplete. The
 * _loaded and _bound flags make Load/Unload and Rebind/Unbind do nothing when repeated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using TelnoRen.Common;
using TelnoRen.Logic;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Model.Persistence;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Video.GUI;
using TelnoRen.Video.Interfaces;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.Views;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Backend;

namespace TelnoRen.Present.GUI.Controllers
{
	public class VideoCaptureController
	{
        /// <summary>
        /// Taken in the constructor from the TelnoRenSystem singleton, so the sources and event
        /// subscriptions added here stay on that shared engine until Unload removes them.
        /// </summary>
        readonly TelnoRen.Logic.AutoSwingCapture _autoSwing;
        private readonly TelnoRenMainGui _ownerWindow;
		private readonly SingleSwingView _singleSwingView;
		private readonly TwoSwingView _twoSwingView;
        private bool autoSwingLoaded = false;

        /// <summary>
        /// All five maps are keyed by a source's position in EnabledVideoSources (0, 1, …). Buffer
        /// entries show the live pre-trigger feed and capture entries show the stored swing.
        /// _videoFrameworkElements holds a Grid wrapping each buffer image, and that Grid is what
        /// the views display.
        /// </summary>
        private readonly Dictionary<int, IVideoElement> _videoElementsBuffer = new Dictionary<int, IVideoElement>();
        private readonly Dictionary<int, IVideoElement> _videoElementsCapture = new Dictionary<int, IVideoElement>();
        private readonly Dictionary<int, FrameworkElement> _videoFrameworkElements = new Dictionary<int, FrameworkElement>();
        private readonly Dictionary<int, FrameworkElement> _videoFrameworkImageElementsBuffer = new Dictionary<int, FrameworkElement>();
        private readonly Dictionary<int, FrameworkElement> _videoFrameworkImageElementsCapture = new Dictionary<int, FrameworkElement>();
        bool USE_STUDENT_SCREEN = true;


		/// <summary>
		/// Wires the mic slider and the angle-changed events of the single view and view A, and
		/// hides all three instant replay labels until the engine reports a replay.
		/// </summary>
		public VideoCaptureController(TelnoRenMainGui ownerWindow, SingleSwingView singleSwingView, TwoSwingView twoSwingView, VideoControlControl controlControl)
		{
			_ownerWindow = ownerWindow;
			_videoControlControl = controlControl;
			ownerWindow.AnalysisView.ARMControl.MicSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(MicSlider_ValueChanged);
			singleSwingView.Video.AngleChangedEvent += new AngleChanged(Video_AngleChangedEvent);
			twoSwingView.VideoA.AngleChangedEvent += new AngleChanged(Video_AngleChangedEvent);

            _autoSwing = TelnoRenSystem.Instance.AutoSwingCapture;
			_singleSwingView = singleSwingView;
			_twoSwingView = twoSwingView;

			singleSwingView.Video.InstantReplayLabel.Visibility = Visibility.Collapsed;
			twoSwingView.VideoA.InstantReplayLabel.Visibility = Visibility.Collapsed;
			twoSwingView.VideoB.InstantReplayLabel.Visibility = Visibility.Collapsed;
		}

		private void Video_AngleChangedEvent(FrameworkElement element, int i)
		{
			// Student screen sources refer to bound view controls, so angle changes are ignored
			// until Load and Rebind have both run.
			if (!_loaded || !_bound) return;
			UpdateStudentScreenSources(false);
		}
		
		/// <summary>
		/// While storing, the student screen shows the capture image of source 0 in either view
		/// mode. Otherwise it shows the live video control of the single view or of view A. Any
		/// mode other than SingleViewMode takes the two-swing branch. Storing requires Activate to
		/// have created index 0, or the dictionary lookup throws.
		/// </summary>
		private void UpdateStudentScreenSources(bool storing)
		{
            if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.SingleViewMode)
			{
				if (storing)
					_ownerWindow.StudentScreenController.SetVideoVisualSource(_videoFrameworkImageElementsCapture[0]);
				else
					_ownerWindow.StudentScreenController.SetVideoVisualSource(_singleSwingView.Video.GetVideoControl());

				_ownerWindow.StudentScreenController.SetDrawingVisualSource(_singleSwingView.Video.GetDrawingControl());
			}
			else
			{
				if (storing)
					_ownerWindow.StudentScreenController.SetVideoVisualSource(_videoFrameworkImageElementsCapture[0]);
				else
					_ownerWindow.StudentScreenController.SetVideoVisualSource(_twoSwingView.VideoA.GetVideoControl());

				_ownerWindow.StudentScreenController.SetDrawingVisualSource(_twoSwingView.VideoA.GetDrawingControl());

			}

		}

        /// <summary>
        /// Gets the last recorded take.
        /// </summary>
        /// <value>The last recorded take.</value>
        public Take LastRecordedTake { get; set; }
        
        /// <summary>
        /// Worked example: slider 25 with MaxValue 32767 gives 0.25 × 32767 = 8191.75, which
        /// Convert.ToInt32 rounds to 8192. Load sets the slider from the stored threshold, and that
        /// fires this handler whenever the value changes, so the threshold is written back after a
        /// percent round trip.
        /// </summary>
        private void MicSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TelnoRen.Model.ProgramSettings.Hardware.MicMonitorSettings microphoneSettings = 
                TelnoRen.Model.ProgramSettings.SettingsModel.Instance.Hardware.MicMonitor;

            //Maximum configurable microphone audio threshold value supported by hardware settings model
            int maxMicValue = microphoneSettings.MaxValue;

            //Convert Percentage Value  (bounded 0 - 100) to steady-state threshold (bounded 0 - maxMicValue)
            //(newValue% / 100) * maxMicValue = Steady_State Value
            int micThreshold = Convert.ToInt32((((double)e.NewValue / (double)100) * (double)maxMicValue));

            //Set Threshold in Software Model
            microphoneSettings.TriggerValue = micThreshold;

            //Set Threshold in DALRETIX
            _autoSwing.AudioTriggerVolume = micThreshold;
        }

        /// <summary>
        /// Backing delegate for VideoCaptureComplete, combined and removed under a lock on this so
        /// that concurrent add and remove calls do not drop handlers.
        /// </summary>
        private EventHandler _videoCaptureComplete;
        public event EventHandler VideoCaptureComplete
        {
            add
            {
                lock (this)
                {
                    this._videoCaptureComplete = (EventHandler)MulticastDelegate.Combine(this._videoCaptureComplete, value);
                }
            }
            remove
            {
                lock (this)
                {
                    this._videoCaptureComplete = (EventHandler)MulticastDelegate.Remove(this._videoCaptureComplete, value);
                }
            }
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, while Unload touches UI elements, so Unload
        /// is queued on the owner window's dispatcher instead of being called directly.
        /// </summary>
        ~VideoCaptureController()
        {
            if (_loaded)
                _ownerWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(Unload));
        }
        /// <summary>
        /// Set by Load and cleared only by Unload; StartBuffering and Unload do nothing while it is
        /// false.
        /// </summary>
        bool _loaded  =  false;
        /// <summary>
        /// Used by Rebind to disable the playback UI while live video is shown.
        /// </summary>
        VideoControlControl _videoControlControl;

        /// <summary>
        /// Loads tools and controls
        /// </summary>
        public void Load()
        {
            // Runs once until Unload resets _loaded. It converts the stored threshold back to a
            // percent, e.g. TriggerValue 8192 with MaxValue 32767 gives about 25.0.
            if (_loaded  ==  false)
            {
                //Set Threshold Trigger with Model Settings
                int maxMicVolume = SettingsModel.Instance.Hardware.MicMonitor.MaxValue;
                int threshold = SettingsModel.Instance.Hardware.MicMonitor.TriggerValue;

                //% Value = (threshold / max) * 100
                _ownerWindow.AnalysisView.ARMControl.MicSlider.Value = 
                    (Convert.ToDouble(threshold) / Convert.ToDouble(maxMicVolume)) * 100;
                
                _loaded = true;
            }
        }

        /// <summary>
        /// Registers every enabled source with the engine and gives it the buffer and capture
        /// elements at the same index. Activate must have created elements for every index first.
        /// This is called on every StartBuffering with sources, and Unload's RemoveAllVideoSources
        /// clears them again.
        /// </summary>
        private void LoadAutoSwingCapture()
        {
            //Load DALRETIX sources based off software model
            for (int i = 0; i < SettingsModel.Instance.Hardware.EnabledVideoSources.Count; i++)
            {
                _autoSwing.AddVideoSource(SettingsModel.Instance.Hardware.EnabledVideoSources[i]);
                _autoSwing.SetPreviewWindowBuffer(SettingsModel.Instance.Hardware.EnabledVideoSources[i], _videoElementsBuffer[i]);
                _autoSwing.SetPreviewWindowCapture(SettingsModel.Instance.Hardware.EnabledVideoSources[i], _videoElementsCapture[i]);
            }

            autoSwingLoaded = true;
        }
        
        /// <summary>
        /// Does nothing before Load. It switches to buffering mode before rebuilding the element
        /// map that SetCorrectMode places into the views. The engine is only touched when at least
        /// one source is enabled, but the views are still updated when none is.
        /// </summary>
        public void StartBuffering()
        {
            if (_loaded == true)
            {
                SetBufferingMode();
                // Keyed by VideoSource.Name, so two enabled sources with the same name make Add
                // throw an ArgumentException.
                _currentImageElements = new Dictionary<string, FrameworkElement>();

                List<VideoSource> sources = SettingsModel.Instance.Hardware.EnabledVideoSources;
                for (int i = 0; i < sources.Count; i++)
                {
                    VideoSource source = sources[i];
                    _currentImageElements.Add(source.Name, _videoFrameworkElements[i]);
                }

                if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count > 0)
                {
                    LoadAutoSwingCapture();

                    // StartBuffering can run more than once, so any earlier subscription is
                    // removed before subscribing again, leaving only one for Unload to remove.
                    _autoSwing.AutoSwingCaptureEvents -= new AutoSwingCaptureEventDelegate(autoSwing_AutoSwingCaptureEvents);
                    _autoSwing.AutoSwingCaptureEvents += new AutoSwingCaptureEventDelegate(autoSwing_AutoSwingCaptureEvents);

                    // Buffering starts after the subscription so that the first engine events
                    // reach the handler.
                    _autoSwing.StartBuffering();
                }

                SetCorrectMode();
            }
        }

        /// <summary>
        /// Destroys and unloads all tools and controls
        /// </summary>
        public void Unload()
        {
            // Unbind clears the views first, so the Unbind inside Deactivate finds _bound false
            // and skips. Buffering is stopped before the sources are removed and the handler is
            // detached.
            if (_loaded  ==  true)
            {
                Unbind();
                Deactivate();
                _autoSwing.RemoveAllVideoSources();

                if (_autoSwing != null)
                {
                    _autoSwing.AutoSwingCaptureEvents -= new AutoSwingCaptureEventDelegate(autoSwing_AutoSwingCaptureEvents);
                }

                _loaded = false;
            }
        }

        /// <summary>
        /// Called when auto-swing capture event occurs. Events are fired from a difference thread than UI, so Dispatcher is used to invoke on main thread.
        /// </summary>
        /// <param name="eventType">Type of event</param>
        /// <param name="value">Value associated with event</param>
        void autoSwing_AutoSwingCaptureEvents(AutoSwingCaptureEventType eventType, object value)
        {
            //Invoke on Main GUI Thread
            if (!_ownerWindow.Dispatcher.CheckAccess())
            {
                // Re-posts this same handler with the same event type and value, then returns. The
                // switch therefore runs only on the UI thread, in the order the events were
                // posted.
                _ownerWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AutoSwingCaptureEventDelegate(autoSwing_AutoSwingCaptureEvents), eventType, new object[] { value });
                return;
            }

            // Every handled case returns at once; event types not listed here are ignored.
            switch (eventType)
            {
                case AutoSwingCaptureEventType.SwingTrigger:
                    _ownerWindow.StudentScreenController.Status = "Please Wait";
                    return;

                // Shows the capture images in place of the buffer images, sets a wait cursor, and
                // moves the workspace into the Storing state.
                case AutoSwingCaptureEventType.StartStoring:
                    SetStoringMode();
                    Mouse.SetCursor(Cursors.Wait);
                    StateModel.Instance.Workspace.SystemState = SystemStateEnum.Storing;
                    return;

                // Returns to buffering mode and raises VideoCaptureComplete.
                case AutoSwingCaptureEventType.FinishStoring:
                    UpdateGUI_CaptureComplete();
                    return;

                case AutoSwingCaptureEventType.StoreComplete:

                    // The value must be a Take, or the cast throws an InvalidCastException.
                    LastRecordedTake = (Take)value;
                    StateModel.Instance.Workspace.SystemState = SystemStateEnum.StoreComplete;
                    return;

                case AutoSwingCaptureEventType.SensitivityLevel:
                    // The value must be a boxed long; a boxed int or another type makes the
                    // unboxing throw.
                    UpdateSensitivitySlider((long)value);
                    return;

                // The status is only replaced when no capture is in progress, so a running capture
                // keeps its status text.
                case AutoSwingCaptureEventType.AutoCaptureReady:
                    if (StateModel.Instance.Capture.IsCapturing == false)
                        _ownerWindow.StudentScreenController.Status = "Ready To Capture";
                    return;
                case AutoSwingCaptureEventType.InitializationComplete:

                    //Do Nothing
                    return;
                // Enabling a replay only sets the status text and leaves the labels as they are;
                // disabling it hides all three labels.
                case AutoSwingCaptureEventType.EnableInstantReplay:
                    _ownerWindow.StudentScreenController.Status = "Instant Replay";
                    return;
                case AutoSwingCaptureEventType.DisableInstantReplay:
                    _singleSwingView.Video.InstantReplayLabel.Visibility = Visibility.Collapsed;
                    _twoSwingView.VideoA.InstantReplayLabel.Visibility = Visibility.Collapsed;
                    _twoSwingView.VideoB.InstantReplayLabel.Visibility = Visibility.Collapsed;
                    return;
            }

        }

        /// <summary>
        /// Updates the sensitivity slider value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void UpdateSensitivitySlider(long value)
        {
            Slider micSlider = _ownerWindow.AnalysisView.ARMControl.MicSlider;
            Path path = (Path)micSlider.Template.FindName("path", micSlider);

            Brush brush = path.Fill;
            GradientBrush gradientBrush = (GradientBrush)brush;

            double scale = value / (double)32767;

            if (gradientBrush.GradientStops.Count > 0) { gradientBrush.GradientStops.Clear(); }
            gradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 173, 255, 173), 0.0));
            gradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 0, 168, 0), scale));
            gradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), scale + .1));
        }

        /// <summary>
        /// Buffering mode is restored before the event is raised, so handlers already see live
        /// video. The event is raised with null arguments.
        /// </summary>
        private void UpdateGUI_CaptureComplete()
        {
            SetBufferingMode();

            //Trigger Event
            if (this._videoCaptureComplete != null)
                _videoCaptureComplete(this, null);
        }

        /// <summary>
        /// Public so the view can route its record button here. It asks the engine for a swing
        /// trigger and does nothing if the engine reference is null.
        /// </summary>
        public void RecordButton_Click( object sender, RoutedEventArgs e )
        {
            if (_autoSwing != null)
                _autoSwing.InvokeSwingTrigger();
        }

        /// <summary>
        /// Stops engine buffering and unbinds the views, but keeps _loaded and the event
        /// subscription so that a later Activate can resume.
        /// </summary>
        public void Deactivate()
        {
            if (_autoSwing != null)
                _autoSwing.StopBuffering();

            Unbind();
        }

        /// <summary>
        /// True between Rebind and Unbind.
        /// </summary>
        bool _bound = false;
        /// <summary>
        /// Rebuilt by each StartBuffering after Load and passed to the views by SetCorrectMode; it
        /// is null before the first such call.
        /// </summary>
        Dictionary<string, FrameworkElement> _currentImageElements;

        /// <summary>
        /// Hides both image sets and stops updating them. Unbind uses it so that no element keeps
        /// drawing once the views are cleared.
        /// </summary>
        private void SetNeutralMode()
        {
            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsBuffer)
            {
                kvp.Value.Visibility = Visibility.Collapsed;
            }
            
            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsBuffer)
            {
                kvp.Value.DoUpdate = false;
            }

            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsCapture)
            {
                kvp.Value.Visibility = Visibility.Collapsed;
            }

            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsCapture)
            {
                kvp.Value.DoUpdate = false;
            }
        }

        /// <summary>
        /// Shows and updates the buffer images, hides and freezes the capture images, and points
        /// the student screen at the live video control.
        /// </summary>
        private void SetBufferingMode()
        {
            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsBuffer)
            {
                kvp.Value.Visibility = Visibility.Visible;
            }
            
            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsBuffer)
            {
                kvp.Value.DoUpdate = true;
            }

            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsCapture)
            {
                kvp.Value.Visibility = Visibility.Collapsed;
            }

            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsCapture)
            {
                kvp.Value.DoUpdate = false;
            }

            UpdateStudentScreenSources(false);
        }
		
        /// <summary>
        /// The reverse of buffering mode. The student screen and, if configured, the capture dialog
        /// are given the capture image of source 0.
        /// </summary>
        private void SetStoringMode()
        {
            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsBuffer)
            {
                kvp.Value.Visibility = Visibility.Collapsed;
            }

            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsBuffer)
            {
                kvp.Value.DoUpdate = false;
            }

            foreach (KeyValuePair<int, FrameworkElement> kvp in _videoFrameworkImageElementsCapture)
            {
                kvp.Value.Visibility = Visibility.Visible;
            }

            foreach (KeyValuePair<int, IVideoElement> kvp in _videoElementsCapture)
            {
                kvp.Value.DoUpdate = true;
            }
			
            UpdateStudentScreenSources(true);

            if (_captureDialog != null)
                _captureDialog.SetVideoReplayElement(_videoFrameworkImageElementsCapture[0]);
        }

        /// <summary>
        /// Picks the layout from the number of enabled sources. Any count other than 2, 3 or 4,
        /// including 0 and anything above 4, falls back to Single. Both views are set whichever
        /// mode is active.
        /// </summary>
        private void Rebind()
        {
            if (_bound == false)
            {
				switch (SettingsModel.Instance.Hardware.EnabledVideoSources.Count)
				{
					case 2:
						_singleSwingView.CurrentView = View.Dual;
						_twoSwingView.CurrentViewA = View.Dual;
						break;
					case 3:
						_singleSwingView.CurrentView = View.Triple;
						_twoSwingView.CurrentViewA = View.Triple;
						break;
					case 4:
						_singleSwingView.CurrentView = View.Quadruple;
						_twoSwingView.CurrentViewA = View.Quadruple;
						break;
					default:
						_singleSwingView.CurrentView = View.Single;
						_twoSwingView.CurrentViewA = View.Single;
						break;
				}
				_videoControlControl.DisablePlaybackGUI();
                _bound  =  true;            }
        }

        private void Unbind()
        {
            if (_bound == true)
            {
				_singleSwingView.ClearVideoWindows();
				_twoSwingView.ClearVideoWindowsA();
				_twoSwingView.ClearVideoWindowsB();
				SetNeutralMode();
                _bound  =  false;
            }
        }

        /// <summary>
        /// Configures the classes for capture mode.
        /// </summary>
        public void Activate(ViewMode mode)
        {
            // Elements are created only for indexes that do not have them yet, so reactivation
            // reuses existing ones. Only the buffer image goes into the Grid; the capture image
            // reaches the screen through the student screen and the capture dialog.
            Load();
            for (int i = 0; i < SettingsModel.Instance.Hardware.EnabledVideoSources.Count; i++)
            {
                if (!_videoFrameworkElements.ContainsKey(i))
                {
                    _videoFrameworkImageElementsBuffer[i] = new System.Windows.Controls.Image();
                    _videoElementsBuffer[i] = VideoElementHelper.CreateVideoElement(_videoFrameworkImageElementsBuffer[i] as System.Windows.Controls.Image);
                    _videoFrameworkImageElementsCapture[i] = new System.Windows.Controls.Image();
                    _videoElementsCapture[i] = VideoElementHelper.CreateVideoElement(_videoFrameworkImageElementsCapture[i] as System.Windows.Controls.Image);
                    Grid videoGrid = new Grid();
                    videoGrid.Children.Add(_videoFrameworkImageElementsBuffer[i]);
                    _videoFrameworkElements[i] = videoGrid;
                }
            }
            // Unbinding first forces Rebind to run even when the views were already bound, so the
            // layout follows the current source count.
            Unbind();
            Rebind();
            StartBuffering();
            SetCorrectMode();
            SetCorrectView();
        }
		/// <summary>
		/// Unlike Rebind, this updates only the view of the active mode and leaves it unchanged for
		/// counts outside 1–4.
		/// </summary>
		private void SetCorrectView()
		{
			if(StateModel.Instance.Workspace.CurrentViewMode == ViewMode.SingleViewMode)
			{
				if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 1)
					_singleSwingView.CurrentView = View.Single;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 2)
					_singleSwingView.CurrentView = View.Dual;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 3)
					_singleSwingView.CurrentView = View.Triple;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 4)
					_singleSwingView.CurrentView = View.Quadruple;
			}
			else if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.DualViewMode)
			{
				if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 1)
					_twoSwingView.CurrentViewA = View.Single;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 2)
					_twoSwingView.CurrentViewA = View.Dual;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 3)
					_twoSwingView.CurrentViewA = View.Triple;
				else if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 4)
					_twoSwingView.CurrentViewA = View.Quadruple;
			}
		}
        /// <summary>
        /// In single mode both sides of the two-swing view are cleared before the single view is
        /// filled. In dual mode side A gets the elements and side B is set to null. Any other view
        /// mode throws.
        /// </summary>
        private void SetCorrectMode()
        {
			if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.SingleViewMode)
			{
				_twoSwingView.ClearVideoWindowsA();
				_twoSwingView.ClearVideoWindowsB();
				_singleSwingView.SetVideoWindows(_currentImageElements);
			}
			else if (SystemModel.Instance.State.Workspace.CurrentViewMode == ViewMode.DualViewMode)
			{
				_singleSwingView.ClearVideoWindows();
				_twoSwingView.SetVideoWindowsA(_currentImageElements);
				_twoSwingView.SetVideoWindowsB(null);
			}
			else
				throw new Exception("Can't activate unimplemented view mode: " + SystemModel.Instance.State.Workspace.CurrentViewMode);
		}
        /// <summary>
        /// Null until ConfigCaptureDialog is called; SetStoringMode checks it before handing over
        /// the replay element.
        /// </summary>
        TelnoRen.Present.GUI.Dialogs.CaptureDialog _captureDialog;

        /// <summary>
        /// Configures the capture dialog.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public void ConfigCaptureDialog(CaptureDialog dialog)
        {
            _captureDialog = dialog;
        }
	}
}
