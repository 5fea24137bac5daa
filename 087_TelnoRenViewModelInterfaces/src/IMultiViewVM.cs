/*
 * Describes the analysis screen with two viewports, A and B. For each it covers video views, drop
 * zones, selection and interaction flags, and its own motion capture settings. The screen also
 * holds data boxes, layouts and view modes. The drag-and-drop target interfaces are on this same
 * object, so it handles drops as well as the drop-zone flags. ImportStarted hands out an
 * IImportPleaseWaitVM once an import begins.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using ReactiveUI;
using Splat;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IMultiViewVM : IReactiveObject, IEnableLogger, IDropTarget, IDropTargetEx, IDropTargetEnter,
        IDropTargetLeave, IDisposable
    {
        #region Library
        event Action<IImportPleaseWaitVM> ImportStarted;
        IQuickStartPanelVM QuickStart { get; }
        #endregion
        #region View Ports
        IVideoViewVM VideoViewA { get; }
        IVideoViewVM VideoViewB { get; }
        bool IsUnlinkedPlayback { get; }
        /// <summary>
        /// Takes the source viewport, from which angle order is synced to the other viewport.
        /// </summary>
        void SyncAngleOrderBetweenViewPorts(ViewPort sourceViewPort);
        #endregion
        #region Data Boxes
        IDataBoxesVM DataBoxes { get; }
        #endregion
        #region Motion Capture
        IMotionCaptureToolsMenuVM MotionCaptureToolsMenuVM { get; }
        /// <summary>
        /// CoM settings exist once per viewport, unlike the single motion capture tools menu above.
        /// </summary>
        IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortA { get; }
        IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortB { get; }
        ILayoutFavoritesVM LayoutFavorites { get; }
        #endregion
        #region Analysis
        AnalysisModeEnum Mode { get; }
        bool IsDraggingViewPortA { get; set; }
        bool IsDraggingViewPortB { get; set; }
        MultiViewModeEnum MultiViewMode { get; }
        bool HideDataboxes { get; set; }
        bool CanInteractWithViewPortA { get; set; }
        bool CanInteractWithViewPortB { get; set; }
        bool IsViewPortASelected { get; set; }
        bool IsViewPortBSelected { get; set; }
        double OpacitySliderValue { get; set; }
        /// <summary>
        /// Selects from AnalysisViewModes, just as SelectedScreenLayout selects from AngleModes.
        /// </summary>
        IViewModeEntryVM AnalysisViewMode { get; set; }
        ObservableCollection<IViewModeEntryVM> AnalysisViewModes { get; }
        bool ShowLaunchMonitorView { get; set; }
        IScreenLayoutItemVM SelectedScreenLayout { get; set; }
        ObservableCollection<IScreenLayoutItemVM> AngleModes { get; }
        bool FillEnabled { get; set; }
        bool CameraLayoutEnabled { get; set; }
        /// <summary>
        /// The EnableDropZone flags are read-only while the ShowDropZone flags below are settable,
        /// so showing a zone and allowing drops on it are separate states.
        /// </summary>
        bool EnableDropZoneA { get; }
        #endregion
        bool EnableDropZoneB { get; }
        
        ICommand PlayPauseCommand { get; }

        bool ShowDropZoneA { get; set; }

        bool ShowDropZoneB { get; set; }

        bool ShowQuickStartMenu { get; }

        /// <summary>
        /// A second opacity value beside OpacitySliderValue; keep the two apart when changing
        /// blending.
        /// </summary>
        double OpacityBlendValue { get; set; } //static opacity used in capture            

        /// <summary>
        /// Each of these holds one IViewModeEntryVM, separate from the current AnalysisViewMode.
        /// </summary>
        IViewModeEntryVM PreviousBufferingMode { get; set; }

        IViewModeEntryVM PreviousPlaybackMode { get; set; }

        ICaptureOptionsVM CaptureOptions { get; }

        bool IsCaptureBuffering { get; }

        ICaptureCountdownTriggerVM CountdownTriggerVM { get; }

        Thickness MotionCaptureMenuMargin { get; }
        IViewPortStatusPanelVMs ViewPortStatusPanels { get; }
    }
}
