/*
 * Gives a video view fixed sample state: two playback view-port windows shown, capture windows
 * hidden, a dual angle count, a status panel, and screen capture marked as recording. Everything
 * else is either a plain auto-property or a member that does nothing. The drag-and-drop handlers
 * and the take, buffering and drawing methods have empty bodies, and StartNewImportSession returns
 * null. The three events are declared but never raised, which the CS0067 suppression on the class
 * covers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.MyControls.Drawing;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", 
        Justification = "Design Time"), 
     SuppressMessage("ReSharper", "CSharpWarnings::CS0067", 
        Justification = "Design Time")]
    public class VideoViewDesignVM : IVideoViewVM
    {
        #region Constructors

        /// <summary>
        /// Only the playback list is created. CaptureWindowVMs is never assigned, so it reads null,
        /// and the primary and reordered window properties are also left null.
        /// </summary>
        public VideoViewDesignVM()
        {
            PlaybackWindowVMs = new ObservableCollection<IViewPortWindowVM>
            {
                new ViewPortWindowDesignVM(),
                new ViewPortWindowDesignVM()
            };
            // ShowPlaybackWindows and ShowCaptureWindows are set, but the separate
            // PlaybackWindowsVisible and CaptureWindowsVisible properties are not, so both of
            // those read false.
            ShowPlaybackWindows = true;
            ShowCaptureWindows = false;
            AngleCount = ViewAnglesEnum.Dual;
            ViewPortStatusPanel = new ViewPortStatusPanelDesignVM();
            IsScreenCaptureRecording = true;
        }

        #endregion

        #region Properties

        public IViewPortStatusPanelVM ViewPortStatusPanel
        {
            get;
            private set;
        }

        public ObservableCollection<IViewPortWindowVM> CaptureWindowVMs { get; private set; }

        /// <summary>
        /// A plain List rather than an observable collection, so changing its items raises no
        /// collection-change notice for bindings.
        /// </summary>
        public List<IViewPortWindowVM> ReorderedCaptureWindowVMs { get; set; }

        public ObservableCollection<IViewPortWindowVM> PlaybackWindowVMs { get; private set; }

        public List<IViewPortWindowVM> ReorderedPlaybackWindowVMs { get; set; }

        public IViewPortWindowVM PrimaryCaptureWindow { get; set; }

        public IViewPortWindowVM PrimaryPlaybackWindow { get; set; }

        public ViewAnglesEnum AngleCount { get; set; }

        public VideoZoomModeEnum ViewPortZoomMode { get; set; }

        public bool ShowCaptureWindows { get; set; }

        public bool ShowPlaybackWindows { get; set; }

        public DrawingController.Tool DrawingTool { get; set; }
        /// <summary>
        /// DrawingThickness starts at 0.0 and DrawingColor at the default Color value, whose
        /// channels are all zero, until they are set.
        /// </summary>
        public double DrawingThickness { get; set; }
        public Color DrawingColor { get; set; }

        #region SyncSlider

        public double SyncSliderValue
        {
            get;
            set;
        }
        /// <summary>
        /// SyncSliderMaximum and SyncSliderTickFrequency have private setters that are never
        /// called, so a bound slider sees 0 for both. SyncSliderValue is the only writable slider
        /// value.
        /// </summary>
        public double SyncSliderMaximum
        {
            get;
            private set;
        }

        public double SyncSliderTickFrequency
        {
            get;
            private set;
        }

        /// <summary>
        /// All three slider drag commands are never assigned and stay null.
        /// </summary>
        public ICommand SyncSliderThumbDragStartCommand
        {
            get;
            private set;
        }

        public ICommand SyncSliderThumbDragStopCommand
        {
            get;
            private set;
        }

        public ICommand SyncSliderThumbDragValueCommand
        {
            get;
            private set;
        }
        #endregion

        #region MouseWheel

        public bool PanningEnabled { get; set; }

        #endregion

        #region Cursor

        public Cursor Cursor { get; set; }

        #endregion

        public bool PlaybackWindowsVisible
        {
            get;
            set;
        }

        public bool CaptureWindowsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the screen capturing is in progress
        /// </summary>
        public bool IsScreenCaptureRecording
        {
            get;
            set;
        }


        public bool ShowDropZoneIndication { get; set; }
        
        #endregion

        #region Events

        public event Action ViewPortWindowsChanged;

        public event Action AngleCountChanged;

        public event Action<string[], IStudent> ImportSwings;

        /// <summary>
        /// An ordinary string that is null until set; nothing in this class switches states based
        /// on it.
        /// </summary>
        public string VisualState
        {
            get; 
            set; 
        }
        #endregion
        
        #region Methods

        public void RightButtonClicked()
        {
            
        }

        public void DragStarted(IDragInfo dragInfo)
        {
        }

        public void DragStopped(IDragInfo dragInfo)
        {
        }

        public void DragOver(IDropInfo dropInfo)
        {

        }

        public void Drop(IDropInfo dropInfo)
        {
        }

        public void OpenTake(ITake take, IEnumerable<TelnoRen.Common.CameraAngleEnum> videoAnglesOrder)
        {

        }

        public void StartBuffering()
        {
            
        }

        public void StopBuffering()
        {
            
        }

        public void FreeVideoResources()
        {
            
        }

        /// <summary>
        /// Returns null instead of a wait view model, so a caller that uses the result without
        /// checking it gets a NullReferenceException.
        /// </summary>
        public IExportImportPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths, IStudent student)
        {
            return null;
        }

        public void CloseTake(ITake take)
        {
            
        }

        public void ClearDrawings()
        {
            
        }

        #endregion

    }
}
