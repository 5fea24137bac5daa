using System;
using ReactiveUI;

using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.ForceVectors;
using System.Reactive.Linq;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

using Matrix = System.Windows.Media.Matrix;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals
{
    /// <summary>
    /// A ViewModel for managing the data visuals of the viewport. This will be use to avoid
    /// having the VideoViewport ViewModel get too complex.
    /// This ViewModel is responsible for managing the visualization of kinematic data
    /// such as pressure distribution, force vectors, and moment arms within a specific viewport.
    /// </summary>
    public interface IDataVisualsViewPortVM : IReactiveObject, IModelVisualUpdateService, IDisposable
    {
        /// <summary>
        /// A ViewModel for managing the video force vectors.
        /// </summary>
        IVideoForceVectorVM ForceVectorVM { get; }

        /// <summary>
        /// A view model for managing the decomposition of force vectors, 
        /// including logic for visual updates and disposal of resources.
        /// </summary>
        IForceVectorDecompositionVM ForceVectorDecompositionVM { get; }

        /// <summary>
        /// A ViewModel for managing the video pressure distribution.
        /// </summary>
        IVideoPressureDistributionVM PressureDistributionVM { get; }

        /// <summary>
        /// A View Model for managing the calibration of a viewport for data visuals.
        /// </summary>
        ICalibrationViewPortVM CalibrationViewPortVM { get; }

        /// <summary>
        /// A View Model for managing motion capture in the viewport.
        /// </summary>
        IMotionCaptureViewPortVM MotionCaptureViewPortVM { get; }

        /// <summary>
        /// A view model for managing the debug settings of the data visuals in the view port.
        /// </summary>
        IDataVisualsDebugSettingsVM DataVisualsDebugSettingsVM { get; }

        /// <summary>
        /// A view model for managing the visualization of the frontal plane moment arm on the video of this view port.
        /// </summary>
        IFrontalPlaneMomentArmVM FrontalPlaneMomentArmVM { get; }

        /// <summary>
        /// Gets a value indicating whether data is available for the data visualization.
        /// This data can be type of data such as pressure, force, moment arm, or others.
        /// </summary>
        bool IsDataAvailable { get; }

        /// <summary>
        /// A value indicating whether the video of this view port is hit-testable.
        /// This is useful for determining if the video can be interacted with,
        /// such as when a drawing tool is active.
        /// </summary>
        bool IsHitTestVisible { get; }

        /// <summary>
        /// Gets a HelixCamera for 3D rendering.
        /// </summary>
        Camera HelixCamera { get; }

        /// <summary>
        /// A ModelVisual3D representing the coordinate system of the 3D tracking
        /// in the viewport. It is used to visualize the coordinate system of the 3D tracking.
        /// </summary>
        ModelVisual3D CoordinateSystemVisual { get; }

        /// <summary>
        /// A transformation applied to the video.
        /// This transform can be to the depending UI elements, such as the 3D visuals.
        /// </summary>
        Transform3D VideoTransform { get; }

        /// <summary>
        /// Updates the video transforms for the data visuals of this view port .
        /// </summary>
        /// <param name="isVideoMirrored">Same property that will be used in the corresponding video.</param>
        /// <param name="isVideoFlipped">Same property that will be used in the corresponding video.</param>
        /// <param name="videoRotateAngle">Same property that will be used in the corresponding video.</param>
        void UpdateVideoTransforms(bool isVideoMirrored, bool isVideoFlipped, double videoRotateAngle);
    }

    /// <summary>
    /// Lets a visual tell the view to show or hide one ModelVisual3D. The bool is the new
    /// visibility.
    /// </summary>
    public interface IModelVisualUpdateService
    {
        /// <summary>
        /// An event triggered when the data visual observable visibility changes for a given ModelVisual3D.
        /// </summary>
        event Action<ModelVisual3D, bool> UpdateModelVisual3DVisibility;
    }
}
