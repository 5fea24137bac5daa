/*
 * Drives the 3D overlay viewport for one camera angle on top of a video, holding the force vector,
 * pressure, motion capture, calibration and moment arm view models it hosts. The constructor fixes
 * an orthographic camera, subscribes to calibration results to rebuild a coordinate system visual,
 * and combines child flags into IsDataAvailable and IsHitTestVisible. Calibration results and
 * UpdateVideoTransforms both end in ApplyVideoTransforms. That method rewrites the shared
 * _videoTransform group from the calibration rotation and the latest mirror, flip and rotation,
 * then passes the same state to the motion capture view model. Dispose tears down the child view
 * models and subscriptions once.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Extensions;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals
{
    public sealed partial class DataVisualsViewPortVM : ReactiveUI.ReactiveObject, IDataVisualsViewPortVM
    {
        /// <summary>
        /// Supplies the camera angle used for the camera, the coordinate system placement and the
        /// axes of every video transform.
        /// </summary>
        private readonly DataVisualViewIdentifier _identifier;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isDataAvailableProp;
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isHitTestVisibleProp;
        /// <summary>
        /// One instance serves as both CoordinateSystemVisual.Transform and VideoTransform and is
        /// only changed through its Children, so everything holding it sees each update without any
        /// reassignment.
        /// </summary>
        private readonly Transform3DGroup _videoTransform = new();
        /// <summary>
        /// 0 while live and 1 once disposed, swapped atomically in Dispose.
        /// </summary>
        private int _disposeState;
        /// <summary>
        /// Rotation baseline from the latest calibration; the overlay rotates only by the
        /// difference between the current video rotation and this value.
        /// </summary>
        private int _calibrationVideoRotation;
        /// <summary>
        /// The last values from UpdateVideoTransforms, kept so that calibration results arriving
        /// later reapply the same mirror, flip and rotation.
        /// </summary>
        private bool _currentMirrored;
        private bool _currentFlipped;
        private double _currentRotation;

        /// <summary>
        /// Holds the subscriptions and property helpers created in the constructor so Dispose can
        /// end them together.
        /// </summary>
        private readonly DisposableGroup _cds = new();

        public DataVisualsViewPortVM(
            ICalibrationViewPortVM calibrationViewPortVM,
            IVideoForceVectorVM forceVectorVM,
            IForceVectorDecompositionVM forceVectorDecompositionVM,
            IForceVectorSettingsModel forceVectorSettingsModel,
            IVideoPressureDistributionVM pressureDistributionVM,
            IPressureDistributionSettingsModel pressureDistributionSettingsModel,
            IMotionCaptureViewPortVM motionCaptureViewPortVM,
            IDataVisualsDebugSettingsVM dataVisualsDebugSettingsVM,
            IFrontalPlaneMomentArmVM frontalPlaneMomentArmVM,
            ISchedulers schedulers,
            DataVisualViewIdentifier identifier)
        {
            _identifier = identifier;
            CalibrationViewPortVM = calibrationViewPortVM;
            ForceVectorVM = forceVectorVM;
            ForceVectorDecompositionVM = forceVectorDecompositionVM;
            PressureDistributionVM = pressureDistributionVM;
            MotionCaptureViewPortVM = motionCaptureViewPortVM;
            DataVisualsDebugSettingsVM = dataVisualsDebugSettingsVM;
            FrontalPlaneMomentArmVM = frontalPlaneMomentArmVM;

            // The camera is built once, so the angle cannot change for the life of this view
            // model.
            HelixCamera = CreateCameraFromAngle(identifier.CameraAngle);

            // Main coordinate system visual - created eagerly so transforms can be applied.
            // The visual will be populated with the actual coordinate system once calibration
            // results are available.
            CoordinateSystemVisual = new ModelVisual3D();
            CoordinateSystemVisual.Transform = _videoTransform;

            // Cache the initial calibration rotation for mirror/flip transform computation.
            // Updated whenever calibration results become available.
            _calibrationVideoRotation = 0;

            // Null results are dropped, and work moves to the UI dispatcher because it edits WPF
            // visuals; the baseline is stored before ApplyVideoTransforms so the delta uses the
            // new calibration.
            calibrationViewPortVM.CalibrationResults
                .Where(v => v != null)
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(v =>
                {
                    _calibrationVideoRotation = v.VideoRotation;
                    CreateCoordinateSystemFromAngle(identifier.CameraAngle, v);
                    ApplyVideoTransforms();
                })
                .AddTo(_cds);

            // Respond to coordinate system visibility changes
            forceVectorVM.WhenAnyValue(fv => fv.ShowCoordinateSystem)
                .DistinctUntilChanged()
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(show => 
                {
                    // With no handler attached the change is ignored, and DistinctUntilChanged
                    // means a repeated value does not raise the event again.
                    UpdateModelVisual3DVisibility?.Invoke(CoordinateSystemVisual, show);
                })
                .AddTo(_cds);

            // CombineLatest emits only after all three sources have produced a value, so
            // IsDataAvailable reads false until then; afterwards any one source being true makes
            // it true.
            _isDataAvailableProp = Observable.CombineLatest(
                forceVectorSettingsModel.IsDataAvailable,
                pressureDistributionSettingsModel.IsDataAvailable,
                motionCaptureViewPortVM.WhenAnyValue(vm => vm.IsVisible),
                (forceVectorDataAvailable, pressureDistributionDataAvailable, mocapAvailable) 
                => forceVectorDataAvailable || pressureDistributionDataAvailable || mocapAvailable)
                .ToProperty(this, vm => vm.IsDataAvailable)
                .AddTo(_cds);

            // The viewport accepts hits while motion capture asks for them or while calibration is
            // in progress.
            _isHitTestVisibleProp = Observable.CombineLatest(
                motionCaptureViewPortVM.WhenAnyValue(vm => vm.IsHitTestVisible),
                calibrationViewPortVM.WhenAnyValue(vm => vm.CalibrationInProgress),
                (mocapHitTestVisible, calibrationHitTestVisible)
                => mocapHitTestVisible || calibrationHitTestVisible)
                .ToProperty(this, vm => vm.IsHitTestVisible)
                .AddTo(_cds);
        }

        public IVideoForceVectorVM ForceVectorVM { get; }
        public IForceVectorDecompositionVM ForceVectorDecompositionVM { get; }
        public IVideoPressureDistributionVM PressureDistributionVM { get; }
        public IMotionCaptureViewPortVM MotionCaptureViewPortVM { get; }
        public IDataVisualsDebugSettingsVM DataVisualsDebugSettingsVM { get; }
        public ICalibrationViewPortVM CalibrationViewPortVM { get; }
        public IFrontalPlaneMomentArmVM FrontalPlaneMomentArmVM { get; }

        public bool IsDataAvailable => _isDataAvailableProp.Value;

        public bool IsHitTestVisible => _isHitTestVisibleProp.Value;

        public ModelVisual3D CoordinateSystemVisual { get; }

        public Camera HelixCamera { get; }

        public Transform3D VideoTransform => _videoTransform;

        public void Dispose()
        {
            // A second or concurrent call sees 1 and returns, so the teardown below runs at most
            // once.
            if (Interlocked.Exchange(ref _disposeState, 1) == 1)
            {
                return;
            }
            _isDataAvailableProp.Dispose();
            _isHitTestVisibleProp.Dispose();
            ForceVectorVM.Dispose();
            ForceVectorDecompositionVM.Dispose();
            PressureDistributionVM.Dispose();
            MotionCaptureViewPortVM.Dispose();
            CalibrationViewPortVM.Dispose();
            FrontalPlaneMomentArmVM.Dispose();

            _cds.Dispose();
        }

        /// <summary>
        /// Position, look direction and up direction all come from DataVisualUtils for the given
        /// angle, so the view and the transform axes agree.
        /// </summary>
        private static OrthographicCamera CreateCameraFromAngle(CameraAngleEnum angle)
        {
            var camera = new OrthographicCamera();
            camera.Position = DataVisualUtils.GetCameraPosition(angle).ToPoint3D();
            camera.LookDirection = DataVisualUtils.GetCameraLookDirection(angle).ToVector3D();
            camera.UpDirection = DataVisualUtils.GetCameraUpDirection(angle).ToVector3D();
            return camera;
        }

        public event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;

        /// <summary>
        /// Called for each non-null calibration result; it builds a fresh visual and replaces any
        /// earlier one.
        /// </summary>
        private void CreateCoordinateSystemFromAngle(CameraAngleEnum cameraAngle, ICalibrationResults calibrationResults)
        {
            PointF origin = calibrationResults.Origin;

            var coordinateSystem = new CoordinateSystemVisual3D();
            coordinateSystem.BeginInit();

            // Set colors for each axis
            coordinateSystem.XAxisColor = (Color)ColorConverter.ConvertFromString("#FFC61ED6");
            coordinateSystem.YAxisColor = (Color)ColorConverter.ConvertFromString("#FF11A863");
            coordinateSystem.ZAxisColor = (Color)ColorConverter.ConvertFromString("#FF148EB2");

            // Set unit vectors for each axis
            
            coordinateSystem.XAxisDirection = new Vector3D(1, 0, 0);
            // The visual's Y axis points along world -Z and its Z axis along world +Y, while X
            // stays on world +X.
            coordinateSystem.YAxisDirection = new Vector3D(0, 0, -1);
            coordinateSystem.ZAxisDirection = new Vector3D(0, 1, 0);

            // Set position of coordinate system
            coordinateSystem.Position = GetCoordinateVisualPosition(cameraAngle, origin);
            coordinateSystem.CameraAngle = cameraAngle;
            // Scale grows with the origin's X value; an origin X of 720 gives a scale of 2, and 0
            // gives 0.
            coordinateSystem.Scale = origin.X / 360;

            // Finish initialization
            coordinateSystem.EndInit();

            // No 3D video transform is applied to the model; the VM-level _videoTransform
            // handles rotation, mirror, and flip and is set as ModelVisual3D.Transform.

            // Add coordinate system to video model
            CoordinateSystemVisual.Children.Clear();
            // Clearing first leaves exactly one coordinate system child however many calibration
            // results arrive.
            CoordinateSystemVisual.Children.Add(coordinateSystem);
        }

        /// <summary>
        /// External entry for video display changes; the values are kept for later calibration
        /// updates and applied immediately.
        /// </summary>
        public void UpdateVideoTransforms(bool isVideoMirrored, bool isVideoFlipped, double videoRotateAngle)
        {
            _currentMirrored = isVideoMirrored;
            _currentFlipped = isVideoFlipped;
            _currentRotation = videoRotateAngle;
            ApplyVideoTransforms();
        }

        /// <summary>
        /// Rotation turns the overlay in the image plane, that is about the camera's viewing
        /// direction; mirror and flip reflect it along the image's horizontal and vertical axes,
        /// which are axis-aligned for every camera angle.
        /// </summary>
        private static (Vector3D rotationAxis, Vector3D mirrorScale, Vector3D flipScale) GetTransformsForCameraAngle(CameraAngleEnum cameraAngle)
        {
            // Horizontal is look crossed with up; for look (0,0,-1) and up (0,1,0) it is (1,0,0),
            // which gives a mirror scale of (-1,1,1) and a flip scale of (1,-1,1).
            var look = DataVisualUtils.GetCameraLookDirection(cameraAngle).ToVector3D();
            var up = DataVisualUtils.GetCameraUpDirection(cameraAngle).ToVector3D();
            var horizontal = Vector3D.CrossProduct(look, up);
            return (look, ReflectionScaleAlong(horizontal), ReflectionScaleAlong(up));
        }

        private static Vector3D ReflectionScaleAlong(Vector3D axis)
        {
            // A zero axis is left as is and yields (1,1,1), an identity scale; for a unit axis on
            // one world axis the result negates just that component.
            if (axis.LengthSquared > 0) axis.Normalize();
            return new Vector3D(1 - 2 * Math.Abs(axis.X), 1 - 2 * Math.Abs(axis.Y), 1 - 2 * Math.Abs(axis.Z));
        }

        private void ApplyVideoTransforms()
        {
            // The transforms are collected here first and then copied into the shared group.
            var transformGroup = new Transform3DCollection();
            var (rotationAxis, mirrorScale, flipScale) = GetTransformsForCameraAngle(_identifier.CameraAngle);

            // Rotation is applied only if the current angle differs from the calibration baseline.
            double deltaAngle = _currentRotation - _calibrationVideoRotation;
            // Differences of 0.01 degrees or less count as no rotation.
            if (Math.Abs(deltaAngle) > 0.01)
            {
                // The helper receives the mirror and flip state with the delta, and its result is
                // negated before being used as the rotation angle about the look direction.
                double effectiveAngle = -VideoTransformUtils.ComputeEffectiveRotation(
                    deltaAngle, _currentMirrored, _currentFlipped);
                // Transform3DGroup applies children in order, so rotation comes first, then
                // mirror, then flip; reordering would change the result when a rotation is
                // present.
                transformGroup.Add(new RotateTransform3D(new AxisAngleRotation3D(rotationAxis, effectiveAngle)));
            }

            if (_currentMirrored)
            {
                transformGroup.Add(new ScaleTransform3D(mirrorScale));
            }
            if (_currentFlipped)
            {
                transformGroup.Add(new ScaleTransform3D(flipScale));
            }

            // Editing the existing group in place, not replacing it, keeps CoordinateSystemVisual
            // and VideoTransform bound to the same object.
            _videoTransform.Children.Clear();
            foreach (var t in transformGroup)
            {
                _videoTransform.Children.Add(t);
            }

            // The motion capture overlay receives the raw delta, not the negated effective angle,
            // and receives it even when it falls within the 0.01 threshold.
            MotionCaptureViewPortVM?.UpdateOverlayTransforms(_currentMirrored, _currentFlipped, deltaAngle);
        }

        private static Point3D GetCoordinateVisualPosition(CameraAngleEnum angle, PointF origin)
        {
            // Aspect ratio of the origin point; for an origin of (640, 360) it is 0.5625, giving
            // ny 1.125, x 0.8 and y -0.3625 before the camera angle adjustment.
            float ratio = origin.Y / origin.X;
            
            double nx = 2.0;
            double ny = nx * ratio;
            // With nx fixed at 2, x lands at 0.8, that is 0.2 in from the right edge.
            double x = nx / 2.0 - 0.2; // Add a small margin to avoid overlap with the edge of the video frame
            double y = -(ny / 2.0) + 0.2; 
            double z = 0.0;
            // DataVisualUtils maps the 2D placement into 3D for the camera angle, with z starting
            // at 0.
            return DataVisualUtils.AdjustForCameraAngle(angle, x, y, z).ToPoint3D();
        }
    }
}
