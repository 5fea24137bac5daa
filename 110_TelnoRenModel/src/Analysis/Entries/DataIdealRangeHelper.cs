/*
 * Looks up the ideal value range for a data box, allowed only for force plate views measured by
 * weight. It answers null whenever no range applies.
 */
using System.Collections.Generic;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;

using MotionCatalyst.Settings.Gui;

using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public static class DataIdealRangeHelper
    {
        /// <summary>
        /// Ranges are keyed by type, axis and activity together, so the same type on another axis
        /// or activity has no range. For example, 0.18.PlusMinus(0.05) covers values around 0.18
        /// with a tolerance of 0.05, while COPX and KinematicSequence give explicit
        /// bounds.
        /// </summary>
        private static readonly Dictionary<(DataBoxType, AxisEnum, ActivityEnum), MinMaxValue<double>> IdealRanges = new()
        {
            {
                (DataBoxType.ForceX, AxisEnum.X, ActivityEnum.Swing),
                0.18.PlusMinus(0.05)
            },
            { (DataBoxType.ForceY, AxisEnum.Y, ActivityEnum.Swing), 0.18.PlusMinus(0.07) },
            { (DataBoxType.GraphForceZ, AxisEnum.Z, ActivityEnum.Swing), 1.8.PlusMinus(0.2) },
            { (DataBoxType.VerticalForceByPressure, AxisEnum.Z, ActivityEnum.Swing), 1.8.PlusMinus(0.2) },
            { (DataBoxType.TorquePlateZ, AxisEnum.Z, ActivityEnum.Swing), 1.51.PlusMinus(0.34) },
            { (DataBoxType.LowBackStabilityFixed, AxisEnum.Z, ActivityEnum.Putting), 10.0.PlusMinus(5.0) },
            { (DataBoxType.COPX, AxisEnum.X, ActivityEnum.Swing), new MinMaxValue<double>(10.0, 13.0) },
            {
                (DataBoxType.KinematicSequence, AxisEnum.Z, ActivityEnum.Swing),
                new MinMaxValue<double>(0.0, 4.0)
            },
        };


        /// <summary>
        /// Null is the only signal for no range: it comes back both for an unsuitable or missing
        /// view and for a key that is not in the table.
        /// </summary>
        public static MinMaxValue<double> GetIdealRange(DataBoxType dataBoxType, AxisEnum axis, ActivityEnum activity, IForcePlateViewBase forcePlateView = null)
        {
            // A null forcePlateView does not match the property pattern, so the default argument
            // always leads to null, as does any measurement type other than Weight.
            if (forcePlateView is not { BodyMeasurementType: BodyMeasurementTypeEnum.Weight})
            {
                return null;
            }
            
            // All three parts of the key must match. ForceX on axis Y, or LowBackStabilityFixed
            // during Swing, finds nothing and returns null.
            if (IdealRanges.TryGetValue((dataBoxType, axis, activity), out var idealRange))
            {
                return idealRange;
            }

            return null;
        }
    }
}
