/*
 * Design-time analysis panel view model. The constructor creates child design view models: the
 * quick start panel, one video view per viewport, data boxes, the motion capture tools menu, a CoM
 * settings object per viewport, status panels, capture options, a countdown trigger and layout
 * favourites. It then fills the camera layout list and the analysis view mode list. Mode is fixed
 * at Playback and both viewports start selected. The drag-and-drop handlers do nothing, and
 * Dispose passes disposal on to the data boxes and the two video views. ViewModeEntryDesignVM,
 * defined alongside, is the entry type used in the view mode list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using JetBrains.Annotations;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// View model for the analysis panel.
    /// </summary>
    [UsedImplicitly]
    public sealed class MultiViewDesignVM : ReactiveObject, IMultiViewVM
    {
        /// <summary>
        /// Zero on every side, so the motion capture menu gets no offset from its container.
        /// </summary>
        public Thickness MotionCaptureMenuMargin { get; } = new Thickness(0);

        public MultiViewDesignVM()
        {
            QuickStart = new QuickStartPanelDesignVM();

            // Viewports A and B each get their own instance; both are disposed again in Dispose.
            VideoViewA = new VideoViewDesignVM();
            VideoViewB = new VideoViewDesignVM();

            DataBoxes = new DataBoxesDesignVM();
            MotionCaptureToolsMenuVM = new Analysis.DataVisuals.MotionCapture.MotionCaptureToolsMenuDesignVM();
            // Each viewport has its own CoM settings object, so the two can be shown with
            // different values.
            MotionCaptureCoMSettingsViewPortA = new Analysis.DataVisuals.MotionCapture.MotionCaptureCoMSettingsDesignVM();
            MotionCaptureCoMSettingsViewPortB = new Analysis.DataVisuals.MotionCapture.MotionCaptureCoMSettingsDesignVM();

            // Mode is get-only, so this constructor is the only place it can be assigned; the view
            // always sees Playback.
            Mode = AnalysisModeEnum.Playback;

            CameraLayoutEnabled = true;
            // Four layouts. Single and Triple are enabled while Dual and Quadruple are disabled,
            // so a view bound to this list shows both the enabled and the disabled appearance.
            AngleModes = new ObservableCollection<IScreenLayoutItemVM>()
            {
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Single, "1 Camera")
                {
                    IsEnabled = true,
                },
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Dual, "2 Cameras")
                {
                    IsEnabled = false,
                },
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Triple, "3 Cameras")
                {
                    IsEnabled = true,
                },
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Quadruple, "4 Cameras")
                {
                    IsEnabled = false,
                }
            };


            // Unlike AngleModes, all five entries here are enabled.
            AnalysisViewModes = new ObservableCollection<IViewModeEntryVM>()
            {
                new ViewModeEntryDesignVM()
                {
                    ViewMode = ViewMode.SingleSwing,
                    IsEnabled = true
                },
                new ViewModeEntryDesignVM()
                {
                    ViewMode = ViewMode.Compare,
                    IsEnabled = true
                },
                new ViewModeEntryDesignVM()
                {
                    ViewMode = ViewMode.Overlay,
                    IsEnabled = true
                },
                new ViewModeEntryDesignVM()
                {
                    ViewMode = ViewMode.Detailed,
                    IsEnabled = true
                },
                new ViewModeEntryDesignVM()
                {
                    ViewMode = ViewMode.Analysis,
                    IsEnabled = true
                }
            };
            
            // Picks the first entry (SingleSwing). This must run after AnalysisViewModes is filled,
            // because First() throws on an empty collection.
            AnalysisViewMode = AnalysisViewModes.First();
            // Sets only the slider value; OpacityBlendValue is not assigned and keeps its default
            // of 0.
            OpacitySliderValue = 0.5;

            // Both viewports start selected at the same time.
            IsViewPortASelected = true;
            IsViewPortBSelected = true;

            ViewPortStatusPanels = new ViewPortStatusPanelDesignVMs();
            CaptureOptions = new CaptureOptionsDesignVM();
            CountdownTriggerVM = new CaptureCountdownTriggerDesignVM();
            LayoutFavorites = new LayoutFavoritesDesignVM();
        }

        #region Drag and Drop methods
        public void DragOver(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo mDropInfo)
        {
        }

        public void DragEnter(IDropInfo mDropInfo)
        {
        }

        public void DragStarted(IDragInfo dragInfo)
        {
        }

        public void DragStopped(IDragInfo dragInfo)
        {
        }
        #endregion
        /// <summary>
        /// Disposes the data boxes first, then video view A, then video view B. The other child
        /// view models built in the constructor are not touched here.
        /// </summary>
        public void Dispose()
        {
            DataBoxes.Dispose();
            VideoViewA.Dispose();
            VideoViewB.Dispose();
        }

        public IQuickStartPanelVM QuickStart { get; }
        public IVideoViewVM VideoViewA { get; }
        public IVideoViewVM VideoViewB { get; }
        public IDataBoxesVM DataBoxes { get; }
        public Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureToolsMenuVM MotionCaptureToolsMenuVM { get; }
        public Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortA { get; }
        public Interfaces.Analysis.DataVisuals.MotionCapture.IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortB { get; }
        public ILayoutFavoritesVM LayoutFavorites { get; }

        /// <summary>
        /// Get-only and assigned once in the constructor.
        /// </summary>
        public AnalysisModeEnum Mode { get; }

        public bool IsDraggingViewPortA { get; set; }
        public bool IsDraggingViewPortB { get; set; }
        public MultiViewModeEnum MultiViewMode { get; set; }
        public bool HideDataboxes { get; set; }
        public bool CanInteractWithViewPortA { get; set; }
        public bool CanInteractWithViewPortB { get; set; }
        public bool IsViewPortASelected { get; set; }
        public bool IsViewPortBSelected { get; set; }

        public double OpacitySliderValue { get; set; }
        public IViewModeEntryVM AnalysisViewMode { get; set; }
        public ObservableCollection<IViewModeEntryVM> AnalysisViewModes { get; }
        public bool ShowLaunchMonitorView { get; set; }

        /// <summary>
        /// Not assigned in the constructor, so it stays null even though AngleModes is filled.
        /// </summary>
        public IScreenLayoutItemVM SelectedScreenLayout { get; set; }
        public ObservableCollection<IScreenLayoutItemVM> AngleModes { get; }
        public bool FillEnabled { get; set; }
        public bool CameraLayoutEnabled { get; set; }
        public bool EnableDropZoneA { get; set; }
        public bool EnableDropZoneB { get; set; }


        public event System.Action<IImportPleaseWaitVM>? ImportStarted;
        public bool IsUnlinkedPlayback { get; set; }
        public bool ShowQuickStartMenu { get; set; }
        public IViewPortStatusPanelVMs ViewPortStatusPanels { get; }
        public ICommand PlayPauseCommand { get; set; }
        public bool ShowDropZoneA { get; set; }
        public bool ShowDropZoneB { get; set; }
        public double OpacityBlendValue { get; set; }

        public IViewModeEntryVM PreviousBufferingMode { get; set; }

        public IViewModeEntryVM PreviousPlaybackMode { get; set; }


        public ICaptureOptionsVM CaptureOptions { get; set; }

        public bool IsCaptureBuffering { get; set; }

        public ICaptureCountdownTriggerVM CountdownTriggerVM { get; set; }

        public IEnumerable<CameraAngleEnum> GetPlaybackVideoAnglesOrder(ViewPort viewPort)
        {
            return null!;
        }

        /// <inheritdoc />
        public void SyncAngleOrderBetweenViewPorts(ViewPort sourceViewPort)
        {
        }
    }

    /// <summary>
    /// View model for an entry in the analysis view mode switcher
    /// </summary>
    [UsedImplicitly]
    public sealed class ViewModeEntryDesignVM : IViewModeEntryVM
    {
        public ViewMode ViewMode { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Always true, so every entry reports itself visible whatever its IsEnabled value.
        /// </summary>
        public bool Visibility => true;

        public ViewModeEntryDesignVM()
        {
        }

        public void Dispose()
        {
        }
    }
}
