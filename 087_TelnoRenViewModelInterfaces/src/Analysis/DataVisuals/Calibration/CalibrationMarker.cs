/*
 * Immutable record of a calibration marker's position and diameter, compared by value.
 */
namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.Calibration;

public sealed record CalibrationMarker(double X, double Y, double Diameter);
