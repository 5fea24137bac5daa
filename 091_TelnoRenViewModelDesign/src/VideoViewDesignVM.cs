/*
 * Gives the video view a fixed sample layout. It has two capture windows and two playback windows,
 * a dual angle count, playback windows shown, capture windows hidden and screen recording flagged
 * on. Each window collection is a DynamicData SourceList, connected and bound to a read-only
 * observable collection before any items are added. The bound collections therefore take the adds
 * through the live subscription. Every method is empty, no event is raised, and most other
 * properties keep their type defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DynamicData;
using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace TelnoRen.ViewModel.Design
{
    public sealed class VideoViewDesignVM : IVideoViewVM
    {
        /// <summary>
        /// These bound views are the only references kept. The SourceList instances stay local to
        /// the constructor.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IViewPortWindowCaptureVM> _captureWindowVMs;
        private readonly ReadOnlyObservableCollection<IViewPortWindowVM> _playbackWindowVMs;

        public VideoViewDesignVM()
        {
            var capture = new SourceList<IViewPortWindowCaptureVM>();
            // Bind(out) assigns the field. Subscribe() is needed because the bind pipeline does
            // nothing until it is subscribed. The subscription is not stored.
            capture.Connect().Bind(out _captureWindowVMs).Subscribe();
            // The subscription is already active, so each Add appears in _captureWindowVMs, which
            // ends up with two items.
            capture.Add(new ViewPortWindowCaptureDesignVM());
            capture.Add(new ViewPortWindowCaptureDesignVM());

            var playback = new SourceList<IViewPortWindowVM>();
            // Same pattern as above for the playback list, which also ends up with two windows.
            playback.Connect().Bind(out _playbackWindowVMs).Subscribe();
            playback.Add(new ViewPortWindowPlaybackDesignVM());
            playback.Add(new ViewPortWindowPlaybackDesignVM());
            


            // Shows the playback windows and hides the capture windows, so the sample view
            // displays the playback pair.
            ShowPlaybackWindows = true;
            ShowCaptureWindows = false;
            AngleCount = ViewAnglesEnum.Dual;
            IsScreenCaptureRecording = true;

        }
        public IVideoViewWindowOrderVM ReorderedWindowOrder { get; set; }
        /// <summary>
        /// Neither drawing event is ever raised here.
        /// </summary>
        public event MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.UndoEntryAddedEventHandler UndoActionAdded;
        public event MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.ToolChangedEventHandler OnToolChanged;

        /// <summary>
        /// Exposes the bound views, which cannot be changed from outside.
        /// </summary>
        public ReadOnlyObservableCollection<IViewPortWindowCaptureVM> CaptureWindowVMs => _captureWindowVMs;
        public ReadOnlyObservableCollection<IViewPortWindowVM> PlaybackWindowVMs => _playbackWindowVMs;
        public double Opacity { get; set; }
        public IViewPortWindowVM PrimaryCaptureWindow { get; set; }
        public IViewPortWindowVM PrimaryPlaybackWindow { get; set; }
        public ViewAnglesEnum AngleCount { get; set; }
        public MelraLin.MotionCatalyst.DomainModel.Analysis.VideoZoomModeEnum ViewPortZoomMode { get; set; }
        public bool ShowCaptureWindows { get; set; }
        public bool ShowPlaybackWindows { get; set; }
        /// <summary>
        /// Constant true, so the no-person warning is always reported as showing.
        /// </summary>
        public bool ShowNoPersonWarning => true;
        public MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.DrawingTool DrawingTool { get; set; }
        public double DrawingThickness { get; set; }
        public System.Windows.Media.Color DrawingColor { get; set; }
        public string OpacityValue { get; set; }
        public bool UserInteractionEnabled { get; set; }

        /// <summary>
        /// Like every method in this class, this one has no effect.
        /// </summary>
        public void OpenTake()
        {
           
        }

        public ICommand PlayPauseCommand { get; private set; }
        public bool ZoomingEnabled { get; set; }
        public void ReorderAngles()
        {
           
        }

        public void ReorderAngles(bool suppressEvent)
        {
           
        }

        /// <summary>
        /// desiredOrder is ignored.
        /// </summary>
        public void ApplyAngleOrder(System.Collections.Generic.List<MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum> desiredOrder)
        {
            
        }

        /// <summary>
        /// Never raised, and ImportSwings below is never raised either.
        /// </summary>
        public event System.Action<MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort> ViewPortWindowsChanged;
        
        public void CloseTake()
        {
          
        }

        public void ClearDrawings()
        {
            
        }

        public event System.Action<string[], MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student> ImportSwings;
        public System.Windows.Input.Cursor Cursor { get; set; }
        public bool PlaybackWindowsVisible { get; set; }
        public bool CaptureWindowsVisible { get; set; }
        public bool IsScreenCaptureRecording { get; set; }
        /// <summary>
        /// Always null, so there is no command to run.
        /// </summary>
        public ICommand OpenCameraSettingsCommand => null;

        public void Dispose()
        {
           
        }
    }
}
