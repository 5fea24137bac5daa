/*
 * Fixed description of a pressure pad: its identifier, its hardware version and its physical
 * layout rectangle with units, which the live pad view extends.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Geometry;
using UnitsNet.Units;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public interface IPressurePadViewBase
    {
        PressurePadIdentifier DeviceIdentifier { get; }
        PressurePadVersion DeviceVersion { get; }
        RectWithUnits PhysicalLayoutRect { get; }

    }
}
