/*
 * Base for data-visual view models that turn a position in meters into view coordinates relative
 * to a calibrated camera. TransformPosition scales to pixels, flattens one axis by camera angle,
 * adds the depth offset and subtracts the camera position. NormalizePosition then divides by the
 * origin's X so all three axes share one unit.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Math;
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals;

public abstract class DataVisualsBaseVM : ReactiveObject
{
    protected readonly DataVisualViewIdentifier Identifier;

    protected DataVisualsBaseVM(DataVisualViewIdentifier identifier)
    {
        Identifier = identifier;
    }

    protected static Point3D NormalizePosition(Point3D vector, PointF origin)
    {
        double px = origin.X;
        double py = origin.Y;

        // multiply by an aspect to be able to work with 3D maths more easily
        double aspect = py / px;
        // Y is divided by origin.Y and multiplied by origin.Y / origin.X, which leaves vector.Y /
        // origin.X. Origin (1000, 500) and vector (500, 250, 100) give (0.5, 0.25, 0.1). A zero
        // origin X or Y makes the result non-finite.
        double normalizedX = vector.X / px;
        double normalizedY = vector.Y / py * aspect;
        double normalizedZ = vector.Z / px;

        // Rounded to five decimals, so 0.123456 becomes 0.12346.
        var newX = Math.Round(normalizedX, 5);
        var newY = Math.Round(normalizedY, 5);
        var newZ = Math.Round(normalizedZ, 5);

        return new Point3D(newX, newY, newZ);
    }
    
    protected static Point3D TransformPosition(Point3D pos, ICalibrationResults calibrationResults, CameraAngleEnum angle, Vector3D depthOffset = default)
    {
        // Project the position to a 2D plane matching the camera view
        var position = ProjectToPlane(new Point3D(pos.X * calibrationResults.PixelsPerMeter, pos.Y * calibrationResults.PixelsPerMeter, pos.Z * calibrationResults.PixelsPerMeter), angle);
        var calibrationResultsCameraPosition = calibrationResults.CameraPosition;
        
        // The depth offset is added after projection, so it can restore a coordinate the
        // projection zeroed. The camera position is subtracted as given, without the
        // pixels-per-meter scaling applied to pos.
        return NormalizePosition(position + depthOffset - new Vector3D(calibrationResultsCameraPosition.X, calibrationResultsCameraPosition.Y, calibrationResultsCameraPosition.Z), calibrationResults.Origin);        
    }

    /// <summary>
    /// FaceOn drops X; every other angle, including Unknown and any value not listed, drops Z.
    /// </summary>
    private static Point3D ProjectToPlane(Point3D point, CameraAngleEnum cameraAngle) => cameraAngle switch
    {
        CameraAngleEnum.FaceOn => point with { X = 0 },
        CameraAngleEnum.TopDown or CameraAngleEnum.Unknown => point with { Z = 0 },
        CameraAngleEnum.Rear => point with { Z = 0 },
        _ => point with { Z = 0 } // Default behavior: Treat Z as the ground plane
    };
}
