/*
 * Describes one pressure pad's data: raw and filtered samples, the device identity, version and
 * layout, its sensitive area and rotation, handedness, and a 10th to 90th percentile range held as
 * integer min and max values.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Utils;
using TelnoRen.Utilities.Geometry;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Analysis;

public interface IPressurePadView
{
    IReadOnlyList<PressureSample> RawSamples { get; }

    IReadOnlyList<PressureSample> FilteredSamples { get; }

    PressurePadIdentifier DeviceIdentifier { get; }

    PressurePadVersion DeviceVersion { get; }

    IPressurePadLayout PressurePadLayout { get; }

    RectWithUnits SensitiveAreaRect { get; }

    Angle Rotation { get; }

    bool IsLeftHanded { get; }

    MinMaxValue<int> Percentile10_90 { get; }
}
