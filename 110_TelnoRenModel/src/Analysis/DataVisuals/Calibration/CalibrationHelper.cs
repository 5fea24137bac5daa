/*
 * Turns calibration points marked on a camera frame into a pixels-per-metre scale and a camera
 * position relative to an origin. For dual force plates it also produces a horizontal offset for
 * where force vectors start. GetCameraCalibration validates the input and picks a single-plate or
 * dual-plate path from the sensor plate version's type. Both paths build a Rect2D from the points,
 * derive the scale from the plate's physical size, and pass a plate centre to GetCameraPosition.
 * The dual path also locates the front and back plates one coordinate at a time and averages them.
 * Unsupported camera angles get a zero result instead of an error.
 */
using System.Windows.Media.Media3D;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Utilities.Geometry;
using MelraLin.Utils.Types;
using System;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.ForceVectors;
using MotionCatalyst.Settings.Program;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

/// <summary>
/// Stateless: every helper reads only from the CalibrationResultsParams passed down from
/// GetCameraCalibration.
/// </summary>
public static class CalibrationHelper
{
    /// <summary>
    /// The angle check runs before the point-count check, so an unsupported angle returns the zero
    /// result even when the number of points is wrong.
    /// </summary>
    public static ICalibrationResults GetCameraCalibration(CalibrationResultsParams parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        // Only Rear, Right3dRear and Left3dRear pass here. The angle switches further down throw
        // for any other angle, and this check keeps those angles from reaching them.
        if (parameters.CameraAngle.IsCalibrationSupported() == false)
        {
            // Case: Calibration is not supported (like ISO)
            // fallback to all default values so the calibration does not happen but nothing breaks
            return new CalibrationResults(0, new Point3D());
        }

        // The count must match exactly, so both too few and too many points throw.
        if (parameters.Points.Count != parameters.MaxPointsForCalibration)
        {
            throw new ArgumentOutOfRangeException(nameof(parameters.Points), $"Need {parameters.MaxPointsForCalibration} points to calibrate the camera view port");
        }

        // Only the version's type picks the path. The dual path later casts to
        // IDualForceSensorPlateVersion and looks up the front and back plates by their layout ids.
        var isDualPlate = parameters.SensorPlateVersionWithLayout.Version is IDualForceSensorPlateVersion;

        return isDualPlate ? GetDualPlateResults(parameters) : GetSinglePlateResults(parameters);
    }

    private static CalibrationResults GetSinglePlateResults(CalibrationResultsParams parameters)
    {
        var isDualPlate = parameters.SensorPlateVersionWithLayout.Version is IDualForceSensorPlateVersion;
        if (isDualPlate)
        {
            return null;
        }

        // For a single plate, the scale is measured between the bottom corners and the camera
        // position comes from the rectangle centre.
        var rectCalibration = new Rect2D(parameters.Points);

        var pixelsPerMeter = GetPixelsPerMeter(parameters, rectCalibration.BottomRightCorner, rectCalibration.BottomLeftCorner);
        var cameraPosition = GetCameraPosition(parameters.CameraAngle, rectCalibration.Center, parameters.Origin);

        return new CalibrationResults(pixelsPerMeter, cameraPosition);
    }

    /// <summary>
    /// Builds the result from both plates: a shared scale, a combined centre for the camera
    /// position, and the front plate's offset from that centre.
    /// </summary>
    private static CalibrationResults GetDualPlateResults(CalibrationResultsParams parameters)
    {
        var rectCalibration = new Rect2D(parameters.Points);

        // Here the scale spans the rectangle's left and right sides instead of its bottom corners.
        var pixelsPerMeter = GetPixelsPerMeter(parameters, rectCalibration.RightSide, rectCalibration.LeftSide);
        // Each plate position is a single pixel coordinate: X for the two 3D side views and Y for
        // Rear.
        var frontPlatePosition = GetFrontPlatePosition(parameters, rectCalibration, pixelsPerMeter);
        var backPlatePosition = GetBackPlatePosition(parameters, rectCalibration, pixelsPerMeter);

        // Example: a front plate at 250 and a back plate at 450 px give a centre of 350.
        var platesCenterPosition = (backPlatePosition + frontPlatePosition) / 2;
        // The one-axis centre is expanded into a 2D point before the camera position is computed.
        var dualPlateCenterCoordinates = GetCenterPlateCoordinates(parameters, platesCenterPosition);
        var cameraPosition = GetCameraPosition(parameters.CameraAngle, dualPlateCenterCoordinates, parameters.Origin);
        // With the example above, the vector start is (100, 0, 0). It is the distance from the
        // combined centre to the front plate centre, never negative, and lies only on the X axis.
        var vectorStartPosition = GetVectorStartPosition(platesCenterPosition, frontPlatePosition);

        return new CalibrationResults(pixelsPerMeter, cameraPosition, vectorStartPosition);
    }

    private static Vector3D GetVectorStartPosition(float platesCenterPosition, float frontPlateCenterPosition)
    {
        return new Vector3D(Math.Abs(platesCenterPosition - frontPlateCenterPosition), 0, 0);
    }

    /// <summary>
    /// Places the plates' centre on the axis the plates lie along and uses the mean of all
    /// calibration points for the other axis. For Rear, the plates lie along Y.
    /// </summary>
    private static PointF GetCenterPlateCoordinates(CalibrationResultsParams parameters, float platesCenterPosition)
    {
        if (parameters.CameraAngle.IsPlateViewedHorizontally() == false)
        {
            return new PointF(parameters.Points.Average(p => p.X), platesCenterPosition);
        }

        return new PointF(platesCenterPosition, parameters.Points.Average(p => p.Y));
    }

    /// <summary>
    /// Returns the front plate's coordinate, measured inward from the edge the camera angle assigns
    /// it. That edge is the left side for Left3dRear, the right side for Right3dRear and the top
    /// for Rear.
    /// </summary>
    private static float GetFrontPlatePosition(CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter)
    {
        // The cast holds because this is reached only from GetDualPlateResults, which runs only
        // for dual versions.
        var sensorPlateVersion = (IDualForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;
        // Single throws if no plate, or more than one plate, has the front plate id.
        var frontForcePlateSettings = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates
            .Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);

        // Plates of different sizes with force vectors zeroed on the sensor plate are positioned
        // from the plate's anchor offset rather than from its centre.
        if (IsDualPlateUniform(parameters.SensorPlateVersionWithLayout) == false &&
            parameters.ForceVectorBehavior == ForceVectorBehaviorEnum.ZeroOnSensorPlate)
        {
            var platePositionBasedOnPlateCorner = 0.0f;
            switch (parameters.CameraAngle)
            {
                case CameraAngleEnum.Left3dRear:
                    // The anchor is in metres, so it is scaled by pixelsPerMeter before being
                    // added to a pixel coordinate.
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.LeftSide.X + frontForcePlateSettings.Anchor.X.Meters * pixelsPerMeter);
                    break;
                case CameraAngleEnum.Right3dRear:
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.RightSide.X - frontForcePlateSettings.Anchor.X.Meters * pixelsPerMeter);
                    break;
                case CameraAngleEnum.Rear:
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.TopSide.Y + frontForcePlateSettings.Anchor.Y.Meters * pixelsPerMeter);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle");
            }
            return platePositionBasedOnPlateCorner;
        }

        // Otherwise the plate centre lies half a plate in from the edge. Example: LeftSide.X of
        // 100 and a 0.3 m half size at 500 px/m give 150 px, so Left3dRear yields 250.
        var halfPlateSizeInMeters = GetHalfPlateInMeters(parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateVersion, frontForcePlateSettings), parameters.CameraAngle, pixelsPerMeter);

        var platePosition = 0.0f;
        switch (parameters.CameraAngle)
        {
            case CameraAngleEnum.Left3dRear:
                platePosition = (float)(rectCalibration.LeftSide.X + halfPlateSizeInMeters);
                break;
            case CameraAngleEnum.Right3dRear:
                platePosition = (float)(rectCalibration.RightSide.X - halfPlateSizeInMeters);
                break;
            case CameraAngleEnum.Rear:
                platePosition = (float)(rectCalibration.TopSide.Y + halfPlateSizeInMeters);
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle");
        }
        return platePosition;
    }

    /// <summary>
    /// Mirrors GetFrontPlatePosition from the opposite edge, subtracting where the front adds. That
    /// edge is the right side for Left3dRear, the left side for Right3dRear and the bottom for
    /// Rear.
    /// </summary>
    private static float GetBackPlatePosition(CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter)
    {
        var sensorPlateVersion = (IDualForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;
        var backForcePlateSettings = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates
            .Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);

        // This is the same condition as for the front plate, so both plates always switch to
        // anchor mode together.
        if (IsDualPlateUniform(parameters.SensorPlateVersionWithLayout) == false &&
            parameters.ForceVectorBehavior == ForceVectorBehaviorEnum.ZeroOnSensorPlate)
        {
            var platePositionBasedOnPlateCorner = 0.0f;
            switch (parameters.CameraAngle)
            {
                case CameraAngleEnum.Left3dRear:
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.RightSide.X - backForcePlateSettings.Anchor.X.Meters * pixelsPerMeter);
                    break;
                case CameraAngleEnum.Right3dRear:
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.LeftSide.X + backForcePlateSettings.Anchor.X.Meters * pixelsPerMeter);
                    break;
                case CameraAngleEnum.Rear:
                    platePositionBasedOnPlateCorner = (float)(rectCalibration.BottomSide.Y - backForcePlateSettings.Anchor.Y.Meters * pixelsPerMeter);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle");
            }
            return platePositionBasedOnPlateCorner;
        }

        var halfPlateSizeInMeters = GetHalfPlateInMeters(parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateVersion, backForcePlateSettings), parameters.CameraAngle, pixelsPerMeter);

        var platePosition = 0.0f;
        switch (parameters.CameraAngle)
        {
            case CameraAngleEnum.Left3dRear:
                platePosition = (float)(rectCalibration.RightSide.X - halfPlateSizeInMeters);
                break;
            case CameraAngleEnum.Right3dRear:
                platePosition = (float)(rectCalibration.LeftSide.X + halfPlateSizeInMeters);
                break;
            case CameraAngleEnum.Rear:
                platePosition = (float)(rectCalibration.BottomSide.Y - halfPlateSizeInMeters);
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle");
        }
        return platePosition;
    }

    /// <summary>
    /// True when the two plates' global force rectangles have equal size. Only Size is compared, so
    /// plates at different positions still count as uniform.
    /// </summary>
    private static bool IsDualPlateUniform(ISensorPlateVersionWithDeviceLayout sensorPlateWithLayout)
    {
        var sensorPlateVersion = (IDualForceSensorPlateVersion)sensorPlateWithLayout.Version;
        var frontForcePlateSettings = sensorPlateWithLayout.DeviceLayout.ForcePlates
            .Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);
        var backForcePlateSettings = sensorPlateWithLayout.DeviceLayout.ForcePlates
            .Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);

        var backRectWithUnits = sensorPlateWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateVersion, frontForcePlateSettings);
        var frontRectWithUnits = sensorPlateWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateVersion, backForcePlateSettings);
        
        return backRectWithUnits.Size.Equals(frontRectWithUnits.Size);
    }

    /// <summary>
    /// The result is in pixels. It is the half width for side views or the half height for Rear,
    /// multiplied by pixelsPerMeter.
    /// </summary>
    private static double GetHalfPlateInMeters(RectWithUnits layoutAnchor, CameraAngleEnum cameraAngle, double pixelsPerMeter)
    {
        var halfBackPlateWidth = layoutAnchor.HalfSize.X.Meters;
        var halfBackPlateHeight = layoutAnchor.HalfSize.Y.Meters;

        return cameraAngle.IsPlateViewedHorizontally() == false ? (halfBackPlateHeight * pixelsPerMeter) : (halfBackPlateWidth * pixelsPerMeter);
    }

    /// <summary>
    /// Divides the horizontal pixel distance between the two points by the plate's physical side
    /// length. Example: 400 px over a 0.8 m side gives 500 px/m.
    /// </summary>
    private static double GetPixelsPerMeter(CalibrationResultsParams parameters, PointF rightPosition, PointF leftPosition)
    {
        var isPlateViewedHorizontally = parameters.CameraAngle.IsPlateViewedHorizontally();
        // The null-conditional lets a missing device layout fall through to the version's virtual
        // dimensions below.
        var forcePlateSize = parameters.SensorPlateVersionWithLayout.DeviceLayout
            ?.GetRectGlobalAllDevices(parameters.SensorPlateVersionWithLayout.Version)
            .Size;
        var targetVirtualPlateSize = parameters.SensorPlateVersionWithLayout.Version.VirtualDimensions;

        // Only X feeds the distance, even for Rear, where the side length comes from Y.
        var distanceBetweenCalibrationPoints = rightPosition.X - leftPosition.X;
        // Side views use the plate's X extent and Rear uses its Y extent. Either one falls back to
        // VirtualDimensions when there is no layout size.
        var virtualPlateSideLength = isPlateViewedHorizontally ? forcePlateSize?.X.Meters ?? targetVirtualPlateSize.X.Meters : forcePlateSize?.Y.Meters ?? targetVirtualPlateSize.Y.Meters;

        return distanceBetweenCalibrationPoints / virtualPlateSideLength;
    }

    /// <summary>
    /// True only for the two 3D rear angles; Rear and every other angle return false.
    /// </summary>
    private static bool IsPlateViewedHorizontally(this CameraAngleEnum cameraAngle)
    {
        return cameraAngle is CameraAngleEnum.Left3dRear or CameraAngleEnum.Right3dRear;
    }

    /// <summary>
    /// Measures the plate centre from the origin in pixels and maps the two offsets onto 3D axes
    /// for each angle. Example: centre (320, 240) and origin (300, 200) give offsets of 20 and 40.
    /// Rear then yields (0, 40, -20), Right3dRear (-20, 40, 0) and Left3dRear (20, 40, 0).
    /// </summary>
    private static Point3D GetCameraPosition(CameraAngleEnum cameraAngleEnum, PointF centerOfPlate, PointF origin)
    {
        var verticalDistance = centerOfPlate.X - origin.X;
        // The image Y offset always goes to the 3D Y axis. The X offset lands on Z for Rear and on
        // X, mirrored for the right view, for the side views.
        var depthDistance = centerOfPlate.Y - origin.Y;

        return cameraAngleEnum switch
        {
            CameraAngleEnum.Rear => new Point3D(0, depthDistance, -verticalDistance),
            CameraAngleEnum.Right3dRear => new Point3D(-verticalDistance, depthDistance, 0),
            CameraAngleEnum.Left3dRear => new Point3D(verticalDistance, depthDistance, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(cameraAngleEnum), cameraAngleEnum, "Unexpected camera angle")
        };
    }

    /// <summary>
    /// A public extension. Angles it rejects make GetCameraCalibration return the zero result
    /// rather than throw.
    /// </summary>
    public static bool IsCalibrationSupported(this CameraAngleEnum cameraAngle) => cameraAngle switch
    {
        CameraAngleEnum.Rear or CameraAngleEnum.Right3dRear or CameraAngleEnum.Left3dRear => true,
        _ => false,
    };
}
