/*
 * Sets up the shared dual balance plate matching so it accepts only pads detected as
 * BalancePlate4951. Those pads are tagged with the dual 4951 version.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Collect.SensorPlate
{
    using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;
    /// <summary>
    /// Creates 2-foot Measure plates for 2-foot jump
    /// </summary>
    public sealed class DualBalancePlate4951Filter : DualBalancePlateFilter
    {
        /// <summary>
        /// This one version instance is shared by every device this filter produces.
        /// </summary>
        public DualBalancePlate4951Filter() : base(new SensorPlateVersion25_BalancePlateDual4951(), BalancePlateVersionEnum.BalancePlate4951)
        {

        }
    }
}
