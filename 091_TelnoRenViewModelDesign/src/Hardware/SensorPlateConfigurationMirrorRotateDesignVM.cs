/*
 * Presents a mirror/rotate configuration with both force and pressure sensors available and a
 * supported rotation of 180 degrees. The flip, mirror, rotate and no-plate flags start false and
 * the commands start null, though every one of them can be set.
 */
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Design.Hardware
{
	public class SensorPlateConfigurationMirrorRotateDesignVM : ISensorPlateConfigurationMirrorRotateVM, IDisposable
	{
		public SensorPlateConfigurationMirrorRotateDesignVM() {
			// RotationText is written separately from SupportedRotationDegrees, so changing one
			// leaves the other as it is.
			SupportedRotationDegrees = 180;
			RotationText = "180°";
			IsForceSensorAvailable = true;
			IsPressureSensorAvailable = true;
		}

		public bool IsPressureDataFlipped { get; set; }

		public bool IsPressureDataMirrored { get; set; }

		public bool IsPressureDataRotated180Degrees { get; set; }

		public ICommand RotatePressureData180DegreesCommand { get; set; }

		public bool IsForceSensorAvailable { get; }

		public bool IsPressureSensorAvailable { get; }

		public bool IsNoSensorPlateAvailable { get; set; }

		public ICommand RotateEntireCwCommand { get; set; }

		public ICommand RotateEntireCcwCommand { get; set; }

		public string RotationText { get; }

		public int SupportedRotationDegrees { get; }

		public void Dispose()
		{
		}
	}
}
