using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System.Collections.Generic;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public interface ISensorPlateVersion : IEquatable<ISensorPlateVersion>
{
    /// <summary>
    /// Version also drives equality, so two versions with the same number compare equal.
    /// </summary>
    int Version { get; }
    IForcePlateVersion ForcePlate { get; }
    int NumForcePlates { get; }
    PressurePadVersion PressurePad { get; }
    int NumPressurePads { get; }


    /// <summary>
    /// False hides the version from user choices while keeping it loadable.
    /// </summary>
    bool IsAvailableToUser { get; }
    string Name { get; }
    /// <summary>
    /// Seed string from which layout ids are derived, so changing it changes ids.
    /// </summary>
    string LayoutIdSeed { get; }
    DateTime ReleaseDate { get; }
    // This has to be here since some algorithms use it, but the actual dimensions
    // might be adjustable by the user (in the device layout).
    [Obsolete("Use size from DeviceLayoutSettings instead")]
    Length2d VirtualDimensions { get; }

    // Sometimes we may introduce a new plate version, to fix a glitch for example.
    // This plate can then look exactly the same in the drop down, and all would be well.  BUT the trap is the
    // the device layout built into master. The masterLayout does not have a PressurePad attribute.
    // Unfortunately in C# masterLayout == forcePlateLayout2, so we would get an exception when trying to save.
    // To avoid that issue we update the list of available plates in the app, we always get an extra element.
    // Therefore the drop down and all places that use it need an additional filtering to get rid of this issue.
    // Solution:  Mark the plate as obsolete, like we did with "Mp2PlusHighCurvedVersion118"
    bool Obsolete { get; }

    /// <summary>
    /// Activities listed here are not offered for this plate.
    /// </summary>
    HashSet<ActivityEnum> UnsupportedActivities { get; }

    /// <summary>
    /// True when devices run on separate clocks and timestamps must be aligned.
    /// </summary>
    bool HasIndependentDeviceClocks { get; }
}
