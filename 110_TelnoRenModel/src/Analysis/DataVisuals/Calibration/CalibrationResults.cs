/*
 * Carries the calibration scale and camera position; VectorStartPosition stays null except for
 * dual-plate calibrations.
 */
using System.Windows.Media.Media3D;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

public sealed record CalibrationResults(double PixelsPerMeter, Point3D CameraPosition, Vector3D? VectorStartPosition = null) : ICalibrationResults;
