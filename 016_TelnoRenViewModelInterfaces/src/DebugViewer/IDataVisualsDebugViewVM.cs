/*
 * Debug settings for a 3D data-visual viewport. They hold the camera modes and types on offer, the
 * chosen mode and type, and boolean switches. The switches cover viewport interaction and overlays
 * such as the view cube, frame rate, pose key points and person bounding boxes.
 * RestoreDefaultCommand is the only action. Every other member, including the two lists of
 * available choices, has both a getter and a setter, so a view can bind to each of them two-way.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using HelixToolkit.Wpf;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDataVisualsDebugViewVM : IDisposable
{
    ICommand RestoreDefaultCommand { get; }

    IEnumerable<CameraMode> AvailableCameraModes { get; set; }

    IEnumerable<CameraTypeEnum> AvailableCameraTypes { get; set; }

    CameraMode CameraMode { get; set; }

    CameraTypeEnum CameraType { get; set; }

    bool IsOrthographicViewport { get; set; }
    /// <summary>
    /// Interaction switches for rotating, moving, panning, zooming and changing the field of view,
    /// each settable on its own.
    /// </summary>
    bool IsRotationEnabled { get; set; }
    bool IsMoveEnabled { get; set; }
    bool IsPanEnabled { get; set; }
    bool IsZoomEnabled { get; set; }
    bool IsChangeFieldOfViewEnabled { get; set; }
    bool ShowViewCube { get; set; }
    bool ShowCoordinateSystem { get; set; }
    bool ShowCameraInfo { get; set; }
    bool ShowCameraTarget { get; set; }
    bool ShowFrameRate { get; set; }
    bool ShowFieldOfView { get; set; }
    bool ShowTriangleCountInfo { get; set; }
    bool ShowPlaneAxis { get; set; }
    bool ShowPlaneCenter { get; set; }
    /// <summary>
    /// Pose and person overlay switches, each settable independently of the others.
    /// </summary>
    bool ShowPoseKeyPoint { get; set; }
    bool ShowPoseKeyPointScore { get; set; }
    bool ShowPersonBoundingBox { get; set; }
    bool ShowPersonBoundingBoxMaxScore { get; set; }
    bool ShowCutoffKeypoints { get; set; }
    bool ShowPoseKeyPointName { get; set; }
}
