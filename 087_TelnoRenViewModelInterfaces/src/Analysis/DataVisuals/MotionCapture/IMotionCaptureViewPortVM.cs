/*
 * The motion capture layer of a 3D viewport: the active tool, observable collections of bounding
 * boxes, keypoints and scene objects, a skeleton visual, and visibility, loading and scale state.
 * Through IModelVisualUpdateService it also carries the shared visibility update event. Six
 * settable Show flags toggle keypoint and bounding box display details. Skeleton, hit-test and
 * overall visibility are read-only.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Pose;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IMotionCaptureViewPortVM : IReactiveObject, IModelVisualUpdateService, IDisposable
{
    MotionCaptureToolsEnum ActiveTool { get; }

    /// <summary>
    /// Holds PersonDetectionResult domain objects directly, unlike DebugKeyPoints, which holds
    /// keypoint view models.
    /// </summary>
    ObservableCollection<PersonDetectionResult> DebugBoundingBox { get; }
    ObservableCollection<IPoseKeyPointVM> DebugKeyPoints { get; }
    ObservableCollection<ModelVisual3D> Objects { get; }
    ModelVisual3D SkeletonObjects { get; }

    bool IsSkeletonVisible { get; }
    bool IsHitTestVisible { get; }
    bool IsVisible { get; }
    bool ShowPoseKeyPoint { get; set; }
    bool ShowPoseKeyPointScore { get; set; }
    bool ShowPersonBoundingBox { get; set; }
    bool ShowPersonBoundingBoxMaxScore { get; set; }
    bool ShowPoseKeyPointName { get; set; }
    bool ShowPersonBoundingBoxDashed { get; set; }
    float VisualScale { get; }
    bool IsLoading { get; }
    bool IsLongLoading { get; }
}
