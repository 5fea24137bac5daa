/*
 * Contract for a selectable version entry that holds a friendly name, a test flag and the sensor
 * plate, pressure pad and force plate versions.
 */
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// IEquatable lets lists and selections compare entries by value rather than by reference.
    /// </summary>
    public interface ISensorPlateVersionSelectorVM : IEquatable<ISensorPlateVersionSelectorVM>
    {
        string FriendlyName { get; }
        ISensorPlateVersion Version { get; }
        bool IsTestVersion { get; }
        PressurePadVersion PressurePadVersion { get; }
        IForcePlateVersion ForcePlateVersion { get; }
    }
}
