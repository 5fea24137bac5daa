/*
 * Contract for orienting sensor plate data. It reports which sensor kinds are available, toggles
 * flipping and mirroring of pressure data, and offers rotation commands.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateConfigurationMirrorRotateVM : IDisposable
    {
        bool IsForceSensorAvailable { get; }
        bool IsNoSensorPlateAvailable { get; }
        bool IsPressureDataFlipped { get; set; }
        bool IsPressureDataMirrored { get; set; }
        /// <summary>
        /// Unlike the flip and mirror flags, this has no setter. It changes only through
        /// RotatePressureData180DegreesCommand.
        /// </summary>
        bool IsPressureDataRotated180Degrees { get; }
        bool IsPressureSensorAvailable { get; }
        ICommand RotateEntireCcwCommand { get; }
        ICommand RotateEntireCwCommand { get; }
        ICommand RotatePressureData180DegreesCommand { get; }

        string RotationText { get; }

        int SupportedRotationDegrees { get; }
    }
}
