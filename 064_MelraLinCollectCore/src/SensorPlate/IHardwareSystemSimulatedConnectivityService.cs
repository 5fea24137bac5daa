/*
 * Joins the pressure pad, force plate and video connectivity contracts into one simulated hardware
 * service, and adds sensor plate version selection. The current version arrives through a
 * non-blocking observable, the choices come from an observable list, and SetSensorPlateVersion
 * picks one by number rather than by instance.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using DynamicData;
using MelraLin.Utils.Rx;
using TelnoRen.Collect.HardwareVersions;
using ISensorPlateVersion = MelraLin.Collect.Core.SensorPlate.Versions.ISensorPlateVersion;

namespace MelraLin.Collect.Core.SensorPlate
{
    public interface IHardwareSystemSimulatedConnectivityService: 
        IPressurePadConnectivityService, 
        IForcePlateConnectivityService, 
        IHardwareSystemConnectivityServiceVideo
    {
        INonBlockingObservable<ISensorPlateVersion> SensorPlateVersion { get; }
        IObservableList<ISensorPlateVersion> AvailableSensorPlateVersions { get; }
        void SetSensorPlateVersion(int sensorPlateVersionNum);
    }
}
