/*
 * Controls the video area: the capture and playback windows of each viewport, their reordering,
 * angle count and zoom mode. It also covers opacity and drawing tool, thickness and color
 * settings, and opening and closing takes and clearing drawings. Undo, tool change and viewport
 * window change events are raised for listeners. Opacity appears twice, as the double Opacity and
 * the string OpacityValue.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Interfaces;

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
    bool ShowCaptureWindows { get; set; }
    bool ShowPlaybackWindows { get; set; }
    double Opacity { get; set; }
    DrawingTool DrawingTool { get; set; }
    double DrawingThickness { get; set; }
    Color DrawingColor { get; set; }
    void OpenTake();
    void CloseTake();
    void ClearDrawings();
    Cursor Cursor { get; set; }
    /// <summary>
    /// These two settable flags are separate members from ShowCaptureWindows and
    /// ShowPlaybackWindows above.
    /// </summary>
    bool PlaybackWindowsVisible { get; set; }
    bool CaptureWindowsVisible { get; set; }
    bool IsScreenCaptureRecording { get; }
    string OpacityValue { get; set; }
    bool UserInteractionEnabled { get; set; }
    ICommand PlayPauseCommand { get; }
    bool ZoomingEnabled { get; set; }
    ICommand OpenCameraSettingsCommand { get; }
    /// <summary>
    /// Two overloads; the one taking suppressEvent lets a caller reorder while asking that no event
    /// be raised.
    /// </summary>
    void ReorderAngles();
    void ReorderAngles(bool suppressEvent);

    event Action<ViewPort> ViewPortWindowsChanged;
}
