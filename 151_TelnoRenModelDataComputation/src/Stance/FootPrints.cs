/*
 * Holds an optional left and right FootPrint, both null until assigned.
 */
using TelnoRen.Model.StanceData;

namespace TelnoRen.Model.DataComputation.Stance
{
    internal class FootPrints
    {
        public FootPrint Left = null;
        public FootPrint Right = null;    

        public FootPrints()
        {
        }
    }
}
