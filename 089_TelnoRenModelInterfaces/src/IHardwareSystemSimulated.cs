/*
 * Declares simulated hardware: the system exposes one connectivity service that combines the
 * pressure pad, force plate and video connectivity contracts. That service adds control of the
 * sensor plate version and of virtual devices. Virtual force plates, Torbetro amps and pressure
 * pads each have an observable list plus an add call and a remove call. Each add call returns the
 * new identifier, and the matching remove call takes that identifier back.
 */
using System;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Rx;
using DynamicData;

namespace TelnoRen.Model.Interfaces;

public interface IHardwareSystemSimulated
{
    IHardwareSystemSimulatedConnectivityService ConnectivityService { get; }
}

public interface IHardwareSystemSimulatedConnectivityService :
    IPressurePadConnectivityService,
    IForcePlateConnectivityService,
    IHardwareSystemConnectivityServiceVideo
{
    INonBlockingObservable<ISensorPlateVersion> SensorPlateVersion { get; }
    IObservableList<ISensorPlateVersion> AvailableSensorPlateVersions { get; }
    /// <summary>
    /// Takes a version number, while the two members above work with version objects.
    /// </summary>
    void SetSensorPlateVersion(int sensorPlateVersionNum);

    /// <summary>
    /// Takes no arguments, so it says that simulation settings changed but not which ones.
    /// </summary>
    void NotifySimulationSettingsChanged();

    // Force Plate Version
    IObservableList<ForcePlateIdentifier> VirtualForcePlates { get; }
    ForcePlateIdentifier AddVirtualForcePlate(IForcePlateVersion version);
    void RemoveVirtualForcePlate(ForcePlateIdentifier identifier);

    // Torbetro Amp
    IObservableList<ForcePlateIdentifier> VirtualTorbetroAmps { get; }
    /// <summary>
    /// Unlike the other add calls this one takes a serial, a model and nameplate dimensions instead
    /// of a version. It still returns a ForcePlateIdentifier, and that identifier is listed in
    /// VirtualTorbetroAmps.
    /// </summary>
    ForcePlateIdentifier AddVirtualTorbetroAmp(string serial, string model, Length2d nameplateDimensions);
    void RemoveVirtualTorbetroAmp(ForcePlateIdentifier identifier);

    // Physical Pressure Pads
    IObservableList<PressurePadIdentifier> VirtualPressurePads { get; }
    PressurePadIdentifier AddVirtualPressurePad(PressurePadVersion version);
    void RemoveVirtualPressurePad(PressurePadIdentifier identifier);
}
