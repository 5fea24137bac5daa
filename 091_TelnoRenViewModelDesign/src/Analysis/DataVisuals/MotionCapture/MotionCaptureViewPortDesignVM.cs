/*
 * Implements IMotionCaptureViewPortVM with a scene that holds one yellow HelixToolkit sphere as
 * its skeleton, plus fixed visibility and loading flags. The constructor fills the getter-only
 * properties once; after that, only the pose-key-point and bounding-box display toggles can
 * change. RegisterVideoSource, UpdateOverlayTransforms and Dispose ignore their input, and the
 * UpdateModelVisual3DVisibility event is never raised here.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using MelraLin.Video.Common;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Design.Analysis.DataVisuals.MotionCapture;

public sealed class MotionCaptureViewPortDesignVM : ReactiveObject, IMotionCaptureViewPortVM
{
    #region Construction/destruction

    public event Action<ModelVisual3D, bool>? UpdateModelVisual3DVisibility;

    public MotionCaptureViewPortDesignVM()
    {
        // Collection expressions create empty collections, so the debug boxes and key points stay
        // empty unless a caller adds to them.
        DebugBoundingBox = [];
        DebugKeyPoints   = [];

        Objects = [];

        IsHitTestVisible            = true;
        IsVisible                   = true;
        IsSkeletonVisible           = true;

        // The sphere is centred at (0.25, 0.25, 0) with radius 0.1, so it spans 0.15 to 0.35 on
        // both X and Y. The same instance is then added to Objects.
        SkeletonObjects = new SphereVisual3D { Center = new Point3D( 0.25, 0.25, 0 ), Radius = 0.1, Material = new DiffuseMaterial( Brushes.Yellow ) };

        IsLoading = true;
        IsLongLoading = true;
        VisualScale = 1f;

        //Skeleton
        Objects.Add( SkeletonObjects );
    }

    #endregion Construction/destruction

    /// <summary>
    /// Has no setter and no initializer, so it keeps the enum's default value.
    /// </summary>
    public MotionCaptureToolsEnum ActiveTool { get; }

    public ObservableCollection<PersonDetectionResult> DebugBoundingBox { get; }
    public ObservableCollection<IPoseKeyPointVM> DebugKeyPoints { get; }

    public ObservableCollection<ModelVisual3D> Objects { get; }
    public bool IsHitTestVisible { get; }
    public bool IsVisible { get; }
    public bool IsSkeletonVisible { get; }
    public ModelVisual3D? SkeletonObjects { get; }
    public bool ShowPoseKeyPoint { get; set; }
    public bool ShowPoseKeyPointName { get; set; }
    public bool ShowPersonBoundingBoxDashed { get; set; }
    public bool IsLoading { get; }
    public bool IsLongLoading { get; }
    public bool ShowPoseKeyPointScore { get; set; }
    public bool ShowPersonBoundingBox { get; set; }
    public bool ShowPersonBoundingBoxMaxScore { get; set; }
    
    public float VisualScale { get; }
    /// <summary>
    /// Mirrored and flipped stay false and the rotation stays 0, because UpdateOverlayTransforms
    /// discards its arguments.
    /// </summary>
    public bool OverlayIsMirrored { get; }
    public bool OverlayIsFlipped { get; }
    public double OverlayDeltaRotation { get; }
    /// <summary>
    /// The private setter is never used in this class, so MotionData always reads null.
    /// </summary>
    public MotionData? MotionData { get; private set; }

    public void RegisterVideoSource( IVideoFrameDistributor videoFrameDistributor )
    { }

    public void UpdateOverlayTransforms( bool isMirrored, bool isFlipped, double deltaRotation )
    { }

    /// <summary>
    /// Stays null, so the view keeps its own camera.
    /// </summary>
    public System.Windows.Media.Media3D.Camera DefaultCamera { get; }

    /// <summary>
    /// Does nothing; IsSkeletonVisible is fixed in this sample.
    /// </summary>
    public void RefreshSkeletonVisibility()
    { }

    public void Dispose()
    { }
}
