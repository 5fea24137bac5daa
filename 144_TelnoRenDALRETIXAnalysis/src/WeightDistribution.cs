/*
 * Four percentage values for the weight on the left foot, right foot, heel and toe, copied by
 * Clone and printed by ToString.
 */
using System;

namespace TelnoRen.DALRETIX.Analysis
{
    public class WeightDistribution
    {
        public Double Heel;
        public Double LeftFoot;
        public Double RightFoot;
        public Double Toe;

        public String ToString() {
            // Convert.ToInt32 rounds to nearest with ties to even, so 62.5 prints as 62 and 37.5
            // as 38.
            return String.Format("Left: {0}% Right: {1}% Heel: {2}% Toe: {3}%",
                                 Convert.ToInt32(this.LeftFoot),
                                 Convert.ToInt32(this.RightFoot),
                                 Convert.ToInt32(this.Heel),
                                 Convert.ToInt32(this.Toe));
            }
        public WeightDistribution Clone() {
            var retval = new WeightDistribution()
            {
                Heel = this.Heel,
                LeftFoot = this.LeftFoot,
                RightFoot = this.RightFoot,
                Toe = this.Toe,
            };
            return retval;
            }


        }
}
