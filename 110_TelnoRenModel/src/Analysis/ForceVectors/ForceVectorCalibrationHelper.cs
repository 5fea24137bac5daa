/*
 * Turns points marked on a video frame around a sensor plate into a pixels-per-meter scale and a
 * camera position relative to an origin. For dual plates it also returns a start offset for the
 * force vectors. CalibrateForceVectors checks the input and then branches on whether the plate
 * version is dual. The single-plate path scales by the bottom edge of the marked rectangle and
 * centers the camera on it. The dual-plate path scales by the left and right sides, finds the
 * front and back plate centers, and takes their midpoint. Every helper picks the X or Y axis from
 * the camera angle: Left and Right see the plate horizontally.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.ForceVectors
{
  public static class ForceVectorCalibrationHelper
  {
    public static ICalibrationResults CalibrateForceVectors(CalibrationResultsParams parameters)
    {
      if( parameters == null ) throw new ArgumentNullException( nameof( parameters ) );

      // The count must match MaxPointsForCalibration exactly; having more points is rejected just
      // like having fewer.
      if( parameters.Points.Count != parameters.MaxPointsForCalibration )
      {
        throw new ArgumentOutOfRangeException( nameof( parameters.Points ), $"Need {parameters.MaxPointsForCalibration} points to calibrate force vectors" );
      }

      // Only the dual-plate version type selects the dual path; every other version goes through
      // the single-plate calculation.
      return parameters.SensorPlateVersionWithLayout.Version is IDualForceSensorPlateVersion
        ? GetDualPlateResults( parameters )
        : GetSinglePlateResults( parameters );
    }

    private static CalibrationResults GetSinglePlateResults( CalibrationResultsParams parameters )
    {
      if( parameters.SensorPlateVersionWithLayout.Version is IDualForceSensorPlateVersion )
      {
        return null;
      }

      var rectCalibration = new Rect2D( parameters.Points );
      // The scale comes from the X distance between the two bottom corners of the rectangle built
      // from the points.
      var pixelsPerMeter = GetPixelsPerMeter( parameters, rectCalibration.BottomRightCorner, rectCalibration.BottomLeftCorner );
      // The camera is placed relative to the geometric center of the marked rectangle.
      var cameraPosition = GetCameraPosition( parameters.CameraAngle, rectCalibration.Center, parameters.Origin );

      return new CalibrationResults( pixelsPerMeter, cameraPosition );
    }

    private static CalibrationResults GetDualPlateResults( CalibrationResultsParams parameters )
    {
      var rectCalibration = new Rect2D( parameters.Points );
      var pixelsPerMeter = GetPixelsPerMeter( parameters, rectCalibration.RightSide, rectCalibration.LeftSide );
      var frontPlateCenterPosition = GetFrontPlateCenterPosition( parameters, rectCalibration, pixelsPerMeter );
      var backPlateCenterPosition = GetBackPlateCenterPosition( parameters, rectCalibration, pixelsPerMeter );

      // The midpoint is a single pixel coordinate on the viewed axis. For example, a front center
      // of 100 and a back center of 300 give 200.
      var platesCenterPosition = ( backPlateCenterPosition + frontPlateCenterPosition ) / 2;
      // Only one axis is known from the plate centers, so the other coordinate is filled in with
      // the mean of all marked points.
      var centerOfCenterPlateCoordinates = GetCenterPlateCoordinates( parameters, platesCenterPosition );
      var cameraPosition = GetCameraPosition( parameters.CameraAngle, centerOfCenterPlateCoordinates, parameters.Origin );
      var vectorsStartPosition = GetVectorStartPosition( platesCenterPosition, frontPlateCenterPosition );

      return new CalibrationResults( pixelsPerMeter, cameraPosition, vectorsStartPosition );
    }

    private static Vector3D GetVectorStartPosition( float platesCenterPosition, float frontPlateCenterPosition )
    {
      // The offset is the absolute pixel gap from the midpoint to the front center, placed on the
      // X axis. With front 100 and midpoint 200, it is 100 whichever plate lies on which side.
      return new Vector3D( Math.Abs( platesCenterPosition - frontPlateCenterPosition ), 0, 0 );
    }

    private static PointF GetCenterPlateCoordinates( CalibrationResultsParams parameters, float platesCenterPosition )
    {
      return IsPlateViewedHorizontally( parameters.CameraAngle )
        ? new PointF( platesCenterPosition, parameters.Points.Average( p => p.Y ) )
        : new PointF( parameters.Points.Average( p => p.X ), platesCenterPosition );
    }

    /// <summary>
    /// The front center lies half a front-plate length inward from one edge. A Left camera uses the
    /// left side, a Right camera uses the right side, and both Rear and Front use the top side.
    /// </summary>
    private static float GetFrontPlateCenterPosition( CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter )
    {
      var sensorPlateVersion = (IDualForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;

      // Single throws unless exactly one force plate in the layout has the front plate's id.
      var plateSettingsFront = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates.Single( v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId );
      var halfFrontPlateInMeters = GetHalfPlateInMeters( parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobal( sensorPlateVersion, plateSettingsFront ), parameters.CameraAngle, pixelsPerMeter );

      switch( parameters.CameraAngle )
      {
        case CameraAngleEnum.Left:
          return (float)( rectCalibration.LeftSide.X + halfFrontPlateInMeters );
        case CameraAngleEnum.Right:
          return (float)( rectCalibration.RightSide.X - halfFrontPlateInMeters );
        case CameraAngleEnum.Rear:
          return (float)( rectCalibration.TopSide.Y + halfFrontPlateInMeters );
        case CameraAngleEnum.Front:
          return (float)( rectCalibration.TopSide.Y + halfFrontPlateInMeters );
        default:
          throw new ArgumentOutOfRangeException( nameof( parameters.CameraAngle ), parameters.CameraAngle, "Unexpected camera angle" );
      }
    }

    /// <summary>
    /// The back center mirrors the front one: it lies half a back-plate length inward from the
    /// opposite edge, or from the bottom side for Rear and Front.
    /// </summary>
    private static float GetBackPlateCenterPosition( CalibrationResultsParams parameters, Rect2D rectCalibration, double pixelsPerMeter )
    {
      var sensorPlateVersion = (IDualForceSensorPlateVersion)parameters.SensorPlateVersionWithLayout.Version;

      var plateSettingsBack = parameters.SensorPlateVersionWithLayout.DeviceLayout.ForcePlates.Single( v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId );
      var halfBackPlateInMeters = GetHalfPlateInMeters( parameters.SensorPlateVersionWithLayout.DeviceLayout.GetRectGlobal( sensorPlateVersion, plateSettingsBack ), parameters.CameraAngle, pixelsPerMeter );

      switch( parameters.CameraAngle )
      {
        case CameraAngleEnum.Left:
          return (float)( rectCalibration.RightSide.X - halfBackPlateInMeters );
        case CameraAngleEnum.Right:
          return (float)( rectCalibration.LeftSide.X + halfBackPlateInMeters );
        case CameraAngleEnum.Rear:
          return (float)( rectCalibration.BottomSide.Y - halfBackPlateInMeters );
        case CameraAngleEnum.Front:
          return (float)( rectCalibration.BottomSide.Y - halfBackPlateInMeters );
        default:
          throw new ArgumentOutOfRangeException( nameof( parameters.CameraAngle ), parameters.CameraAngle, "Unexpected camera angle" );
      }
    }

    /// <summary>
    /// Multiplying by the scale turns a half-size in meters into pixels. For example, 0.3 m at 500
    /// pixels per meter gives 150.
    /// </summary>
    private static double GetHalfPlateInMeters( RectWithUnits layoutAnchor, CameraAngleEnum cameraAngle, double pixelsPerMeter )
    {
      return IsPlateViewedHorizontally( cameraAngle )
        ? layoutAnchor.HalfSize.X.Meters * pixelsPerMeter
        : layoutAnchor.HalfSize.Y.Meters * pixelsPerMeter;
    }

    /// <summary>
    /// The scale is pixel length divided by plate length. For example, a right X of 800 and a left
    /// X of 200 give 600 pixels, and a 1.2 m plate gives 500 pixels per meter.
    /// </summary>
    private static double GetPixelsPerMeter( CalibrationResultsParams parameters, PointF rightPosition, PointF leftPosition )
    {
      var isViewedHorizontally = IsPlateViewedHorizontally( parameters.CameraAngle );
      // When DeviceLayout is null, the null-conditional yields null, and the plate length falls
      // back to the version's VirtualDimensions.
      var layoutSize = parameters.SensorPlateVersionWithLayout.DeviceLayout?.GetRectGlobal( parameters.SensorPlateVersionWithLayout.Version ).Size;
      var versionSize = parameters.SensorPlateVersionWithLayout.Version.VirtualDimensions;
      var pixelLength = rightPosition.X - leftPosition.X;
      var plateLengthInMeters = isViewedHorizontally
        ? layoutSize?.X.Meters ?? versionSize.X.Meters
        : layoutSize?.Y.Meters ?? versionSize.Y.Meters;
      return pixelLength / plateLengthInMeters;
    }

    private static bool IsPlateViewedHorizontally( CameraAngleEnum cameraAngle )
    {
      return cameraAngle == CameraAngleEnum.Left || cameraAngle == CameraAngleEnum.Right;
    }

    /// <summary>
    /// The plate center is first shifted so the origin becomes zero, then mapped into 3D by viewing
    /// side. Image Y always goes to Y. Front and Rear send image X to negative Z, Left keeps it on
    /// X, and Right negates it on X.
    /// </summary>
    private static Point3D GetCameraPosition( CameraAngleEnum cameraAngleEnum, PointF centerOfPlate, PointF origin )
    {
      var centerX = centerOfPlate.X - origin.X;
      var centerY = centerOfPlate.Y - origin.Y;

      switch( cameraAngleEnum )
      {
        case CameraAngleEnum.Front:
          return new Point3D( 0, centerY, -centerX );
        case CameraAngleEnum.Rear:
          return new Point3D( 0, centerY, -centerX );
        case CameraAngleEnum.Left:
          return new Point3D( centerX, centerY, 0 );
        case CameraAngleEnum.Right:
          return new Point3D( -centerX, centerY, 0 );
        default:
          throw new ArgumentOutOfRangeException( nameof( cameraAngleEnum ), cameraAngleEnum, "Unexpected camera angle" );
      }
    }

    /// <summary>
    /// This extension method returns true for exactly the four angles that the switches in this
    /// class handle; any other angle reaching those switches throws.
    /// </summary>
    public static bool IsCalibrationSupported( this CameraAngleEnum cameraAngle )
    {
      return cameraAngle == CameraAngleEnum.Rear ||
        cameraAngle == CameraAngleEnum.Front ||
        cameraAngle == CameraAngleEnum.Left ||
        cameraAngle == CameraAngleEnum.Right;
    }

  }
}
