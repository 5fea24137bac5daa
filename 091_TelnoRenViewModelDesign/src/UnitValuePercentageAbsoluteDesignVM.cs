/*
 * Gives the base two separate sample values, each showing "50.4" with unit "Kg".
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class UnitValuePercentageAbsoluteDesignVM : UnitValuePercentageAbsoluteVM
    {
        public UnitValuePercentageAbsoluteDesignVM() : base(new UnitValueDesignVM(), new UnitValueDesignVM())
        {
        }
    }
}
