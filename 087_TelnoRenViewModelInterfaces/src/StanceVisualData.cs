/*
 * Groups the left and right foot centers as SIDistance2D values, their angles as doubles, and an
 * overall Dimensions size, all as settable properties. Nothing here fixes the angle unit or checks
 * the values.
 */
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces
{
    // ReSharper disable UnusedAutoPropertyAccessor.Global
    public class StanceVisualData
    {
        #region Properties

        public SIDistance2D LeftFootCenter { get; set; }
        public double LeftFootAngle { get; set; }
        public SIDistance2D RightFootCenter { get; set; }
        public double RightFootAngle { get; set; }
        public SIDistance2D Dimensions { get; set; }

        #endregion
    }
    // ReSharper restore UnusedAutoPropertyAccessor.Global
}
