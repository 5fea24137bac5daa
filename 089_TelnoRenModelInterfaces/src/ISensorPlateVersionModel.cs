/*
 * Tracks sensor plate versions: every known version as a plain list, the available versions as an
 * observable list, and the selected version as a non-blocking observable. Callers can set that
 * selection, check a licence block, and record a configured version with a user intent.
 */
using System;
using System.Collections.Generic;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate.Versions;
using TelnoRen.Model.Interfaces.Hardware;
using MelraLin.Utils.Rx;
using System.Reactive.Subjects;

namespace TelnoRen.Model.Interfaces;

public interface ISensorPlateVersionModel : IDisposable
{
    List<ISensorPlateVersion> AllKnownVersions { get; }
    /// <summary>
    /// SensorPlateVersion below is a default-implemented alias that returns this same instance, so
    /// both names observe one stream.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersion> SelectedSensorPlateVersion { get; }
    IObservableList<ISensorPlateVersion> AllAvailableVersions { get; }
    void SetSensorPlateVersion(ISensorPlateVersion valueVersion);

    bool IsBlockedByLicence(ISensorPlateVersion version);

    void SetConfiguredVersion(ISensorPlateVersion version, UserVersionIntent intent);
    /// <summary>
    /// Same as the overload above, but it also takes an amplifier serial.
    /// </summary>
    void SetConfiguredVersion(ISensorPlateVersion version, UserVersionIntent intent, string amplifierSerial);

    /// <summary>
    /// The name most callers use for SelectedSensorPlateVersion.
    /// </summary>
    INonBlockingObservable<ISensorPlateVersion> SensorPlateVersion => SelectedSensorPlateVersion;
}
