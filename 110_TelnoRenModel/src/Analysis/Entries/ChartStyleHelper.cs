using System;

using DynamicData.Kernel;

using MotionCatalyst.Settings.Gui;

using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Entries
{
    public static class ChartStyleHelper
    {
        /// <summary>
        /// Every type not listed throws NotImplementedException, so a new chart type needs an entry
        /// here before it is drawn.
        /// </summary>
        public static ChartColorEnum GetChartColor(this DataBoxType dataBoxType)
        {
            // FaceTimeStability and LowBackStabilityFixed share Periwinkle.
            return dataBoxType switch
            {
                DataBoxType.ImpactLoading => ChartColorEnum.BrightPink,
                DataBoxType.LoadingRate => ChartColorEnum.VividBlue,
                DataBoxType.VerticalForceMax => ChartColorEnum.HotCoral,
                DataBoxType.WeightedStance => ChartColorEnum.MidnightPurple,
                DataBoxType.LeftRightLoading => ChartColorEnum.Pumpkin,
                DataBoxType.FootPresentation => ChartColorEnum.LimeGreen,
                DataBoxType.FaceTimeStability => ChartColorEnum.Periwinkle,
                DataBoxType.LowBackStabilityFixed => ChartColorEnum.Periwinkle,
                DataBoxType.PhaseStiffness => ChartColorEnum.ChartreuseLime,
                DataBoxType.TempoRatio => ChartColorEnum.Crimson,
                DataBoxType.ImpactTime => ChartColorEnum.Aqua,
                DataBoxType.InitialHighPoint => ChartColorEnum.JadeTeal,
                DataBoxType.KinematicSequence => ChartColorEnum.Amber,
                DataBoxType.HeadStability => ChartColorEnum.SkyBlue,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// A caller-supplied preference always wins. Otherwise only PressureSurface gets a surface
        /// chart and every other type gets a line chart.
        /// </summary>
        public static ChartTypeEnum GetChartType(this DataBoxType dataBoxType, Optional<ChartTypeEnum> preferredType = default)
        {
            if (preferredType.HasValue) return preferredType.Value;

            return dataBoxType == DataBoxType.PressureSurface ? ChartTypeEnum.Surface : ChartTypeEnum.Line;
        }
    }
}
