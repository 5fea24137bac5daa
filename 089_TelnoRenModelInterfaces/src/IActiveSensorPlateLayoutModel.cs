using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Analysis.SensorPlate;
using System.Reactive;

namespace TelnoRen.Model.Interfaces {
    public interface IActiveSensorPlateLayoutModel: IDisposable {
        /// <summary>
        /// ActiveLayoutId is null when no layout is active.
        /// </summary>
        INonBlockingObservable<Guid?> ActiveLayoutId { get; }

        INonBlockingObservable<DeviceLayoutSetting> ActiveLayout { get; }

        INonBlockingObservable<ISensorPlateVersionWithDeviceLayout> SensorPlateVersionWithLayoutLive { get; }

        INonBlockingObservable<Unit> AnyLayoutSaved { get; }

        /// <summary>
        /// Same as SwitchToLayouts once you already have the desird SensorPlateVersionWithLayout, and NOT saved
        /// This command MUST be used to change the global layout.
        /// </summary>
        /// <param name="sensorPlateVersion"></param>
        /// <param name="deviceLayout"></param>
        void CreateAndSetDeviceLayoutSettings(ISensorPlateVersion sensorPlateVersion, DeviceLayoutWithName? deviceLayout = null, bool updateGlobalActiveLayout = true);

        /// <summary>
        /// Same as SwitchToLayouts, once you already have the desird SensorPlageVersionWithLayout'
        /// but with the changes saved
        /// </summary>
        /// <param name="layoutSetting"></param>
        void SetAndSaveDeviceLayoutSettings(DeviceLayoutSetting layoutSetting, bool updateGlobalActiveLayout = true);
    }
}
