/*
 * Disposable model exposing a sensor plate version and a parameterless change event.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using System;

namespace MelraLin.Collect.Core.SensorPlate
{
    public interface ISensorPlateModel: IDisposable
    {
        event Action SensorPlateVersionChanged;
        ISensorPlateVersion SensorPlateVersion { get; }
    }
}
