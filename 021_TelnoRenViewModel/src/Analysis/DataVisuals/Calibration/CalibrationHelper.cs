/*
 * Turns a fixed set of calibration image points into camera calibration results for a force sensor
 * plate. GetCameraCalibration checks the camera angle and the point count, then branches on the
 * plate version. For single-plate devices, the rectangle's bottom corners give the scale and its
 * centre gives the position. For multi-force devices, the front and back plate positions are found
 * in pixels and their midpoint is used. Both paths use GetPixelsPerMeter, which divides a pixel
 * span by the layout size in metres, and GetCameraPosition, which maps the pixel offset from the
 * origin onto 3D axes for the Rear, Left3dRear or Right3dRear angle.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using TelnoRen.Utilities.Geometry;
using TelnoRen.Model.Hardware;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;

public static class CalibrationHelper
{
    /// <summary>
    /// An unsupported camera angle returns null instead of throwing, so callers must handle a null
    /// result. A point count other than MaxPointsForCalibration throws ArgumentOutOfRangeException
    /// naming Points.
    /// </summary>
    public static ICalibrationResults? GetCameraCalibration(CalibrationResultsParams parameters)
    {
        ArgumentNullException.ThrowIfNull(parameters);

        if (!IsCalibrationSupported(parameters.CameraAngle))
            return null;

        if (parameters.Points.Count != parameters.MaxPointsForCalibration)
            throw new ArgumentOutOfRangeException(nameof(parameters.Points), $"Need {parameters.MaxPointsForCalibration} points to calibrate the camera view port");

        // Any version implementing IMultiForceSensorPlateVersion takes the multi-plate path, which
        // sets a vector start; the single-plate path passes null for it.
        return parameters.SensorPlateVersionWithLayout.Version is IMultiForceSensorPlateVersion
            ? GetMultiPlateResults(parameters)
            : GetSinglePlateResults(parameters);
    }

    private static CalibrationResults? GetSinglePlateResults(CalibrationResultsParams parameters)
    {
        // Returns null for multi-plate versions, so this path yields results only for single-plate
        // devices.
        if (parameters.SensorPlateVersionWithLayout.Version is IMultiForceSensorPlateVersion)
            return null;

        Rect2D rect = new(parameters.Points);

        // Scale comes from the X distance between the rectangle's bottom corners. For example,
        // corners at X 100 and 700 over a layout 1.2 m wide give 600 / 1.2 = 500 pixels per metre.
        double pixelsPerMeter = GetPixelsPerMeter(parameters, rect.BottomRightCorner, rect.BottomLeftCorner);
        Vector3 rawPosition = GetCameraPosition(parameters.CameraAngle, rect.Center, parameters.Origin);
        Vector3 bottomRight = GetCalibrationBottomRight(rect);
        Vector3 bottomLeft = GetCalibrationBottomLeft(rect);

        return new CalibrationResults(
            pixelsPerMeter,
            parameters.Origin,
            rawPosition,
            bottomRight,
            bottomLeft,
            null,
            parameters.VideoRotation);
    }

    private static CalibrationResults? GetMultiPlateResults(CalibrationResultsParams parameters)
    {
        Rect2D rect = new(parameters.Points);

        // Unlike the single-plate path, scale here comes from the rectangle's left and right sides
        // rather than its bottom corners.
        double pixelsPerMeter = GetPixelsPerMeter(parameters, rect.RightSide, rect.LeftSide);
        
        // Both plate positions are pixel coordinates along the viewing axis: X for the 3D rear
        // angles and Y for Rear.
        float frontPlatePosition = GetFrontPlatePosition(parameters, rect, pixelsPerMeter);

        float backPlatePosition = GetBackPlatePosition(parameters, rect, pixelsPerMeter);

        // Example for Left3dRear: LeftSide.X is 100, RightSide.X is 700, the scale is 500 px/m and
        // both plates are 0.6 m wide. Front is then 100 + 150 = 250 and back is 700 - 150 = 550,
        // so the center is 400.
        float center = (backPlatePosition + frontPlatePosition) / 2;
        PointF centerPlateCoordinates = GetCenterPlateCoordinates(parameters, center);
        Vector3 rawPosition = GetCameraPosition(parameters.CameraAngle, centerPlateCoordinates, parameters.Origin);

        // In the example above, the vector start is |400 - 250| = 150 along X.
        Vector3 vectorStart = GetVectorStartPosition(center, frontPlatePosition);
        Vector3 bottomRight = GetCalibrationBottomRight(rect);
        Vector3 bottomLeft = GetCalibrationBottomLeft(rect);

        return new CalibrationResults(
            pixelsPerMeter,
            parameters.Origin,
            rawPosition,
            bottomRight,
            bottomLeft,
            vectorStart,
            parameters.VideoRotation);
    }

    /// <summary>
    /// Only the distance is kept, so the X value is never negative, whichever side the front plate
    /// lies on.
    /// </summary>
    private static Vector3 GetVectorStartPosition(float platesCenterPosition, float frontPlateCenterPosition)
    {
        return new(Math.Abs(platesCenterPosition - frontPlateCenterPosition), 0, 0);
    }

    /// <summary>
    /// The plates' center gives the coordinate along the viewing axis, and the mean of the
    /// calibration points gives the other coordinate. Average throws InvalidOperationException if
    /// Points is empty.
    /// </summary>
    private static PointF GetCenterPlateCoordinates(CalibrationResultsParams parameters, float platesCenterPosition)
    {
        if (!IsPlateViewedHorizontally(parameters.CameraAngle))
        {
            return new(parameters.Points.Average(p => p.X), platesCenterPosition);
        }

        return new(platesCenterPosition, parameters.Points.Average(p => p.Y));
    }

    private static float GetFrontPlatePosition(CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter)
    {
        // The cast throws InvalidCastException for single-plate versions, so this method is
        // reached only from the multi-plate path. First throws if no plate name starts with
        // "Front", and Single throws if zero or several layout plates share that device id.
        IMultiForceSensorPlateVersion multiPlateVersion = (IMultiForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;
        ForcePlateDescriptor frontPlateVersion = multiPlateVersion.ForcePlates.First(p => p.Name.StartsWith("Front", StringComparison.Ordinal));
        Guid frontPlateId = frontPlateVersion.LayoutDeviceId;
        ForcePlateSettings frontPlateLayout = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates.Single(v => v.LayoutDeviceId == frontPlateId);
        // When plate sizes differ, this plate's layout anchor sets the offset. When all sizes
        // match, half of this plate's size is used as the offset from the outer side.
        if (!IsMultiPlateUniform(parameters.SensorPlateVersionWithLayout))
        {
            // The anchor is in metres, so it is scaled by pixelsPerMeter to pixel coordinates.
            return parameters.CameraAngle switch
            {
                CameraAngleEnum.Left3dRear => (float)(rectCalibration.LeftSide.X + frontPlateLayout.Anchor.X.Meters * pixelsPerMeter),
                CameraAngleEnum.Right3dRear => (float)(rectCalibration.RightSide.X - frontPlateLayout.Anchor.X.Meters * pixelsPerMeter),
                CameraAngleEnum.Rear => (float)(rectCalibration.TopSide.Y + frontPlateLayout.Anchor.Y.Meters * pixelsPerMeter),
                _ => throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle")
            };
        }

        double halfPlate = GetHalfPlateInMeters(parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobalForce(parameters.SensorPlateVersionWithLayout.Version, frontPlateLayout), parameters.CameraAngle, pixelsPerMeter);
        // For Left3dRear the front position is measured inward from the left side, for Right3dRear
        // from the right side, and for Rear down from the top. GetBackPlatePosition mirrors each
        // case from the opposite side.
        return parameters.CameraAngle switch
        {
            CameraAngleEnum.Left3dRear => (float)(rectCalibration.LeftSide.X + halfPlate),
            CameraAngleEnum.Right3dRear => (float)(rectCalibration.RightSide.X - halfPlate),
            CameraAngleEnum.Rear => (float)(rectCalibration.TopSide.Y + halfPlate),
            _ => throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle")
        };
    }

    private static float GetBackPlatePosition(CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter)
    {
        IMultiForceSensorPlateVersion multiPlateVersion = (IMultiForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;
        // Unlike the front lookup, this one needs a plate whose name is exactly "Back" under
        // ordinal equality.
        ForcePlateDescriptor backPlateVersion = multiPlateVersion.ForcePlates.First(p => p.Name == "Back");
        Guid backPlateId = backPlateVersion.LayoutDeviceId;
        ForcePlateSettings backPlateLayout = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates.Single(v => v.LayoutDeviceId == backPlateId);
        if (!IsMultiPlateUniform(parameters.SensorPlateVersionWithLayout))
        {
            return parameters.CameraAngle switch
            {
                CameraAngleEnum.Left3dRear => (float)(rectCalibration.RightSide.X - backPlateLayout.Anchor.X.Meters * pixelsPerMeter),
                CameraAngleEnum.Right3dRear => (float)(rectCalibration.LeftSide.X + backPlateLayout.Anchor.X.Meters * pixelsPerMeter),
                CameraAngleEnum.Rear => (float)(rectCalibration.BottomSide.Y - backPlateLayout.Anchor.Y.Meters * pixelsPerMeter),
                _ => throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle")
            };
        }

        double halfPlate = GetHalfPlateInMeters(parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobalForce(parameters.SensorPlateVersionWithLayout.Version, backPlateLayout), parameters.CameraAngle, pixelsPerMeter);
        return parameters.CameraAngle switch
        {
            CameraAngleEnum.Left3dRear => (float)(rectCalibration.RightSide.X - halfPlate),
            CameraAngleEnum.Right3dRear => (float)(rectCalibration.LeftSide.X + halfPlate),
            CameraAngleEnum.Rear => (float)(rectCalibration.BottomSide.Y - halfPlate),
            _ => throw new ArgumentOutOfRangeException(nameof(parameters.CameraAngle), parameters.CameraAngle, "Unexpected camera angle")
        };
    }

    /// <summary>
    /// Returns true for fewer than two plates. Otherwise it compares each plate's global force
    /// rectangle size with the first plate's and returns false at the first mismatch. Positions are
    /// not compared.
    /// </summary>
    private static bool IsMultiPlateUniform(ISensorPlateVersionWithDeviceLayout sensorPlateWithLayout)
    {
        IMultiForceSensorPlateVersion multiPlateVersion = (IMultiForceSensorPlateVersion)sensorPlateWithLayout.Version;
        IReadOnlyList<ForcePlateDescriptor> plates = multiPlateVersion.ForcePlates;

        if (plates.Count < 2)
            return true;

        ForcePlateSettings firstPlate = sensorPlateWithLayout.DeviceLayout.ForcePlates.Single(v => v.LayoutDeviceId == plates[0].LayoutDeviceId);
        RectWithUnits firstRect = sensorPlateWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateWithLayout.Version, firstPlate);
        for (int i = 1; i < plates.Count; i++)
        {
            ForcePlateSettings layout = sensorPlateWithLayout.DeviceLayout.ForcePlates.Single(v => v.LayoutDeviceId == plates[i].LayoutDeviceId);
            RectWithUnits rect = sensorPlateWithLayout.DeviceLayout.GetRectGlobalForce(sensorPlateWithLayout.Version, layout);
            if (!firstRect.Size.Equals(rect.Size))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The half size is multiplied by pixelsPerMeter, so the value returned is in pixels. It is
    /// taken along X for the 3D rear angles and along Y for Rear.
    /// </summary>
    private static double GetHalfPlateInMeters(RectWithUnits layoutAnchor, CameraAngleEnum cameraAngle, double pixelsPerMeter)
    {
        return IsPlateViewedHorizontally(cameraAngle)
            ? layoutAnchor.HalfSize.X.Meters * pixelsPerMeter
            : layoutAnchor.HalfSize.Y.Meters * pixelsPerMeter;
    }

    /// <summary>
    /// The pixel span always uses X coordinates. The metre size is the whole layout's X extent for
    /// the 3D rear angles and its Y extent for Rear.
    /// </summary>
    private static double GetPixelsPerMeter(CalibrationResultsParams parameters, PointF rightPosition, PointF leftPosition)
    {
        bool isPlateViewedHorizontally = IsPlateViewedHorizontally(parameters.CameraAngle);

        var layout = parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobalAllDevices(parameters.SensorPlateVersionWithLayout.Version).Size;
        double distanceBetweenPixels = rightPosition.X - leftPosition.X;
        double calibrationSizeInMeters = isPlateViewedHorizontally ? layout.X.Meters : layout.Y.Meters;
        double pixelsPerMeter = distanceBetweenPixels / calibrationSizeInMeters;

        return pixelsPerMeter;
    }

    /// <summary>
    /// Among the supported angles, only Rear counts as not horizontal; any unsupported angle also
    /// returns false.
    /// </summary>
    private static bool IsPlateViewedHorizontally(CameraAngleEnum cameraAngle)
    {
        return cameraAngle is CameraAngleEnum.Right3dRear or CameraAngleEnum.Left3dRear;
    }

    /// <summary>
    /// Offsets the point from the origin and maps it to 3D. For example, point (400, 300) with
    /// origin (100, 200) gives x 300 and y 100, so Rear yields (0, 100, -300), Right3dRear (-300,
    /// 100, 0) and Left3dRear (300, 100, 0).
    /// </summary>
    private static Vector3 GetCameraPosition(CameraAngleEnum cameraAngleEnum, PointF centerOfPlate, PointF origin)
    {
        float x = centerOfPlate.X - origin.X;
        float y = centerOfPlate.Y - origin.Y;
        return cameraAngleEnum switch
        {
            CameraAngleEnum.Rear => new(0, y, -x),
            CameraAngleEnum.Right3dRear => new(-x, y, 0),
            CameraAngleEnum.Left3dRear => new(x, y, 0),
            _ => throw new ArgumentOutOfRangeException(nameof(cameraAngleEnum), cameraAngleEnum, "Unexpected camera angle")
        };
    }

    /// <summary>
    /// The bottom-right offset is negated and the bottom-left offset stays positive. With center X
    /// 400, bottom-right X 700 and bottom-left X 100, the two methods give (-300, 0, 0) and (300,
    /// 0, 0).
    /// </summary>
    private static Vector3 GetCalibrationBottomRight(Rect2D rectCalibration)
    {
        return new(-Math.Abs(rectCalibration.Center.X - rectCalibration.BottomRightCorner.X), 0, 0);
    }

    private static Vector3 GetCalibrationBottomLeft(Rect2D rectCalibration)
    {
        return new(Math.Abs(rectCalibration.Center.X - rectCalibration.BottomLeftCorner.X), 0, 0);
    }

    /// <summary>
    /// Check if calibration is supported for the given camera angle.
    /// </summary>
    /// <param name="cameraAngle">Camera angle</param>
    /// <returns>True if calibration is supported, false otherwise</returns>
    public static bool IsCalibrationSupported(this CameraAngleEnum cameraAngle)
    {
        // These are the same three angles that GetCameraPosition and the plate position switches
        // accept, so an angle added here needs a case in each of them.
        return cameraAngle is CameraAngleEnum.Right3dRear or CameraAngleEnum.Left3dRear or CameraAngleEnum.Rear;
    }
}
