/*
 * A selectable sensor plate version with a display name and test flag, equatable to other
 * selectors or directly to a version.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using MelraLin.Collect.Core.SensorPlate.Versions;

public interface ISensorPlateVersionSelectorVM : IEquatable<ISensorPlateVersionSelectorVM>, IEquatable<ISensorPlateVersion>
{
    string FriendlyName { get; }
    bool IsTestVersion { get; }

    ISensorPlateVersion Version { get; }
}
