/*
 * Builds center-of-pressure samples from stance data alone and passes them to the shared
 * CenterOfPressureAnalysis with the given layout rectangle. Each stance gives one sample stamped
 * with its own time, using the pressure statistics' CoP for pressure stances and the stance center
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis
{
    static class CenterOfPressureAnalysisPressure
    {
        #region CenterOfPressureAnalysis
        ///<summary>
        /// Here we create the center of pressure data. This data can exist per force view.
        ///</summary>
        internal static CenterOfPressureView Analyze(
            ISensorPlateVersion sensorPlateVersion,
            IStanceInfo? baseStance,
            IEnumerable<IStanceInfo>? stanceData,
            RectWithUnits physicalLayoutRect,
            bool isLeftHanded)
        {
            // Checked before the stance data, so a null plate version throws even when there is
            // nothing to analyse.
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));

            // Null stance data gives the empty view, while an empty sequence still reaches the
            // shared analysis with no samples and the has-data flag false.
            if (stanceData == null) return CenterOfPressureView.Empty;
            var cops = new List<CopSample>();
            foreach (var stance in stanceData)
            {
                Length2d cop;
                if (stance is StanceInfoPressure stanceInfoPressure)    cop = stanceInfoPressure.PressureStats.CenterOfPressure;
                else                                                    cop = stance.Center;


                var sample = new CopSample(cop, stance, stance.Time);
                cops.Add(sample);
            }

            // True when some stance is valid and is either not a pressure stance or has a pressure
            // maximum above zero. For example, valid pressure stances with maxima 0 and 12 give
            // true through the second one; if every maximum is 0 the flag is false.
            var hasPressure = cops.Any(s => s.Stance != null
                       && s.Stance.IsValid == true
                       && (!(s.Stance is StanceInfoPressure stanceInfoPressure) || stanceInfoPressure.PressureStats.Max > 0));

            return CenterOfPressureAnalysis.Analyze(sensorPlateVersion, cops, baseStance, hasPressure, physicalLayoutRect, isLeftHanded);
        }
        #endregion // CenterOfPressureAnalysis
    }
}
