/*
 * Assembles a multi-view screen model from other sample models: a quick-start panel, two video
 * views and data boxes. It starts in playback mode, with the data-centric view shown and both
 * viewports selected. It offers four camera-layout choices, a blend value of one half and full
 * opacity for both viewports. Every other property is a plain auto-property without change
 * notification. The import method returns null, and the drag-and-drop handlers do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.ProgramSettings;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Input;


namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class MultiViewDesignVM : IMultiViewVM, IDropTargetEnter, IDropTargetLeave, IDropTarget
    {
        public MultiViewDesignVM()
        {
            // The four child models are created once here, behind private setters. VideoViewA and
            // VideoViewB get separate instances, so state set on one does not appear in the other.
            QuickStart = new QuickStartPanelDesignVM();
            VideoViewA = new VideoViewDesignVM();
            VideoViewB = new VideoViewDesignVM();
            DataBoxes = new DataBoxesDesignVM();

            Mode = AnalysisModeEnum.Playback;
            ShowDataCentricView = true;
            ViewModesEnabled = true;
            CameraLayoutEnabled = true;
            
            // Only the Single and Triple layouts are enabled. SelectedScreenLayout is not set, so
            // no item starts selected. The IsDualViewEnabled, IsTripleViewEnabled and
            // IsQuadrupleViewEnabled flags are not derived from this list and stay false.
            ViewportViewModes = new List<IScreenLayoutItemVM>()
            {
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Single, "1 Camera"){IsEnabled=true},
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Dual, "2 Cameras") {IsEnabled=false},
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Triple, "3 Cameras") {IsEnabled=true},
                new ScreenLayoutItemDesignVM(ViewAnglesEnum.Quadruple, "4 Cameras") {IsEnabled=false},
            };
            // The blend starts at 0.5 while each viewport's own opacity starts at 1, fully opaque.
            // Nothing here links the blend value to the two opacities, so changing one leaves the
            // others as they are.
            OpacityBlendValue = 0.5;
            ViewPortAOpacity = 1;
            ViewPortBOpacity = 1;

            // Both viewports start selected at once. The two flags are independent, and nothing
            // here keeps only one of them selected.
            IsViewPortASelected = true;
            IsViewPortBSelected = true;
        }
        #region IMultiViewVM Members

        public IQuickStartPanelVM QuickStart
        {
            get;
            private set;
        }

        public IVideoViewVM VideoViewA
        {
            get;
            private set;
        }

        public IVideoViewVM VideoViewB
        {
            get;
            private set;
        }

        public IDataBoxesVM DataBoxes
        {
            get;
            private set;
        }

        public AnalysisModeEnum Mode
        {
            get;
            set;
        }

        public bool IsDraggingViewPortA
        {
            get;
            set;
        }

        public bool IsDraggingViewPortB
        {
            get;
            set;
        }

        public MultiViewModeEnum MultiViewMode
        {
            get;
            set;
        }

        public bool FillViewPort
        {
            get;
            set;
        }

        public bool HideDataboxes
        {
            get;
            set;
        }

        public bool IsViewPortASelected
        {
            get;
            set;
        }

        public bool IsViewPortBSelected
        {
            get;
            set;
        }

        public AnalysisViewModeEnum AnalysisViewMode
        {
            get;
            set;
        }

        public bool ShowLaunchMonitorView
        {
            get;
            set;
        }

        public bool CanShowLaunchMonitorView
        {
            get;
            set;
        }

        public IDataBoxLaunchMonitorVM LaunchMonitorView
        {
            get;
            set;
        }

        public IScreenLayoutItemVM SelectedScreenLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Stays 0. It is computed neither from ViewportViewModes nor from SelectedScreenLayout.
        /// </summary>
        public int SelectedAngleCount
        {
            get;
            set;
        }

        public int AnalysisViewModeIndex
        {
            get;
            set;
        }

        public List<IScreenLayoutItemVM> ViewportViewModes
        {
            get;
            set;
        }

        public bool FillEnabled
        {
            get;
            set;
        }

        public bool CameraLayoutEnabled
        {
            get;
            set;
        }

        public bool ViewModesEnabled
        {
            get;
            set;
        }

        public bool ShowDataCentricView
        {
            get;
            set;
        }

        public bool ShowVideoOverlayView
        {
            get;
            set;
        }

        public bool ShowDropZoneIndicationA
        {
            get;
            set;
        }

        public bool ShowDropZoneIndicationB
        {
            get;
            set;
        }
        
        public double OpacityBlendValue
        {
            get;
            set;
        }
        
        public double ViewPortAOpacity
        {
            get;
            set;
        }

        public double ViewPortBOpacity
        {
            get;
            set;
        }

        /// <summary>
        /// Ignores the paths and the student, raises no ImportSwings, and returns null instead of a
        /// wait model. A caller of this class must check the result for null before using it.
        /// </summary>
        public IExportImportPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths, IStudent student)
        {
            return null;
        }
        public event Action<string[], IStudent> ImportSwings;

        public bool IsLinkedPlayback
        {
            get;
            set;
        }

        public ICommand ViewPortAClickCommand
        {
            get;
            set;
        }

        public ICommand ViewPortBClickCommand
        {
            get;
            set;
        }

        public bool IsDualViewEnabled
        {
            get;
            set;
        }

        public bool IsTripleViewEnabled
        {
            get;
            set;
        }

        public bool IsQuadrupleViewEnabled
        {
            get;
            set;
        }

        public bool IsSingleView
        {
            get;
            set;
        }

        public bool IsDualView
        {
            get;
            set;
        }

        public bool IsTripleView
        {
            get;
            set;
        }

        public bool IsQuadrupleView
        {
            get;
            set;
        }

        #endregion

        public void DragStarted(IDragInfo dragInfo)
        {
            // no implementation
        }

        public void DragStopped(IDragInfo dragInfo)
        {
            // no implementation
        }

        #region IDropTarget Members

        /// <summary>
        /// dropInfo.Effects is left unset, so the library's default of no effect applies and the
        /// drag shows that a drop is not allowed.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            // no implementation
        }

        public void Drop(IDropInfo dropInfo)
        {
            // no implementation
        }

        #endregion

        #region IDropTargetLeave Members

        /// <summary>
        /// Neither DragLeave nor DragEnter touches ShowDropZoneIndicationA or
        /// ShowDropZoneIndicationB, so both flags stay false throughout a drag.
        /// </summary>
        public void DragLeave(IDropInfo mDropInfo)
        {
            // no implementation
        }

        #endregion

        #region IDropTargetEnter Members

        public void DragEnter(IDropInfo mDropInfo)
        {
            // no implementation
        }

        #endregion
    }
}
