/*
 * Sets up the shared dual balance plate matching so it accepts only pads detected as
 * BalancePlate5060. Those pads are tagged with the dual 5060 version.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Collect.SensorPlate
{
    using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;
    /// <summary>
    /// Creates 2-foot Measure plate for 2-foot jump
    /// </summary>
    public sealed class DualBalancePlate5060Filter : DualBalancePlateFilter
    {
        /// <summary>
        /// This one version instance is shared by every device this filter produces.
        /// </summary>
        public DualBalancePlate5060Filter() : base(new SensorPlateVersion28_BalancePlateDual5060(), BalancePlateVersionEnum.BalancePlate5060)
        {

        }
    }
}
