/*
 * Configures DualBalancePlateFilter with sensor plate version 33 and the IF2303 dual pressure
 * plate version; it adds no logic of its own.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Collect.SensorPlate;

using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;

public sealed class DualPressurePlateFilter : DualBalancePlateFilter
{
    public DualPressurePlateFilter() : base(new SensorPlateVersion33_PressurePlateDual(),
        BalancePlateVersionEnum.IF2303_DualPressurePlate)
    {
    }
}
