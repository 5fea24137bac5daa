/*
 * Hosts the capture and playback viewport windows and is passed to IToolsVM through AddViewPort.
 * It publishes both window collections read-only, with a primary window of each kind, plus the
 * angle count, zoom mode, drawing tool, thickness, color, visibility and opacity. OpenTake,
 * CloseTake and ClearDrawings take no arguments, and ReorderAngles has an overload that takes
 * suppressEvent. Undo entries, tool changes and viewport window changes are reported through
 * events.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MotionCatalyst.Settings.Gui;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
namespace TelnoRen.ViewModel.Interfaces
{
    public interface IVideoViewVM : IDisposable
    {
        IVideoViewWindowOrderVM ReorderedWindowOrder { get; }

        event UndoEntryAddedEventHandler UndoActionAdded;
        event ToolChangedEventHandler OnToolChanged;

        ReadOnlyObservableCollection<IViewPortWindowCaptureVM> CaptureWindowVMs { get; }

        ReadOnlyObservableCollection<IViewPortWindowVM> PlaybackWindowVMs { get; }

        IViewPortWindowVM PrimaryCaptureWindow { get; }

        IViewPortWindowVM PrimaryPlaybackWindow { get; }

        ViewAnglesEnum AngleCount { get; set; }

        VideoZoomModeEnum ViewPortZoomMode { get; set; }

        /// <summary>
        /// ShowCaptureWindows and ShowPlaybackWindows form a separate settable pair from
        /// CaptureWindowsVisible and PlaybackWindowsVisible below.
        /// </summary>
        bool ShowCaptureWindows { get; set; }
        bool ShowPlaybackWindows { get; set; }

        DrawingTool DrawingTool { get; set; }

        double DrawingThickness { get; set; }

        Color DrawingColor { get; set; }

        void OpenTake();
        void CloseTake();
        void ClearDrawings();
        double Opacity { get; set; }
        Cursor Cursor { get; set; }

        bool PlaybackWindowsVisible { get; set; }
        bool CaptureWindowsVisible { get; set; }
        bool IsScreenCaptureRecording { get; }
        string OpacityValue { get; set; }

        bool UserInteractionEnabled { get; set; }

        ICommand PlayPauseCommand { get; }

        bool ZoomingEnabled { get; set; }
        public ICommand OpenCameraSettingsCommand { get; }

        void ReorderAngles();

        void ReorderAngles(bool suppressEvent);

        event Action<ViewPort> ViewPortWindowsChanged;
    }
}
