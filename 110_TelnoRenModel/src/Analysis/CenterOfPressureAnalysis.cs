/*
 * Turns raw center-of-pressure samples into a view. It splits the samples into distribution
 * sectors relative to the base stance and plate version, computes statistics over those sectors,
 * and packages the statistics with the samples, sectors, plate layout, stance and handedness into
 * a CenterOfPressureView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.Angle2d;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataViews;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Angles;
using TelnoRen.Collect.Math;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.HumanDataProcessing;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using Length = UnitsNet.Length;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace TelnoRen.Model.Analysis
{
    internal static class CenterOfPressureAnalysis
    {
        internal static CenterOfPressureView Analyze(
            ISensorPlateVersion sensorPlateVersion,
            IReadOnlyList<CopSample> copSamples, 
            IStanceInfo baseStance,
            bool isPersonStandingOnTop,
            RectWithUnits physicalLayoutRect,
            bool isLeftHanded)
        {
            // Only the plate version and the sample list are checked for null; the other arguments
            // go straight into the utilities and the view.
            if (sensorPlateVersion == null)
            {
                throw new ArgumentNullException(nameof(sensorPlateVersion));
            }
            if (copSamples == null)
            {
                throw new ArgumentNullException(nameof(copSamples));
            }
            // The sectors are materialised once because both the statistics and the view consume
            // them.
            var copSectors = CenterOfPressureAnalysisUtils.GetDistributionSamples(copSamples, baseStance, sensorPlateVersion).ToArray();

            var copStats = CenterOfPressureAnalysisUtils.CalculateCopStatistics(
                copSectors);

            // Return analysis 
            return new CenterOfPressureView(
                copStats,
                isPersonStandingOnTop,
                copSamples,
                copSectors,
                sensorPlateVersion,
                physicalLayoutRect,
                baseStance,
                isLeftHanded);
        }
    }
}
