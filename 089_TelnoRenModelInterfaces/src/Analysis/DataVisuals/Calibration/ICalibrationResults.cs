using System;
using System.Reactive;
using System.Windows.Media.Media3D;


namespace  TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration
{
	/// <summary>
	/// Holds the results of a calibration.
	/// </summary>
	public interface ICalibrationResults
	{
		/// <summary>
		/// The pixels per meter of the calibration.
		/// </summary>
		double PixelsPerMeter { get; }
		/// <summary>
		/// The position of the camera during calibration.
		/// </summary>
		Point3D CameraPosition { get; }
		/// <summary>
		/// The position of the first calibrated point in 3 dimensions.
		/// </summary>
		Nullable<Vector3D> VectorStartPosition { get; }
	}
}
