using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Analysis screen with two video viewports, data boxes and drop targets for takes.
/// </summary>
public interface IMultiViewVM : IReactiveObject,
    IEnableLogger,
    IDropTarget,
    IDropTargetEx,
    IDropTargetEnter,
    IDropTargetLeave,
    IDisposable
{
    IQuickStartPanelVM QuickStart { get; }

    /// <summary>
    /// Viewport A; every A/B pair below refers to the same two viewports.
    /// </summary>
    IVideoViewVM VideoViewA { get; }

    IVideoViewVM VideoViewB { get; }

    IDataBoxesVM DataBoxes { get; }
    
    IMotionCaptureToolsMenuVM MotionCaptureToolsMenuVM { get; }

    /// <summary>
    /// Centre-of-mass settings are held per viewport so A and B can differ.
    /// </summary>
    IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortA { get; }

    IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortB { get; }
    
    ILayoutFavoritesVM LayoutFavorites { get; }

    AnalysisModeEnum Mode { get; }

    /// <summary>
    /// Are we drag/dropping into View PortA right now? This keeps
    /// the drag handles or other control panel elements from taking the
    /// drag and dropping the view...
    /// </summary>
    bool IsDraggingViewPortA { get; set; }

    /// <summary>
    /// Are we drag/dropping into View PortB right now? This keeps
    /// the drag handles or other control panel elements from taking the
    /// drag and dropping the view...
    /// </summary>
    bool IsDraggingViewPortB { get; set; }

    MultiViewModeEnum MultiViewMode { get; }

    bool HideDataboxes { get; set; }

    /// <summary>
    /// This flag allows the user to completely interact with the OxyPlot A viewport;
    /// </summary>
    bool CanInteractWithViewPortA { get; set; }

    /// <summary>
    /// This flag allows the user to completely interact with the OxyPlot B viewport.
    /// </summary>
    bool CanInteractWithViewPortB { get; set; }

    bool IsViewPortASelected { get; set; }

    bool IsViewPortBSelected { get; set; }

    /// <summary>
    /// Used with OpacityBlendValue when the two viewports are shown blended.
    /// </summary>
    double OpacitySliderValue { get; set; }

    /// <summary>
    /// Must be one of the entries in AnalysisViewModes.
    /// </summary>
    IViewModeEntryVM AnalysisViewMode { get; set; }

    ObservableCollection<IViewModeEntryVM> AnalysisViewModes { get; }

    bool ShowLaunchMonitorView { get; set; }

    /// <summary>
    /// Must be one of the entries in AngleModes.
    /// </summary>
    IScreenLayoutItemVM SelectedScreenLayout { get; set; }

    ObservableCollection<IScreenLayoutItemVM> AngleModes { get; }

    bool FillEnabled { get; set; }

    bool CameraLayoutEnabled { get; set; }

    /// <summary>
    /// Read-only gates; ShowDropZoneA and ShowDropZoneB only control display.
    /// </summary>
    bool EnableDropZoneA { get; }

    bool EnableDropZoneB { get; }


    /// <summary>
    /// Raised before the import runs so the shell can subscribe and show progress, then start it.
    /// </summary>
    event Action<IImportPleaseWaitVM> ImportStarted;
    
    /// <summary>
    /// True when the two viewports play without being kept in sync.
    /// </summary>
    bool IsUnlinkedPlayback { get; }
    
    bool ShowQuickStartMenu { get; }
    
    IViewPortStatusPanelVMs ViewPortStatusPanels { get; }

    ICommand PlayPauseCommand { get; }
    bool ShowDropZoneA { get; set; }
    bool ShowDropZoneB { get; set; }

    double OpacityBlendValue { get; set; }

    /// <summary>
    /// Remembered so the mode can be restored when buffering or playback ends.
    /// </summary>
    IViewModeEntryVM PreviousBufferingMode { get; set; }

    IViewModeEntryVM PreviousPlaybackMode { get; set; }

    ICaptureOptionsVM CaptureOptions { get; }

    bool IsCaptureBuffering { get; }
    
    ICaptureCountdownTriggerVM CountdownTriggerVM { get; }
    
    Thickness MotionCaptureMenuMargin { get; }
    
    /// <summary>
    /// The order of the given viewport is copied to the other one.
    /// </summary>
    void SyncAngleOrderBetweenViewPorts(ViewPort sourceViewPort);
}
