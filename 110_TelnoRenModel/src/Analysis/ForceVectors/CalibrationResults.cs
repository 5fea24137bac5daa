/*
 * Immutable calibration outcome: pixel scale, camera position and an optional start point for
 * force vectors.
 */
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces.Analysis.ForceVectors;

namespace TelnoRen.Model.Analysis.ForceVectors;

public sealed record CalibrationResults(double PixelsPerMeter, Point3D CameraPosition, Vector3D? VectorStartPosition = null )
         : ICalibrationResults;
