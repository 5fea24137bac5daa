/*
 * Manages the motion capture visuals of one viewport, exposed as MotionCaptureViewPortVM on
 * IDataVisualsViewPortVM. It holds the active tool, debug collections of detected bounding boxes
 * and 2D key points, loose 3D objects and the skeleton container, along with visibility and
 * loading flags. The overlay mirroring, flipping and rotation are read-only and change only
 * through UpdateOverlayTransforms, which takes all three at once. Visibility changes of 3D visuals
 * are reported through the inherited UpdateModelVisual3DVisibility event.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Media.Media3D;
using MelraLin.Utils;
using ReactiveUI;
using System.Windows.Controls;
using System.Windows.Media;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Reactive;
using MelraLin.Utils.Rx;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using Size = MelraLin.Utils.Types.Size;
using Vector3 = MelraLin.Utils.Types.Vector3;
using Matrix = System.Windows.Media.Matrix;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// The ViewModel in charge of managing the motion capture data visualizations. 
    /// </summary>
    public interface IMotionCaptureViewPortVM
        : IModelVisualUpdateService, IReactiveObject, IDisposable
    {
        MotionCaptureToolsEnum ActiveTool { get; }
        /// <summary>
        /// These are mutable observable collections exposed directly, so views bind to their change
        /// notifications. The element types are person detection results and IPoseKeyPointVM key
        /// points.
        /// </summary>
        ObservableCollection<PersonDetectionResult> DebugBoundingBox {  get; }
        ObservableCollection<IPoseKeyPointVM> DebugKeyPoints { get; }
        ObservableCollection<ModelVisual3D> Objects { get; }

        ModelVisual3D SkeletonObjects { get; }

        /// <summary>
        /// Camera the view port starts with.
        /// </summary>
        Camera DefaultCamera { get; }
        bool IsSkeletonVisible { get; }
        bool IsHitTestVisible { get; }
        bool IsVisible { get; }
        /// <summary>
        /// Unlike the flags above, these six debug display flags can be set by consumers.
        /// </summary>
        bool ShowPoseKeyPoint { get; set; }
        bool ShowPoseKeyPointScore { get; set; }
        bool ShowPersonBoundingBox { get; set; }
        bool ShowPersonBoundingBoxMaxScore { get; set; }
        bool ShowPoseKeyPointName { get; set; }
        bool ShowPersonBoundingBoxDashed { get; set; }

        float VisualScale { get; }

        /// <summary>
        /// Shows or hides the skeleton visuals again from the current settings.
        /// </summary>
        void RefreshSkeletonVisibility();
        public bool IsLoading { get; }
        public bool IsLongLoading { get; }
        bool OverlayIsMirrored { get; }
        bool OverlayIsFlipped { get; }
        double OverlayDeltaRotation { get; }
        void UpdateOverlayTransforms(bool isMirrored, bool isFlipped, double deltaRotation);
  }
}
