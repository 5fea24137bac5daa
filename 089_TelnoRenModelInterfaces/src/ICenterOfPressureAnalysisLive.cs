/*
 * Extends the center-of-pressure analysis with disposal and an ActiveLayout device layout setting.
 */
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using UnitsNet;

namespace TelnoRen.Model.Interfaces {
    public interface ICenterOfPressureAnalysisLive: Analysis.ICenterOfPressureAnalysis, IDisposable {
        DeviceLayoutSetting ActiveLayout { get; }
    }
}
