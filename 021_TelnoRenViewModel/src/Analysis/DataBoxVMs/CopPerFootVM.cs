/*
 * Captures, when it is built, the centre of pressure (CoP) of each foot from a pressure stance
 * sample, along with the sensor dimensions, and exposes them as fixed read-only values for a data
 * box. A null sample, or a foot with no data, gives a null CoP for that foot. The values never
 * change after construction.
 */
namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    using System.Text;
    using TelnoRen.Model.Interfaces.Analysis.FootPrints;
    using TelnoRen.ViewModel.Interfaces.DataBoxes;
    using UnitsNet;

    public class CopPerFootVM : ICopPerFootVM
    {
        #region Fields

        private readonly Length2d? leftFootCop;

        private readonly Length2d? rightFootCop;

        #endregion

        #region Constructors and Destructors

        public CopPerFootVM(StanceInfoPressure stanceSample, Length2d sensorDimensions)
        {
            this.Dimensions = sensorDimensions;
            // Dimensions is set before this check, so it keeps the sensor size even when there is
            // no sample.
            if (stanceSample == null)
            {
                this.leftFootCop = null;
                this.rightFootCop = null;
                return;
            }

            // The cast to Length2d? lets both branches of the conditional share one nullable type.
            // A foot whose HasData is false gets null, not a default point at the origin.
            this.leftFootCop = stanceSample.LeftFoot.HasData ? (Length2d?)stanceSample.LeftFoot.PressureStats.CenterOfPressure : null;
            this.rightFootCop = stanceSample.RightFoot.HasData ? (Length2d?)stanceSample.RightFoot.PressureStats.CenterOfPressure : null;
        }

        #endregion

        #region Public Properties

        public Length2d Dimensions { get; }

        public Length2d? LeftFootCop => this.leftFootCop;

        public Length2d? RightFootCop => this.rightFootCop;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Text dump for diagnostics. A null CoP is interpolated as empty text after its label.
        /// </summary>
        public override string ToString()
        {
            var x = new StringBuilder();
            x.AppendLine("--- CopPerFootVM ---");
            x.AppendLine($"Dimensions: {this.Dimensions}");
            x.AppendLine($"Left foot CoP: {this.LeftFootCop}");
            x.AppendLine($"Right foot CoP: {this.RightFootCop}");
            return x.ToString();
        }

        #endregion
    }
}
