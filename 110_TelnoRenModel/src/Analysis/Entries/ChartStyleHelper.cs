/*
 * Maps data box types to chart presentation: a fixed colour for each supported graph type, and a
 * chart type that honours an explicit preference before falling back on the data box type.
 */
using System;

using DynamicData.Kernel;

using MotionCatalyst.Settings.Gui;

using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public static class ChartStyleHelper
    {
        /// <summary>
        /// Only the listed types have a colour. Any other type, such as PressureSurface, throws
        /// NotImplementedException, so a new graph type needs an entry here before this is called
        /// for it.
        /// </summary>
        public static ChartColorEnum GetChartColor(this DataBoxType dataBoxType)
        {
            // TorquePlateZ and TorquePerson share Periwinkle.
            return dataBoxType switch
            {
                DataBoxType.ForceX => ChartColorEnum.BrightPink,
                DataBoxType.ForceY => ChartColorEnum.VividBlue,
                DataBoxType.GraphForceZ => ChartColorEnum.HotCoral,
                DataBoxType.TorquePlate_X => ChartColorEnum.MidnightPurple,
                DataBoxType.TorquePlate_Y => ChartColorEnum.Pumpkin,
                DataBoxType.FrontalPlaneTorque => ChartColorEnum.LimeGreen,
                DataBoxType.TorquePlateZ => ChartColorEnum.Periwinkle,
                DataBoxType.TorquePerson => ChartColorEnum.Periwinkle,
                DataBoxType.COPX => ChartColorEnum.ChartreuseLime,
                DataBoxType.COPY => ChartColorEnum.Crimson,
                DataBoxType.COP_VelocityX => ChartColorEnum.Aqua,
                DataBoxType.VerticalForceByPressure => ChartColorEnum.JadeTeal,
                DataBoxType.VerticalVelocity => ChartColorEnum.Amber,
                DataBoxType.ForwardAngularMomentum => ChartColorEnum.SkyBlue,
                _ => throw new NotImplementedException()
            };
        }

        public static ChartTypeEnum GetChartType(this DataBoxType dataBoxType, Optional<ChartTypeEnum> preferredType = default)
        {
            // A default Optional has no value, so callers that pass nothing fall through to the
            // type-based choice. For example, ForceX with no preference gives Line, and
            // PressureSurface gives Surface.
            if (preferredType.HasValue) return preferredType.Value;

            return dataBoxType == DataBoxType.PressureSurface ? ChartTypeEnum.Surface : ChartTypeEnum.Line;
        }
    }
}
