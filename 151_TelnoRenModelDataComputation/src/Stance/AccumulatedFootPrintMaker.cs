/*
 * Builds a stance from one pressure frame, and can accumulate the feet over several frames. Create
 * turns the frame's nonzero cells into samples ordered by row, then groups them into islands of
 * nearby cells. Islands whose centres lie close together are joined into clusters. A left and a
 * right foot are then chosen, either by splitting a single island at the pad's middle column or by
 * taking the two largest islands. When earlier islands are passed in, each foot is unioned cell by
 * cell with the matching earlier foot. Each foot then gets pressure statistics and a toe, heel,
 * angle and six-zone pressure analysis, all packed into a StanceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Collect.Interfaces.Structures;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.StanceData;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Math;
using Point = System.Windows.Point;
using System.Drawing;
using SIRectangle = TelnoRen.Common.Units.SIRectangle;
using Vector2 = MelraLin.Utils.Types.Vector2;

namespace TelnoRen.Model.DataComputation.Stance
{
    public static class AccumulatedFootPrintMaker
    {
        #region Create
        /// <summary>
        /// Every ProfilingHelper.Create call in this class receives this value, and it is constant
        /// false.
        /// </summary>
        private static bool Profiling
        {
            get { return false; }
        }

        /// <summary>
        /// The whole pipeline runs inside one try, so any exception is logged and turned into a
        /// null result instead of reaching the caller. That includes the ArgumentException from
        /// FindUpperRow and the index error from GetTwoLargestIslands.
        /// </summary>
        public static IStanceInfo Create(IPressureSample frame, MotionPlateVersion mpSpecs, FootprintIslands prevAccumulatedFootprintIslands)
        {
            try
            {
                using (ProfilingHelper.Create("Entry point", Profiling))
                {
                    var indexedSamples = GetIndexedSamples(frame);
                    // These bounds use the false flag and are only used for the whole-frame
                    // statistics. CreateFootprints asks the pad again with true for the per-foot
                    // work.
                    var cellBounds = mpSpecs.PressurePad.GetCellBounds(false);
                    var pressureStats = GetPressureStats(indexedSamples, cellBounds);
                    var footIslands = GetFootIslands(mpSpecs, indexedSamples);
                    // With earlier islands present, an empty current frame (null islands) keeps
                    // the earlier feet unchanged rather than clearing them. Without earlier
                    // islands, the current result is used as is, and it may be null.
                    if (prevAccumulatedFootprintIslands != null)
                        footIslands = footIslands == null ? prevAccumulatedFootprintIslands : GetAccumulatedFootIslands(footIslands, prevAccumulatedFootprintIslands);
                    // The frame-wide statistics come from every nonzero cell, not just the two
                    // feet.
                    var footPrints = CreateFootprints(mpSpecs, footIslands);
                    var stanceInfo = CreateStance(frame, footPrints, pressureStats);

                    return stanceInfo;
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error("Unexpected error creating foot print: " + ex);            
            }
            return null;            
        }
        #endregion

        #region Stance
        private static IStanceInfo CreateStance(IPressureSample frame, FootPrints footPrints, PressureStats pressureStats)
        {
            using (ProfilingHelper.Create("new StanceInfo", Profiling))
            {
                return new StanceInfo(frame, footPrints.Left, footPrints.Right, pressureStats);
            }
        }

        /// <summary>
        /// Scanning row by row, then column by column, leaves the list sorted by row and then
        /// column. FindUpperRow and FindLowerRow rely on that order through First() and Last().
        /// </summary>
        private static List<CellSample> GetIndexedSamples(IPressureSample frame)
        {
            using (ProfilingHelper.Create("GetIndexedSamples m²", Profiling))
            {
                List<CellSample> frameSamples = new List<CellSample>();
                var samples = frame.Data;
                for (int row = 0; row < samples.GetLength(0); row++)
                {
                    for (int col = 0; col < samples.GetLength(1); col++)
                    {
                        var value = samples[row, col];
                        if (value != 0)
                        {
                            CellSample indexedSample = new CellSample(row, col, value);
                            frameSamples.Add(indexedSample);
                        }
                    }
                }
                return frameSamples;
            }
        }

        /// <summary>
        /// Left is merged only with left and right only with right, so a foot that switches sides
        /// between frames is not matched across.
        /// </summary>
        private static FootprintIslands GetAccumulatedFootIslands(FootprintIslands footprintIslands, FootprintIslands prevAccumulatedFootprints)
        {
            using (ProfilingHelper.Create("Merge foot islands", Profiling))
            {
                IPressureIsland leftMerged = MergeIslandsUnconstrained(footprintIslands.LeftFootIsland, prevAccumulatedFootprints.LeftFootIsland);
                IPressureIsland rightMerged = MergeIslandsUnconstrained(footprintIslands.RightFootIsland, prevAccumulatedFootprints.RightFootIsland);
                return new FootprintIslands(leftMerged, rightMerged);
            }
        }

        /// <summary>
        /// When both islands hold a cell at the same row and column, Union keeps the copy from a,
        /// the current frame's value. Re-sorting by row and column keeps the ordering that
        /// FindUpperRow and FindLowerRow need.
        /// </summary>
        private static IPressureIsland MergeIslandsUnconstrained(IPressureIsland a, IPressureIsland b)
        {
            using (ProfilingHelper.Create("Union of two pressure islands m²", Profiling))
            {
                // A missing side just takes the other island, so a foot seen in only one of the
                // two results still carries over.
                if (a == null) return b;
                if (b == null) return a;
                var comparer = new ValueComparer<CellSample>(cell => cell.Row, cell => cell.Column);
                var union = a.Samples.Union(b.Samples, comparer)
                    .OrderBy(cell => cell.Row).ThenBy(cell => cell.Column).ToList();
                return new PressureIsland(union);
            }
        }

        #endregion

        #region FootIslands
        /// <summary>
        /// Each cell joins the first existing island that has any cell within 4 rows and 4 columns
        /// of it, otherwise it starts a new island. Because cells arrive in row order, each
        /// island's samples stay row-ordered.
        /// </summary>
        private static FootprintIslands GetFootIslands(MotionPlateVersion mpSpecs, List<CellSample> frame)
        {
            using (ProfilingHelper.Create("GetFootIslands", Profiling))
            {
                // An empty frame yields null, which Create treats as "no feet this frame".
                if (frame == null || frame.Count == 0)
                    return null;

                List<IPressureIsland> islands = new List<IPressureIsland>();
                int islandId = 0;
                foreach (var cell in frame)
                {
                    IPressureIsland island = FindNearbyIsland(cell, islands);
                    // This greedy grouping never joins two islands that a later cell happens to
                    // bridge. The centre-distance clustering in MergeIslandsByFootprintConstraints
                    // is the step that gathers such pieces.
                    if (island == null)
                    {
                        island = new PressureIsland { Id = ++islandId };
                        islands.Add(island);
                    }
                    island.Samples.Add(cell);
                }

                islands = MergeIslandsByFootprintConstraints(mpSpecs, islands);

                // One island is assigned to a side by its horizontal position. With two or more,
                // only the two largest are kept and every smaller island is dropped.
                if (islands.Count == 1)
                {
                    int pressurePadColumns = mpSpecs.PressurePad.Columns;
                    IPressureIsland island = islands.First();
                    return FindFootIslandsFromSingleIsland(island, pressurePadColumns);
                }
                else if (islands.Count >= 2)
                {
                    return FindFootIslandsFromMultipleIslands(islands);
                }

                return null;
            }
        }

        /// <summary>
        /// Each cluster collapses into its ResultingIsland, so the list length drops to the number
        /// of clusters.
        /// </summary>
        private static List<IPressureIsland> MergeIslandsByFootprintConstraints(MotionPlateVersion mpSpecs, List<IPressureIsland> islands)
        {
            using (ProfilingHelper.Create("MergeIslandsByFootprintConstraints", Profiling))
            {
                var clusters = MergeFootIslandsToClusters(islands, mpSpecs.PressurePad.CellSpacing);
                islands = clusters.Select(cluster => cluster.ResultingIsland).ToList();
                return islands;
            }
        }

        /// <summary>
        /// Only null checks decide the result: true when the footprint, its PressureData and its
        /// Samples are all non-null.
        /// </summary>
        private static bool IsWithinFootprintConstraints(FootPrint footprint)
        {
            if (footprint == null || footprint.PressureData == null || footprint.PressureData.Samples == null)
                return false;

            return true;
        }

        #endregion

        #region FootPrint
        /// <summary>
        /// Both FootPrint objects always exist, so callers can read Left and Right without null
        /// checks. A foot with no island gets an empty PressureIsland and null statistics and
        /// analysis.
        /// </summary>
        private static FootPrints CreateFootprints(MotionPlateVersion mpSpecs, FootprintIslands footprintIslands)
        {
            using (ProfilingHelper.Create("AccumulatedFootPrintMaker.CreateFootprints()", Profiling))
            {
                var footprints = new FootPrints { Left = new FootPrint(), Right = new FootPrint() };
                if (footprintIslands == null)
                    return footprints;

                var cellBounds = mpSpecs.PressurePad.GetCellBounds(true);

                IPressureIsland leftFoot = footprintIslands.LeftFootIsland;
                IPressureIsland rightFoot = footprintIslands.RightFootIsland;

                if (leftFoot != null)
                {
                    footprints.Left.PressureData = leftFoot;
                    footprints.Left.AccumulatedOutlineIsland = null;
                    // The statistics must be computed first, because the analysis below needs
                    // their centre of pressure.
                    footprints.Left.PressureStats = GetPressureStats(leftFoot.Samples, cellBounds);
                    footprints.Left.Analysis = GetFootPrintAnalysis(
                        mpSpecs.PressurePad, leftFoot, footprints.Left.PressureStats.CenterOfPressure, true, cellBounds);
                }
                else
                {
                    footprints.Left.PressureData = new PressureIsland();
                    footprints.Left.AccumulatedOutlineIsland = null;
                    footprints.Left.PressureStats = null;
                    footprints.Left.Analysis = null;
                }

                if (rightFoot != null)
                {
                    footprints.Right.PressureData = rightFoot;
                    footprints.Right.AccumulatedOutlineIsland = null;
                    footprints.Right.PressureStats = GetPressureStats(rightFoot.Samples, cellBounds);
                    footprints.Right.Analysis = GetFootPrintAnalysis(
                        mpSpecs.PressurePad, rightFoot, footprints.Right.PressureStats.CenterOfPressure, false, cellBounds);
                }
                else
                {
                    footprints.Right.PressureData = new PressureIsland();
                    footprints.Right.AccumulatedOutlineIsland = null;
                    footprints.Right.PressureStats = null;
                    footprints.Right.Analysis = null;
                }

                return footprints;
            }
        }

        /// <summary>
        /// The toe and heel points are the mean positions of a band about 5 cm deep at each end of
        /// the island. The foot centre is their midpoint, and the pressure zones are placed
        /// relative to the heel-to-toe line.
        /// </summary>
        private static FootprintAnalysis GetFootPrintAnalysis(PressurePadVersion ppVersion, IPressureIsland footIsland, SIDistance2D footCop, bool isLeftFootAngle, SIRectangle[,] cellBounds)
        {
            using (ProfilingHelper.Create("AccumulatedFootPrintMaker.GetFootPrintAnalysis()", Profiling))
            {
                if (footIsland == null || footIsland.Samples == null || footIsland.Samples.Count == 0)
                    return null;

                var toeCenter = FindToeAreaCenterPoint(footIsland, ppVersion.CellSpacing, cellBounds);
                var heelCenter = FindHeelAreaCenterPoint(footIsland, ppVersion.CellSpacing, cellBounds);
                var footCenter = (heelCenter + toeCenter)/2.0;

                var footPresssure = FindFootPressure(toeCenter, heelCenter, footCop);
                var footAngle = isLeftFootAngle ? FindLeftFootAngle(toeCenter, heelCenter) : FindRightFootAngle(toeCenter, heelCenter);
                var fpAnalysis = new FootprintAnalysis
                {
                    ToeCenter = toeCenter,
                    HeelCenter = heelCenter,
                    Angle = footAngle,
                    Center = footCenter,
                    FootPressure = footPresssure
                };
                return fpAnalysis;
            }
        }

        /// <summary>
        /// The foot axis runs through footL, 10% of the way from heel to toe, and footW, 50% of the
        /// way. The centre of pressure is then expressed as (lateral distance from that axis in 10
        /// cm steps, position along the axis with footL at 0). It is compared with six grid points:
        /// x in {0, 0.5} and y in {0, 1, 2} for back, middle and front.
        /// </summary>
        private static FootPressure FindFootPressure(SIDistance2D toe, SIDistance2D heel, SIDistance2D cop)
        {
            using (ProfilingHelper.Create("AccumulatedFootPrintMaker.FindFootPressure()", Profiling))
            {
                SIDistance dx = SIDistance.FromCentimeters(10);

                var footL = ToVector(heel + 0.1 * (toe - heel));
                var footW = ToVector(heel + 0.5 * (toe - heel));
                var copV = ToVector(cop);
                var footV = footW - footL;

                var distToC = VectorHelper.GetDistanceOfPointToLine(copV, footL, footW);
                // Dividing by 0.1 m makes one lateral step 10 cm, so the two grid columns at 0 and
                // 0.5 lie on the axis and 5 cm off it.
                var stepsF = distToC/dx.Meters;

                var dist2 = copV - footL;
                var distLW = VectorHelper.Project(dist2, footV);
                // Scaling by footV's length makes one step along the axis equal to the
                // footL-to-footW span, 40% of heel-to-toe. The grid rows at 0, 1 and 2 therefore
                // sit at about 10%, 50% and 90% of the way from heel to toe.
                var stepsL2W = distLW/footV.Length();

                double[,] distrances = new double[3, 3];
                var copT = new Vector2(stepsF, stepsL2W);
                for (int j = 0; j < 3; ++j)
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        var dVec = new Vector2(i/2.0, j/1.0);
                        // Each zone level depends on how far the centre of pressure is from that
                        // zone's grid point. For example, a centre of pressure at (0.25, 1) is
                        // 0.25 from both middle zones, so both read High.
                        distrances[j, i] = Vector2.Distance(dVec, copT);
                    }
                }

                FootPressure pressure = new FootPressure
                {
                    LeftBack = DistributionDistanceToFootPressure(distrances[0, 0]),
                    LeftMiddle = DistributionDistanceToFootPressure(distrances[1, 0]),
                    LeftFront = DistributionDistanceToFootPressure(distrances[2, 0]),
                    RightBack = DistributionDistanceToFootPressure(distrances[0, 1]),
                    RightMiddle = DistributionDistanceToFootPressure(distrances[1, 1]),
                    RightFront = DistributionDistanceToFootPressure(distrances[2, 1])
                };
                return pressure;
            }
        }

        /// <summary>
        /// A distance of exactly 0.7 still reads High, and 1.2 reads Light.
        /// </summary>
        private static FootPressureLevel DistributionDistanceToFootPressure(double distance)
        {
            // The thresholds are grid-unit distances from DistributionDistanceToFootPressure. Up
            // to 0.7 is High, up to 1.0 is Medium, up to 1.5 is Light, and anything beyond is None.
            if (distance <= 0.7)
                return FootPressureLevel.High;
            if (distance <= 1.0)
                return FootPressureLevel.Medium;
            if (distance <= 1.5)
                return FootPressureLevel.Light;
            return FootPressureLevel.None;
        }

        private static Vector2 ToVector(SIDistance2D p)
        {
            Point p1 = p.Meters;
            return new Vector2(p1.X, p1.Y);
        }

        private static SIDistance2D ToSi(Vector2 v)
        {
            return SIDistance2D.FromMeters(v.X, v.Y);
        }

        /// <summary>
        /// A foot must have more than 15 samples, span at least 5 rows from toe row to heel row,
        /// and measure at least 15 cm between the toe and heel end points. Any failure returns
        /// false.
        /// </summary>
        private static bool VerifyFoot(IPressureIsland island, SIRectangle[,] cellBounds)
        {
            if (island == null) throw new ArgumentNullException("island");

            if (island.Samples.Count <= 15)
                return false;

            int upperRow = FindUpperRow(island);
            int lowerRow = FindLowerRow(island);

            SIDistance2D toe = FindToeEndPoint(island, cellBounds);
            SIDistance2D heel = FindHeelEndPoint(island, cellBounds);
            SIDistance length = SIDistance2D.GetDistance(toe, heel);

            // The first sample's row must not exceed the last's. This holds only while Samples
            // stay sorted by row, so a reversed order is reported as an error rather than silently
            // measured.
            if (upperRow > lowerRow)
                throw new Exception("upperRow > lowerRow, indicates wrong coordinate system in FootPrintMaker. Assumes front row to be row=0 and increasing index towards the back rows.");

            if (lowerRow - upperRow < 5)
                return false;

            if (length.Centimeters < 15)
                return false;

            return true;
        }

        /// <summary>
        /// The toe end point is the mean position of every cell in the island's first row.
        /// </summary>
        private static SIDistance2D FindToeEndPoint(IPressureIsland island, SIRectangle[,] cellBounds)
        {
            int upperRow = FindUpperRow(island);

            var toeCells = island.Samples
                .Where(cell => cell.Row == upperRow)
                .ToList();

            return PressureDataUtils.GetMeanPosition(toeCells, cellBounds);
        }

        private static SIDistance2D FindToeAreaCenterPoint(IPressureIsland island, SIDistance2D cellSpacing, SIRectangle[,] cellBounds)
        {
            // The band depth is 5 cm rounded to whole rows. For example, a 0.5 cm row spacing
            // gives 10, so the band covers rows upperRow to upperRow+10, which is 11 rows
            // including both ends.
            var pressurePaddRows = Convert.ToInt32(0.05 / cellSpacing.Y.Meters); // 5cm;

            int toeAreaUpperRow = FindUpperRow(island);
            int toeAreaLowerRow = toeAreaUpperRow + pressurePaddRows;
            var toeArea = island.Samples
                .Where(cell => toeAreaUpperRow <= cell.Row && cell.Row <= toeAreaLowerRow)
                .ToList();

            return PressureDataUtils.GetMeanPosition(toeArea, cellBounds);
        }

        /// <summary>
        /// This mirrors FindToeAreaCenterPoint, counting the band upward from the last row.
        /// </summary>
        private static SIDistance2D FindHeelAreaCenterPoint(IPressureIsland island, SIDistance2D cellSpacing, SIRectangle[,] cellBounds)
        {
            var pressurePaddRows = Convert.ToInt32(0.05 / cellSpacing.Y.Meters); // 5cm;

            int heelAreaLowerRow = FindLowerRow(island);
            int heelAreaUpperRow = heelAreaLowerRow - pressurePaddRows;
            var heelArea = island.Samples
                .Where(cell => heelAreaUpperRow <= cell.Row && cell.Row <= heelAreaLowerRow)
                .ToList();

            return PressureDataUtils.GetMeanPosition(heelArea, cellBounds);
        }

        private static SIDistance2D FindHeelEndPoint(IPressureIsland island, SIRectangle[,] cellBounds)
        {
            int lowerRow = FindLowerRow(island);

            var heelCells = island.Samples
                .Where(cell => cell.Row == lowerRow)
                .ToList();

            return PressureDataUtils.GetMeanPosition(heelCells, cellBounds);
        }

        /// <summary>
        /// This is the smallest row only because Samples are kept in row order. An empty island
        /// throws here.
        /// </summary>
        private static int FindUpperRow(IPressureIsland island)
        {
            if (island == null || island.Samples.Count == 0)
                throw new ArgumentException("null or empty island");

            return island.Samples.First().Row;
        }

        /// <summary>
        /// This is the largest row only while Samples stay row-ordered.
        /// </summary>
        private static int FindLowerRow(IPressureIsland island)
        {
            if (island == null || island.Samples.Count == 0)
                throw new ArgumentException("null or empty island");

            return island.Samples.Last().Row;
        }

        // Assumes vector directions: x=front->rear, y=left->right
        private static double FindRightFootAngle(SIDistance2D toeCenter, SIDistance2D heelCenter)
        {
            // The right foot uses the mirrored sign, so a straight left foot at 90 degrees
            // corresponds to a straight right foot at -90.
            return -1.0 * FindLeftFootAngle(toeCenter, heelCenter);
        }

        // Assumes vector directions: x=front->rear, y=left->right
        private static double FindLeftFootAngle(SIDistance2D toeCenter, SIDistance2D heelCenter)
        {
            // The axes are swapped on purpose so the angle is measured from the left-to-right
            // direction. For example, with the toe 1 cm in front of the heel, y is -0.01 and x is
            // 0, so Atan2 gives -90 degrees, negated to 90. If the toe is also 1 cm further right,
            // Atan2(-0.01, 0.01) gives -45, returned as 45.
            double y = (toeCenter.X - heelCenter.X).Meters;
            double x = (toeCenter.Y - heelCenter.Y).Meters;
            var angle = ToDegrees(Math.Atan2(y, x));
            return -1.0 * angle;
        }

        private static double ToDegrees(double radians)
        {
            return (radians) * (180.0 / System.Math.PI);
        }
        
        /// <summary>
        /// The larger island goes to the right foot whenever its right bound reaches or passes the
        /// other island's left bound. Islands that overlap sideways therefore still make the larger
        /// one the right foot.
        /// </summary>
        private static FootprintIslands FindFootIslandsFromMultipleIslands(List<IPressureIsland> filteredIslands)
        {
            var twoLargest = GetTwoLargestIslands(filteredIslands);
            IPressureIsland island1 = twoLargest[0];
            IPressureIsland island2 = twoLargest[1];

            Rectangle bounds1 = PressureDataUtils.GetRowColBounds(island1.Samples);
            Rectangle bounds2 = PressureDataUtils.GetRowColBounds(island2.Samples);

            if (bounds1.Right >= bounds2.Left)
                return new FootprintIslands(accRightFootIsland: island1, accLeftFootIsland: island2);

            return new FootprintIslands(accLeftFootIsland: island1, accRightFootIsland: island2);
        }

        private static FootprintIslands FindFootIslandsFromSingleIsland(IPressureIsland island, int pressurePadColumns)
        {
            if (island == null) return null;
            Rectangle bounds = PressureDataUtils.GetRowColBounds(island.Samples);
            // Integer division sets the split point. For example, a 64-column pad splits at 32,
            // and an island with Left 30 and Width 10 has centre 35, so it is taken as the right
            // foot. An island centred exactly on the split point also goes right.
            int islandCenter = bounds.Left + bounds.Width / 2;
            int padCenterX = pressurePadColumns / 2;

            if (islandCenter >= padCenterX)
                return new FootprintIslands(accLeftFootIsland: null, accRightFootIsland: island);

            return new FootprintIslands(accLeftFootIsland: island, accRightFootIsland: null);
        }

        /// <summary>
        /// At least two islands are needed or the indexing throws. OrderByDescending is stable, so
        /// among equally sized islands the one created earlier wins.
        /// </summary>
        private static IPressureIsland[] GetTwoLargestIslands(IEnumerable<IPressureIsland> islands)
        {
            var sorted = islands.OrderByDescending(island => island.Samples.Count).ToList();
            return new IPressureIsland[] { sorted[0], sorted[1] };
        }

        /// <summary>
        /// This builds the connected groups of the neighbour graph: each island not yet placed
        /// starts a cluster numbered from 1. Everything reachable from it through neighbour links
        /// is pulled into that cluster.
        /// </summary>
        private static IEnumerable<PressureIslandCluster> MergeFootIslandsToClusters(IList<IPressureIsland> islands, SIDistance2D cellSpacing)
        {
            using (ProfilingHelper.Create("AccumulatedFootPrintMaker.MergeFootIslandsToClusters()", Profiling))
            {
                if (islands == null)
                    throw new ArgumentNullException("islands");
                // An empty list is rejected here. GetFootIslands only reaches this with a
                // non-empty frame, so it always has at least one island.
                if (islands.Count == 0)
                    throw new ArgumentException("No islands in list.");

                var mergedIslands = new List<IPressureIsland>();
                var clusters = new List<PressureIslandCluster>();
                var islandToNeighbors = GetNearbyIslands(islands, cellSpacing);
                using (ProfilingHelper.Create("Create clusters", Profiling))
                {
                    int clusterId = 0;
                    foreach (var island in islands)
                    {
                        if (mergedIslands.Contains(island))
                            continue;
                        var cluster = new PressureIslandCluster(++clusterId);
                        cluster.Add(island);
                        clusters.Add(cluster);

                        mergedIslands.Add(island);
                        RecursiveAddNeighborIslandsToCluster(cluster, island, mergedIslands, islandToNeighbors);
                    }
                }

                return clusters;
            }
        }

        private static void RecursiveAddNeighborIslandsToCluster(PressureIslandCluster cluster, IPressureIsland island,
            List<IPressureIsland> mergedIslands, Dictionary<IPressureIsland, List<IPressureIsland>> islandToNeighbors)
        {
            // Islands with no neighbours have no dictionary entry and stay as single-island
            // clusters.
            if (!islandToNeighbors.ContainsKey(island))
                return;

            foreach (var neighbor in islandToNeighbors[island])
            {
                // The shared mergedIslands list stops the recursion from revisiting islands,
                // including repeats within a neighbour list.
                if (mergedIslands.Contains(neighbor))
                    continue;
                mergedIslands.Add(neighbor);
                cluster.Add(neighbor);
                RecursiveAddNeighborIslandsToCluster(cluster, neighbor, mergedIslands, islandToNeighbors);
            }
        }

        /// <summary>
        /// Two islands are neighbours when their centre cells differ by at most about 10 cm across
        /// and 40 cm lengthwise, converted to cell counts. For example, a 1 cm spacing gives
        /// colDist 10 and rowDist 40.
        /// </summary>
        private static Dictionary<IPressureIsland, List<IPressureIsland>> GetNearbyIslands(IEnumerable<IPressureIsland> islands, SIDistance2D cellSpacing)
        {
            using (ProfilingHelper.Create("AccumulatedFootPrintMaker.GetNearbyIslands()", Profiling))
            {
                var distance = SIDistance2D.FromCentimeters(10, 40);
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, rather than truncating.
                int colDist = Convert.ToInt32(distance.Meters.X/cellSpacing.Meters.X);
                int rowDist = Convert.ToInt32(distance.Meters.Y/cellSpacing.Meters.Y);

                var result = new Dictionary<IPressureIsland, List<IPressureIsland>>();

                foreach (var island in islands)
                {
                    var center1 = PressureDataUtils.GetCenterRowCol(island.Samples);

                    // Each pair is visited from both sides, so every matching pair adds each
                    // island to the other's list twice.
                    foreach (var otherIsland in islands)
                    {
                        if (island == otherIsland)
                            continue;

                        var center2 = PressureDataUtils.GetCenterRowCol(otherIsland.Samples);

                        int deltaRow = Math.Abs(center1.Row - center2.Row);
                        int deltaCol = Math.Abs(center1.Column - center2.Column);

                        // If distance is below threshold => merge
                        if (deltaCol <= colDist && deltaRow <= rowDist)
                        {
                            List<IPressureIsland> neighbours;
                            if (!result.TryGetValue(island, out neighbours))
                                neighbours = result[island] = new List<IPressureIsland>();
                            List<IPressureIsland> otherNeighbours;
                            if (!result.TryGetValue(otherIsland, out otherNeighbours))
                                otherNeighbours = result[otherIsland] = new List<IPressureIsland>();
                            neighbours.Add(otherIsland);
                            otherNeighbours.Add(island);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The first matching island in creation order wins, even if the cell is also near later
        /// islands.
        /// </summary>
        private static IPressureIsland FindNearbyIsland(CellSample cell, IEnumerable<IPressureIsland> groups)
        {
            return groups.FirstOrDefault(group => SampleIsNearGroup(cell, group));
        }

        /// <summary>
        /// Nearness is a square window. For example, a cell at row 10, column 10 is near an island
        /// cell at row 14, column 6, but not one at row 15, column 10.
        /// </summary>
        private static bool SampleIsNearGroup(CellSample cell, IPressureIsland island)
        {
            return island.Samples.Any(
                islandCell =>
                {
                    int deltaCol = Math.Abs(islandCell.Column - cell.Column);
                    int deltaRow = Math.Abs(islandCell.Row - cell.Row);
                    return deltaCol <= 4 && deltaRow <= 4;
                });
        }

        /// <summary>
        /// A null list is logged and gives all-zero statistics with a zero centre of pressure.
        /// Otherwise the sum, max, min, mean, median, 90th and 10th percentiles of the cell values
        /// are combined with the centre of pressure computed from the cell bounds.
        /// </summary>
        private static PressureStats GetPressureStats(IList<CellSample> samples, SIRectangle[,] cellBounds)
        {
            if (samples == null)
            {
                Log.Model.Error("AccumulatedFootPrintMaker.GetPressureStats(): samples was null");
                return new PressureStats(SIDistance2D.Zero, 0, 0, 0, 0, 0, 0, 0);
            }

            var stats = new DescriptiveStatistics(samples.Select<CellSample, double>(s => s.Value));
            stats.Analyze();
            var r = stats.Result;
            var cop = PressureDataUtils.GetCenterOfPressure(samples, cellBounds);
            return new PressureStats(cop, r.Sum, r.Max, r.Min, r.Mean, r.Median, r.Percentile(90), r.Percentile(10));
        }
        #endregion
    }
}
