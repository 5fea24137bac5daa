/*
 * Turns center-of-pressure samples into left-right and heel-to-toe distribution ratios, then into
 * a time-ordered list of 2D points, each linked to its neighbouring samples.
 * GetDistributionSamples picks a calculation for each sample from a base stance, per-foot pressure
 * sums, the sample's own stance or force-plate geometry, and yields the results lazily.
 * CalculateCopStatistics takes those results, sorts them by time and pairs each one with its
 * previous and next sample.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Utils;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Services.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
	internal static class CenterOfPressureAnalysisUtils
	{
		public static IEnumerable<CopDistributionSample> GetDistributionSamples( IEnumerable<CopSample> copSamples, IStanceInfo baseStance, ISensorPlateVersion sensorPlateVersion ) {
			// Because the method uses yield, this check runs only when enumeration starts, not at
			// the call.
			if ( copSamples == null )
				throw new ArgumentNullException( nameof(copSamples) );
			
			// This is true only for pressure pad version 5, and it lets per-foot pressure sums
			// take priority over a base stance.
			var leftRight = sensorPlateVersion.PressurePad != null && sensorPlateVersion.PressurePad.Version == 5;

			foreach ( var copSample in copSamples ) {
				CopDistributionSample copDist;
				
				// Branches are tried in order: the base stance when the sample has no stance,
				// per-foot pressure sums, the sample's own valid stance, the base stance, then
				// plate geometry. A sample that matches none is skipped. The first four branches
				// fall back to 0.5 on each axis when no ratio is returned.
				if ( baseStance != null && copSample.Stance == null ) {
					Ratio2? ratio =
						CenterOfPressureUtils.GetCopDistributionFromCopVsStance( copSample.Cop, baseStance.LeftFootCenter, baseStance.RightFootCenter );

					copDist = new CopDistributionSample( ratio?.X ?? Ratio.FromDecimalFractions( 0.5 ), ratio?.Y ?? Ratio.FromDecimalFractions( 0.5 ), copSample.Time );
					
					} else if ( copSample.Stance is StanceInfoPressure stats && ( baseStance == null || leftRight ) && stats.LeftFoot.HasData &&
						stats.RightFoot.HasData ) {
					Ratio2? ratio = CenterOfPressureUtils.GetCopDistribution( stats.LeftFoot.PressureStats?.Sum ?? 0.0,
						stats.RightFoot.PressureStats?.Sum ?? 0.0 );

					copDist = new CopDistributionSample( ratio?.X ?? Ratio.FromDecimalFractions( 0.5 ), ratio?.Y ?? Ratio.FromDecimalFractions( 0.5 ), copSample.Time );
				} else if ( copSample.Stance != null && copSample.Stance.IsValid ) {
					Ratio2? ratio = CenterOfPressureUtils.GetCopDistribution( copSample.Stance, copSample.Cop );

					copDist = new CopDistributionSample( ratio?.X ?? Ratio.FromDecimalFractions( 0.5 ), ratio?.Y ?? Ratio.FromDecimalFractions( 0.5 ), copSample.Time );
				} else if ( baseStance != null ) {
					Ratio2? ratio = CenterOfPressureUtils.GetCopDistribution( baseStance, copSample.Cop );

					copDist = new CopDistributionSample( ratio?.X ?? Ratio.FromDecimalFractions( 0.5 ), ratio?.Y ?? Ratio.FromDecimalFractions( 0.5 ), copSample.Time );
				} else if ( sensorPlateVersion.ForcePlate != null ) {
					var dimensions = sensorPlateVersion.ForcePlate.Dimensions;

					var half = dimensions / 2.0;

					// CoP is measured from the plate centre, so adding half the width shifts it to
					// the plate edge. For example, width 0.6 m and X 0.15 m give (0.3 + 0.15) /
					// 0.6 = 0.75.
					var lrRatio = Ratio.FromDecimalFractions( ( half.X.Meters + copSample.Cop.X.Meters ) / dimensions.X.Meters );

					// Y is subtracted, so a larger Y gives a smaller ratio. For example, depth 0.4
					// m and Y 0.1 m give (0.2 - 0.1) / 0.4 = 0.25.
					var htRatio = Ratio.FromDecimalFractions( ( half.Y.Meters - copSample.Cop.Y.Meters ) / dimensions.Y.Meters );

					var ratio = new Ratio2( lrRatio, htRatio );

					copDist = new CopDistributionSample( ratio.X, ratio.Y, copSample.Time );
				} else {
					continue;
				}

				yield return copDist;
			}
		}

		internal static List<AnalyzeInfo2D> CalculateCopStatistics( IList<CopDistributionSample> samples ) {
			try {
				if ( samples == null || samples.Count == 0 ) return new List<AnalyzeInfo2D>();

				// Sort samples and remove duplicates on time
				samples = samples.OrderBy( s => s.Time ).DistinctBy( s => s.Time ).ToList();

				if ( samples.Count == 0 ) {
					Log.Model.Warn( "Skipping. No CoP distribution samples." );
					return new List<AnalyzeInfo2D>();
				}

				var edges = new List<AnalyzeInfo2D>( samples.Count );

				// Only interior samples get an entry here. With fewer than three samples the loop
				// does not run and an empty list is returned.
				for ( var i = 1; i < samples.Count - 1; i++ ) {
					var sample0 = samples[ i - 1 ];
					var sample1 = samples[ i ];
					var sample2 = samples[ i + 1 ];

					// The vertical axis is inverted, so a heel-to-toe value of 30% becomes 70.
					var position0 = new Vector2( sample0.LeftRightDistribution.Percent, 100.0 - sample0.HeelToeDistribution.Percent );
					var position1 = new Vector2( sample1.LeftRightDistribution.Percent, 100.0 - sample1.HeelToeDistribution.Percent );
					var position2 = new Vector2( sample2.LeftRightDistribution.Percent, 100.0 - sample2.HeelToeDistribution.Percent );

					var pressure = new AnalyzeInfo2D( position1, position0, position2, sample1.Time, sample0.Time, sample2.Time );

					edges.Add( pressure );
				}

				if ( edges.Count == 0 ) return edges;

				var first = samples.First();
				var last = samples.Last();

				// The end entries are clones of the first and last interior entries with position
				// and time replaced, so they keep that entry's neighbour data. The result has one
				// entry per distinct time.
				var firstEdgeSource = edges[ 0 ].Clone();
				var lastEdgeSource = edges[ edges.Count - 1 ].Clone();

				firstEdgeSource.Position = new Vector2( first.LeftRightDistribution.Percent, 100.0 - first.HeelToeDistribution.Percent );
				lastEdgeSource.Position = new Vector2( last.LeftRightDistribution.Percent, 100.0 - last.HeelToeDistribution.Percent );

				firstEdgeSource.Time = first.Time;
				lastEdgeSource.Time = last.Time;

				edges.Insert( 0, firstEdgeSource );
				edges.Add( lastEdgeSource );

				return edges;
			} catch ( Exception e ) {
				// Failures return null, while empty input returns an empty list.
				Log.Model.Error( e, "COG analysis failed. Returning null" );
				return null;
			}
		}
	}
}
