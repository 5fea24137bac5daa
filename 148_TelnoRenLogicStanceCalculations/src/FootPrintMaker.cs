/*
 * Turns one pressure-pad frame into a stance. Cells at or above the configured threshold are
 * grouped into islands, nearby islands are merged into clusters, and clusters that fail a
 * foot-shape test are dropped. When exactly two clusters remain, the one with the smaller center X
 * becomes the left foot. Each foot gets toe and heel centers from the rows within 5 cm of its
 * first and last rows, a center halfway between them, a heel-to-toe angle and a six-zone pressure
 * grading. Row lookups rely on each island's Samples being in row-major scan order.
 */
namespace TelnoRen.Logic.StanceCalculations {
    using TelnoRen.Collect.HardwareVersions;
    using TelnoRen.Collect.Interfaces;
    using TelnoRen.Collect.Interfaces.Structures;
    using TelnoRen.Common;
    using TelnoRen.Common.Units;
    using TelnoRen.Model.Interfaces;
    using TelnoRen.Model.ProgramSettings;
    using TelnoRen.Model.StanceData;
    using TelnoRen.Services.Logging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    public static class FootPrintMaker {
        /// <summary>
        /// Copies the raw frame into a grid of GridPointSample cells, each carrying the bounds the
        /// plate version's pressure pad reports for its row and column, then runs the grid
        /// overload. Any exception from the whole pipeline, including the argument checks in the
        /// helpers below, is logged and turned into a null result, so callers must handle null
        /// apart from a stanceless StanceInfo.
        /// </summary>
        public static IStanceInfo Create(IPressureSample sample, MotionPlateVersion mpSpecs) {
            try {
                var rows = sample.Rows;
                var columns = sample.Columns;
                var grid = new PressureGridSample(rows, columns);
                for (var row = 0; row < rows; ++row) {
                    for (var col = 0; col < columns; ++col) {
                        var value = sample.Data[row, col];
                        var bounds = mpSpecs.PressurePad.GetCellBounds(row, col);
                        grid.Samples[row, col] = new GridPointSample(bounds, row, col, value);
                    }
                }
                return Create(mpSpecs, grid, sample);
            } catch (Exception e) {
                Log.Error("Unexpected error creating foot print: " + e);
                return null;
            }
        }

        /// <summary>
        /// Unlike the overload above, this one has no catch, so helper exceptions reach the caller.
        /// A null grid yields no islands and therefore a stanceless result.
        /// </summary>
        public static IStanceInfo Create(MotionPlateVersion mpSpecs, PressureGridSample grid, IPressureSample sample) {
            var islands = GetPressureIslands(grid);
            // Two islands is the minimum for two feet; this check also keeps
            // FindLeftAndRightFootIslands from throwing on an empty list.
            if (islands.Count < 2) {
                return GetStancelessSample(sample);
            }

            PressureIslandCluster leftFootIslands, rightFootIslands;
            FindLeftAndRightFootIslands(mpSpecs, islands, out leftFootIslands, out rightFootIslands);
            // Both stay null whenever filtering leaves other than exactly two clusters.
            if (null == leftFootIslands || null == rightFootIslands) {
                return GetStancelessSample(sample);
            }
            
            // From here on only each cluster's ResultingIsland is used; member islands matter only
            // for merging and for the cluster center.
            var leftFootIsland = leftFootIslands.ResultingIsland;
            var rightFootIsland = rightFootIslands.ResultingIsland;
            return GetStanceFromIslands(mpSpecs, leftFootIsland, rightFootIsland, sample, grid);
        }
        
        private static IStanceInfo GetStancelessSample(IPressureSample sample) {
            return new StanceInfo(null, null, sample);
        }

        private static IStanceInfo GetStanceFromIslands(MotionPlateVersion mpSpecs, PressureIsland leftFootIsland, PressureIsland rightFootIsland, IPressureSample pressureDataSample, PressureGridSample grid) {
            var leftFootData = new FootprintUnderlyingData { PressureData = leftFootIsland };
            var rightFootData = new FootprintUnderlyingData { PressureData = rightFootIsland };
            // Toe and heel centers come from rows within 5 cm of the island's front and back rows;
            // the spacing's Y component turns that distance into a row count.
            leftFootData.ToeCenter = FindToeAreaCenterPoint(leftFootIsland, mpSpecs.PressurePad.CellSpacing);
            leftFootData.HeelCenter = FindHeelAreaCenterPoint(leftFootIsland, mpSpecs.PressurePad.CellSpacing);
            rightFootData.ToeCenter = FindToeAreaCenterPoint(rightFootIsland, mpSpecs.PressurePad.CellSpacing);
            rightFootData.HeelCenter = FindHeelAreaCenterPoint(rightFootIsland, mpSpecs.PressurePad.CellSpacing);
            FootPrint leftFoot, rightFoot;
            CreateLeftAndRightFootprints(leftFootData, rightFootData, leftFootIsland, rightFootIsland, out leftFoot, out rightFoot);

            return new StanceInfo(leftFoot, rightFoot, pressureDataSample);
        }

        private static void CreateLeftAndRightFootprints(
            FootprintUnderlyingData leftFootData, 
            FootprintUnderlyingData rightFootData, 
            PressureIsland leftFootIsland, 
            PressureIsland rightFootIsland, 
            out FootPrint leftFoot, out FootPrint rightFoot) {
            // Each island's bounding rows and columns define the zones FindFootPressure splits its
            // pressure into.
            var leftFootPressure = FindFootPressure(leftFootIsland, FindUpperRow(leftFootIsland), FindLowerRow(leftFootIsland), FindLeftMostCol(leftFootIsland), FindRightMostCol(leftFootIsland));
            var rightFootPressure = FindFootPressure(rightFootIsland, FindUpperRow(rightFootIsland), FindLowerRow(rightFootIsland), FindLeftMostCol(rightFootIsland), FindRightMostCol(rightFootIsland));
            // The foot center is the midpoint of the heel and toe area centers, not the centroid
            // of all cells.
            var leftFootCenter = (leftFootData.HeelCenter + leftFootData.ToeCenter) / 2;
            var rightFootCenter = (rightFootData.HeelCenter + rightFootData.ToeCenter) / 2;

            // The right-foot angle is the left-foot formula negated, so mirror-image feet, whose
            // dX differs only in sign, get equal angles.
            leftFoot = new FootPrint {
                Angle = FindLeftFootAngle(leftFootData.ToeCenter, leftFootData.HeelCenter),
                Center = leftFootCenter,
                FootPressure = leftFootPressure,
                Data = leftFootData
            };
            rightFoot = new FootPrint {
                Angle = FindRightFootAngle(rightFootData.ToeCenter, rightFootData.HeelCenter),
                Center = rightFootCenter,
                FootPressure = rightFootPressure,
                Data = rightFootData
            };
        }

        /// <summary>
        /// Builds a closed outline per island as line segments in millimeters: the top-right corner
        /// of the first row, down the right side row by row, the bottom-left corner of the last
        /// row, then back up the left side. Row spans come from GetMinMaxColumnsPerRow and cell
        /// corners from the grid, so the grid must be the one the islands were built from. A
        /// failure on any island discards all outlines built so far and returns null.
        /// </summary>
        private static List<IslandOutline> GetOutlineOfIslands(IEnumerable<PressureIsland> pressureIslands, PressureGridSample grid) {
            var islandOultines = new List<IslandOutline>();
            foreach (var island in pressureIslands) {
                var rowToColMinMax = GetMinMaxColumnsPerRow(island);
                try
                {
                    // Dictionary key order is not defined, so rows are copied out and sorted
                    // before the edges are walked from top to bottom.
                    var sortedRows = new int[rowToColMinMax.Keys.Count];
                    rowToColMinMax.Keys.CopyTo(sortedRows, 0);
                    Array.Sort(sortedRows);
                    VerifyContinuousRows(sortedRows);

                    var outlineSegments = new List<PathSegment>();
                    // The order of these four calls matters: each edge continues from the point
                    // where the previous one ended.
                    AddIslandTopEdge(sortedRows, rowToColMinMax, grid, outlineSegments);
                    AddIslandRightEdge(sortedRows, rowToColMinMax, grid, outlineSegments);
                    AddIslandBottomEdge(sortedRows, rowToColMinMax, grid, outlineSegments);
                    AddIslandLeftEdge(sortedRows, rowToColMinMax, grid, outlineSegments);

                    islandOultines.Add(new IslandOutline(outlineSegments));
                } catch (Exception e) {
                    Log.Debug("Could not create outline of foot print. " + e);
                    return null;
                }
            }
            return islandOultines;
        }

        /// <summary>
        /// Rejects null or empty islands up front, since Max over an empty sequence of int would
        /// throw with a less telling message.
        /// </summary>
        private static int FindRightMostCol(PressureIsland island) {
            if (null == island) { throw new ArgumentNullException("island"); }
            if (island.Samples.Count == 0) { throw new ArgumentException("island was empty"); }
            return island.Samples.Max(cell => cell.Column);
        }

        private static int FindLeftMostCol(PressureIsland island)
        {
            if (null == island) { throw new ArgumentNullException("island"); }
            if (island.Samples.Count == 0) { throw new ArgumentException("island was empty"); }
            return island.Samples.Min(cell => cell.Column);
        }

        /// <summary>
        /// Foot-shape test for each merged cluster: it needs more than 15 cells, a span of at least
        /// 5 rows, a heel-to-toe length of at least 10 cm, an average width of at least 2.5 cm and
        /// a length-to-width ratio of at least 1.5. Example: a length of 0.24 m and an average
        /// width of 0.09 m give a ratio near 2.7 and pass; a 0.12 m by 0.10 m blob gives 1.2 and
        /// fails.
        /// </summary>
        private static bool VerifyFoot(PressureIsland island, SIDistance2D cellSpacing) {
            if (null == island) { throw new ArgumentNullException("island"); }
            if (island.Samples.Count <= 15) { return false; }
            var upperRow = FindUpperRow(island);
            var lowerRow = FindLowerRow(island);
            var toeEndpoint = FindToeEndPoint(island);
            var heelEndpoint = FindHeelEndPoint(island);
            var footLength = SIDistance2D.GetDistance(toeEndpoint, heelEndpoint);
            // Rows come from the first and last samples, so this fires only if the island's
            // samples are not in ascending row order.
            if (upperRow > lowerRow)
                throw new Exception("upperRow > lowerRow, indicates wrong coordinate system in FootPrintMaker. Assumes front row to be row=0 and increasing index towards the back rows.");
            if ((lowerRow - upperRow) < 5) { return false; }
            // When upperRow is the island's smallest row, upperRow - 2 and lowerRow + 2 hold no
            // samples, and FindWidth falls back to the nearest row with samples, so toe and heel
            // widths are measured on the end rows themselves.
            var toeAreaWidth = FindWidth(upperRow - 2, island);
            // The midpoint row rounds half to even: rows 3 and 8 give 5.5, which becomes 6, while
            // rows 2 and 7 give 4.5, which becomes 4.
            var midAreaWidth = FindWidth(Convert.ToInt32((upperRow + lowerRow) / 2f), island);
            var heelAreaWidth = FindWidth(lowerRow + 2, island);
            var averageFootWidth = (toeAreaWidth + midAreaWidth + heelAreaWidth) / 3;
            var ratio = footLength.Meters / averageFootWidth.Meters;
            if ((footLength.Centimeters < 10) || (averageFootWidth.Centimeters < 2.5) || (ratio < 1.5)) { return false; }
            return true;
        }



        /// <summary>
        /// Averages the cells of the island's first row; VerifyFoot uses this as the toe end when
        /// it measures foot length.
        /// </summary>
        private static SIDistance2D FindToeEndPoint(PressureIsland island) {
            var upperRow = FindUpperRow(island);
            var toeLineCells = island.Samples.Where(cell => cell.Row == upperRow).ToList();
            return GetAveragePosition(toeLineCells);
        }

        private static SIDistance2D FindToeAreaCenterPoint(PressureIsland island, SIDistance2D cellSpacing) {
            // Row count spanning 5 cm: with 0.01 m spacing it is 5, so the toe area covers rows
            // upperRow to upperRow + 5, six rows inclusive. A zero Y spacing makes the quotient
            // infinite, and Convert.ToInt32 then throws an OverflowException.
            var cellsForwardRow = Convert.ToInt32(0.05 / cellSpacing.Y.Meters);
            var toeAreaUpperRow = FindUpperRow(island);
            var toeAreaLowerRow = toeAreaUpperRow + cellsForwardRow;
            // The range always contains the first sample's row, so the list is never empty for a
            // non-empty island.
            var toeAreaCells = island.Samples.Where(cell => (toeAreaUpperRow <= cell.Row) && (cell.Row <= toeAreaLowerRow)).ToList();
            return GetAveragePosition(toeAreaCells);
        }

        private static SIDistance2D FindHeelAreaCenterPoint(PressureIsland island, SIDistance2D cellSpacing) {
            var cellsForwardRow = Convert.ToInt32(0.05 / cellSpacing.Y.Meters);
            var heelAreaLowerRow = FindLowerRow(island);
            // Mirrors the toe area: rows from lowerRow minus the 5 cm row count through lowerRow.
            var heelAreaUpperRow = heelAreaLowerRow - cellsForwardRow;
            var toeAreaCells = island.Samples.Where(cell => (heelAreaUpperRow <= cell.Row) && (cell.Row <= heelAreaLowerRow)).ToList();
            return GetAveragePosition(toeAreaCells);
        }

        private static SIDistance2D FindHeelEndPoint(PressureIsland island) {
            var lowerRow = FindLowerRow(island);
            var heelLineCells = island.Samples.Where(cell => cell.Row == lowerRow).ToList();
            return GetAveragePosition(heelLineCells);
        }

        /// <summary>
        /// Unweighted mean of cell positions, so pressure values do not shift the point; the
        /// callers in this class always pass at least one cell.
        /// </summary>
        private static SIDistance2D GetAveragePosition(List<GridPointSample> cells) {
            var point = new SIDistance2D();
            foreach (var cell in cells) {
                point += cell.Position;
            }
            point /= cells.Count;
            return point;
        }

        /// <summary>
        /// Measures from the leftmost cell's left edge to the rightmost cell's right edge within
        /// one row, so gaps count: with abutting cells, cells in columns 3 and 7 span five cell
        /// widths.
        /// </summary>
        private static SIDistance FindWidth(int row, PressureIsland island) {
            if (null == island) { throw new ArgumentNullException("island"); }
            if (island.Samples.Count == 0) { throw new Exception("No cells in island."); }
            // The lambda reads rowCopy, not the row parameter that may be reassigned just below.
            var rowCopy = row;
            if (!island.Samples.Any(s => (s.Row == rowCopy))) { // no samples in row?
                row = GetNearestRowWithSamples(row, island); // this will then get a bit wider than the desired row, margin of error should be small..
            }
            var minX = SIDistance.Max;
            var maxX = SIDistance.Min;
            foreach (var sample in island.Samples) {
                var s = sample;
                if (s.Row != row) {
                    continue;
                }
                if (s.Bounds.TopLeft.X < minX) { // pick min/max in linear order regardless of returned order of samples
                    minX = s.Bounds.TopLeft.X;
                }
                if (s.Bounds.TopRight.X > maxX) {
                    maxX = s.Bounds.TopRight.X;
                }
            }
            // Sentinels left untouched mean that no cell matched the row.
            if (minX == SIDistance.Max || maxX == SIDistance.Min) {
                throw new Exception("Width of row could not be determined.");
            }
            return maxX - minX;
        }

        /// <summary>
        /// Linear scan for the sample row closest to the requested one. On ties the row seen first
        /// wins, so the result depends on sample order. Example: asking for row 2 when the island
        /// spans rows 4 to 20 returns 4.
        /// </summary>
        private static int GetNearestRowWithSamples(int row, PressureIsland island) {
            if (null == island) { throw new ArgumentNullException("island"); }
            if (null == island.Samples) { throw new ArgumentException("island.Samples was null"); }
            if (island.Samples.Count == 0) { throw new ArgumentException("island.Samples was empty"); }
            var closestRow = island.Samples.First().Row;
            foreach (var cell in island.Samples) {
                var closestDist = Math.Abs(closestRow - row);
                var cellDist = Math.Abs(cell.Row - row);
                if (cellDist < closestDist) {
                    closestRow = cell.Row;
                }
            }
            if (closestRow == int.MaxValue) {
                throw new Exception("Finding a nearby row with samples failed? Algorithm bug.");
            }
            return closestRow;
        }


        /// <summary>
        /// Splits the island's bounding box into three row bands and two column halves, then grades
        /// each zone's share of the island total. Middle-column cells count toward both halves, and
        /// off-middle cells on a band boundary row count toward both adjacent bands, so the six
        /// percentages can add up to more than 100. A null island returns an all-default
        /// FootPressure.
        /// </summary>
        private static FootPressure FindFootPressure(PressureIsland island, int minRow, int maxRow, int minColumn, int maxColumn) {
            var fp = new FootPressure();
            if (null == island) { return fp; }
            // hTwoThird lies one third of the span below minRow and hOneThird two thirds, both by
            // integer division. Example: rows 10 to 25 give a span of 15, so hTwoThird is 15 and
            // hOneThird is 20.
            var hOneThird = ((maxRow - minRow) / 3) * 2 + minRow;
            var hTwoThird = (maxRow - minRow) / 3 + minRow;
            float totalSum = 0;
            float topLeft = 0;
            float topRight = 0;
            float middleLeft = 0;
            float middleRight = 0;
            float bottomLeft = 0;
            float bottomRight = 0;
            // Example: columns 4 to 9 give middleCol 6; columns 4 and 5 are left and 7 to 9 are
            // right.
            var middleCol = (maxColumn + minColumn) / 2;

            foreach (var sample in island.Samples) {
                totalSum += sample.Value;
                // With rows 10 to 25, a middle-column cell in rows 10 to 14 is top, in rows 15 to
                // 19 middle and from 20 on bottom, and it is added to both sides.
                if (sample.Column == middleCol) {
                    if (sample.Row < hTwoThird) {
                        topLeft += sample.Value;
                        topRight += sample.Value;
                    } else if (sample.Row < hOneThird) {
                        middleLeft += sample.Value;
                        middleRight += sample.Value;
                    } else {
                        bottomLeft += sample.Value;
                        bottomRight += sample.Value;
                    }
                } else if (sample.Column < middleCol) {
                    // Off the middle column, row 15 in that example counts as top and middle, row
                    // 20 as middle and bottom, and rows 16 to 19 as middle only.
                    if (sample.Row == hTwoThird) {
                        topLeft += sample.Value;
                        middleLeft += sample.Value;
                    } else if (sample.Row == hOneThird) {
                        middleLeft += sample.Value;
                        bottomLeft += sample.Value;
                    } else if (sample.Row < hTwoThird) {
                        topLeft += sample.Value;
                    } else if (sample.Row < hOneThird) {
                        middleLeft += sample.Value;
                    } else {
                        bottomLeft += sample.Value;
                    }
                } else { // right column
                    if (sample.Row == hTwoThird) {
                        topRight += sample.Value;
                        middleRight += sample.Value;
                    } else if (sample.Row == hOneThird) {
                        middleRight += sample.Value;
                        bottomRight += sample.Value;
                    } else if (sample.Row < hTwoThird) {
                        topRight += sample.Value;
                    } else if (sample.Row < hOneThird) {
                        middleRight += sample.Value;
                    } else {
                        bottomRight += sample.Value;
                    }
                }
            }
            // Example: a zone holding 300 of a 1500 total gives 20 percent, which grades as
            // Medium.
            var tetheredTL = (float)((topLeft / totalSum) * 100);
            var tetheredTR = (float)((topRight / totalSum) * 100);
            var tetheredML = (float)((middleLeft / totalSum) * 100);
            var tetheredMR = (float)((middleRight / totalSum) * 100);
            var tetheredBL = (float)((bottomLeft / totalSum) * 100);
            var tetheredBR = (float)((bottomRight / totalSum) * 100);
            fp.LeftFront = CalculateFootPressure(tetheredTL);
            fp.RightFront = CalculateFootPressure(tetheredTR);
            fp.LeftMiddle = CalculateFootPressure(tetheredML);
            fp.RightMiddle = CalculateFootPressure(tetheredMR);
            fp.LeftBack = CalculateFootPressure(tetheredBL);
            fp.RightBack = CalculateFootPressure(tetheredBR);
            return fp;
        }

        /// <summary>
        /// Grades a percentage: below 5 None, below 20 Light, below 50 Medium, otherwise Heavy. A
        /// NaN input, as from a zero total, fails every test and grades as Heavy.
        /// </summary>
        private static FootPressureLevel CalculateFootPressure(float lf) {
            if (lf < 5) { return FootPressureLevel.None; }
            if (lf < 20) { return FootPressureLevel.Light; }
            if (lf < 50) { return FootPressureLevel.Medium; }
            return FootPressureLevel.Heavy;
        }

        /// <summary>
        /// The first sample's row is the front row; it is the smallest row because
        /// GetPressureIslands appends samples in row-major scan order.
        /// </summary>
        private static int FindUpperRow(PressureIsland island) {
            if (island == null || island.Samples.Count == 0)
                throw new ArgumentException("null or empty island");
            return island.Samples[0].Row;
        }

        /// <summary>
        /// Under the same ordering, the last sample's row is the back row.
        /// </summary>
        private static int FindLowerRow(PressureIsland island) {
            if (island == null || island.Samples.Count == 0)
                throw new ArgumentException("null or empty island");
            return island.Samples[island.Samples.Count - 1].Row;
        }

        
        private static double FindRightFootAngle(SIDistance2D toeCenter, SIDistance2D heelCenter) {
            return -FindLeftFootAngle(toeCenter, heelCenter);
        }

        /// <summary>
        /// Atan2(dX, dY) measures the heel-to-toe vector's angle from the Y axis toward the X axis.
        /// Example: dX 0.02 m and dY 0.02 m give 45 degrees, returned as -45; the right-foot
        /// variant returns +45.
        /// </summary>
        private static double FindLeftFootAngle(SIDistance2D toeCenter, SIDistance2D heelCenter) {
            var dX = ( toeCenter.X - heelCenter.X ).Meters;
            var dY = ( toeCenter.Y - heelCenter.Y ).Meters;
            var angleInRadians = Math.Atan2( dX, dY );
            var angleInDegrees = ToDegrees( angleInRadians );
            // We have to negate value here because in the case 'dX' and 'dY' sing as follows 
            // ["Dx" is negative value, "Dy" is positive value]
            // we must to have positive angle, but we get negative. And vice versa.
            return -angleInDegrees;
        }

        private static double ToDegrees( double radians ) {
            return radians * (180 / Math.PI);
        }
        
        /// <summary>
        /// Looks at all islands and finds two islands that could potentially be a foot. Discards all other islands.
        /// </summary>
        private static void FindLeftAndRightFootIslands(MotionPlateVersion mpSpecs, List<PressureIsland> islands, out PressureIslandCluster left, out PressureIslandCluster right) {
            if (null == islands) { throw new ArgumentNullException("islands"); }
            if (0 == islands.Count) { throw new ArgumentException("No islands in list."); }
            left = null;
            right = null;
            // Islands are merged before the shape test, so small fragments are judged as part of
            // their cluster rather than on their own.
            var clusters = MergeFootIslands(islands);
            clusters = FilterInvalidFootIslandClusters(mpSpecs, clusters);
            // With exactly two clusters, the first sets both left and right because it beats both
            // sentinels, and the second replaces whichever side its center X lies on. If both
            // centers share the same X, left and right end up as the same cluster.
            if (clusters.Count != 2) { return; }
            var minX = SIDistance.Max;
            var maxX = SIDistance.Min;
            foreach (var island in clusters) {
                var center = FindCenter(island);
                if (center.X < minX) {
                    left = island;
                    minX = center.X;
                }
                if (center.X > maxX) {
                    right = island;
                    maxX = center.X;
                }
            }
        }

        private static List<PressureIslandCluster> FilterInvalidFootIslandClusters(MotionPlateVersion mpSpecs, IEnumerable<PressureIslandCluster> islandsClusters) {
            var result = islandsClusters.Where(i => VerifyFoot(i.ResultingIsland, mpSpecs.PressurePad.CellSpacing));
            return result.ToList();
        }

        /// <summary>
        /// Unweighted mean of member island centers divided by cluster.Count, so a small fragment
        /// moves the center as much as a large island does.
        /// </summary>
        private static SIDistance2D FindCenter(PressureIslandCluster cluster)
        {
            var center = new SIDistance2D();
            foreach (var island in cluster.Islands)
            {
                center += island.GetCenter();
            }
            center /= cluster.Count;
            return center;
        }

        /// <summary>
        /// Groups islands into connected components of the neighbor graph from GetNearbyIslands, so
        /// neighbors of neighbors join one cluster even when they lie far apart. Each island lands
        /// in exactly one cluster, and islands without neighbors form single-island clusters.
        /// </summary>
        private static List<PressureIslandCluster> MergeFootIslands(List<PressureIsland> islands) {
            if (null == islands) { throw new ArgumentNullException("islands"); }
            if (0 == islands.Count) { throw new ArgumentException("No islands in list."); }
            var alreadyMerged = new List<PressureIsland>();
            var clusters = new List<PressureIslandCluster>();
            var islandToNeighbors = GetNearbyIslands(islands);
            foreach (var island in islands) {
                if (alreadyMerged.Contains(island)) { continue; }
                var cluster = new PressureIslandCluster();
                if (!alreadyMerged.Contains(island)) {
                    alreadyMerged.Add(island);
                    cluster.Add(island);
                }
                RecursiveAddIslandsToCluster(cluster, island, alreadyMerged, islandToNeighbors);
                clusters.Add(cluster);
            }
            return clusters;
        }

        /// <summary>
        /// Depth-first walk; each island is marked merged before the recursion, so cycles and
        /// duplicate neighbor entries are skipped. Recursion depth can reach the number of islands.
        /// </summary>
        private static void RecursiveAddIslandsToCluster(PressureIslandCluster cluster, PressureIsland island, List<PressureIsland> mergedIslands, Dictionary<PressureIsland, List<PressureIsland>> islandToNeighbors) {
            if (!islandToNeighbors.ContainsKey(island)) {
                return;
            }
            foreach (var neighbor in islandToNeighbors[island]) {
                if (!mergedIslands.Contains(neighbor))
                {
                    mergedIslands.Add(neighbor);
                    cluster.Add(neighbor);
                    RecursiveAddIslandsToCluster(cluster, neighbor, mergedIslands, islandToNeighbors);
                }
            }
        }

        private static Dictionary<PressureIsland, List<PressureIsland>> GetNearbyIslands(IEnumerable<PressureIsland> islands) {
            // Two islands are neighbors when their centers differ by at most 0.1 m in X and 0.4 m
            // in Y. Example: centers (0.30, 0.50) and (0.36, 0.80) differ by 0.06 and 0.30 and are
            // neighbors; (0.30, 0.50) and (0.55, 0.50) differ by 0.25 in X and are not.
            const double xThreshold = 0.1;
            const double yThreshold = 0.4;
            var thresholdPoint = new PointD(xThreshold, yThreshold);
            var dictionary = new Dictionary<PressureIsland, List<PressureIsland>>();
            foreach (var island in islands) {
                // Each unordered pair is visited twice and each visit adds both directions, so
                // every neighbor appears twice in each list; islands with no neighbors get no key
                // at all.
                foreach (var island2 in islands) {
                    if (island == island2) { continue; }
                    var center1 = island.GetCenter();
                    var center2 = island2.GetCenter();
                    if (Math.Abs(center1.Meters.X - center2.Meters.X) <= thresholdPoint.X && Math.Abs(center1.Meters.Y - center2.Meters.Y) <= thresholdPoint.Y) {
                        if (!dictionary.ContainsKey(island)) {
                            dictionary[island] = new List<PressureIsland>();
                        }
                        if (!dictionary.ContainsKey(island2)) {
                            dictionary[island2] = new List<PressureIsland>();
                        }
                        dictionary[island].Add(island2);
                        dictionary[island2].Add(island);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Column range of one island row, used to trace the outline.
        /// </summary>
        private struct MinMax
        {
            public int Max;
            public int Min;

            public override string ToString()
            {
                return $"Min[{Min}] Max[{Max}]";
            }
        }

        private static void AddIslandTopEdge(int[] sortedRows, IDictionary<int, MinMax> rowToColMinMax, PressureGridSample grid, ICollection<PathSegment> outlineSegments)
        {
            // The outline starts at the top-right corner of the first row's rightmost cell.
            var firstRow = sortedRows[0];
            var firstRowMaxCol = rowToColMinMax[firstRow].Max;
            var topRight = grid.Samples[firstRow, firstRowMaxCol].Bounds.TopRight;
            outlineSegments.Add(new LineSegment(new Point(topRight.Millimeters.X,topRight.Millimeters.Y), true));
        }

        /// <summary>
        /// For each row from top to bottom, adds the bottom-right corner of its rightmost cell.
        /// When the rightmost column changed from the previous row, it first adds that cell's
        /// top-right corner, so the path steps sideways instead of cutting a diagonal.
        /// </summary>
        private static void AddIslandRightEdge(int[] sortedRows, IDictionary<int, MinMax> rowToColMinMax, PressureGridSample grid, ICollection<PathSegment> outlineSegments)
        {
            var firstRow = sortedRows[0];
            var firstRowMaxCol = rowToColMinMax[firstRow].Max;
            var prevSample = grid.Samples[firstRow, firstRowMaxCol];
            foreach (var row in sortedRows)
            {
                var max = rowToColMinMax[row].Max;
                var sample = grid.Samples[row, max];
                if (prevSample.Column != sample.Column)
                {
                    var topRight = sample.Bounds.TopRight;
                    outlineSegments.Add(new LineSegment(new Point(topRight.Millimeters.X, topRight.Millimeters.Y), true));
                }
                var bottomRight = sample.Bounds.BottomRight;
                outlineSegments.Add(new LineSegment(new Point(bottomRight.Millimeters.X, bottomRight.Millimeters.Y), true));
                prevSample = sample;
            }
        }

        private static void AddIslandBottomEdge(int[] sortedRows, IDictionary<int, MinMax> rowToColMinMax, PressureGridSample grid, ICollection<PathSegment> outlineSegments)
        {
            // After the right side ends at the last row, the path jumps to the bottom-left corner
            // of that row's leftmost cell.
            var lastRow = sortedRows[sortedRows.Length-1];
            var lastRowMinCol = rowToColMinMax[lastRow].Min;
            var bottomLeft = grid.Samples[lastRow, lastRowMinCol].Bounds.BottomLeft;
            outlineSegments.Add(new LineSegment(new Point(bottomLeft.Millimeters.X, bottomLeft.Millimeters.Y), true));
        }

        /// <summary>
        /// Walks the rows from bottom to top on a reversed copy, leaving sortedRows intact, and
        /// adds each leftmost cell's top-left corner. When the leftmost column changed, it first
        /// adds that cell's bottom-left corner.
        /// </summary>
        private static void AddIslandLeftEdge(int[] sortedRows, IDictionary<int, MinMax> rowToColMinMax, PressureGridSample grid, ICollection<PathSegment> outlineSegments)
        {
            var lastRow = sortedRows[sortedRows.Length - 1];
            var lastRowMinCol = rowToColMinMax[lastRow].Min;
            var prevSample = grid.Samples[lastRow, lastRowMinCol];
            var reversed = (int[])sortedRows.Clone();
            Array.Reverse(reversed);
            foreach (var row in reversed)
            {
                var min = rowToColMinMax[row].Min;
                var sample = grid.Samples[row, min];
                if (prevSample.Column != sample.Column)
                {
                    var bottomLeft = sample.Bounds.BottomLeft;
                    outlineSegments.Add(new LineSegment(new Point(bottomLeft.Millimeters.X, bottomLeft.Millimeters.Y), true));
                }
                var topLeft = sample.Bounds.TopLeft;
                outlineSegments.Add(new LineSegment(new Point(topLeft.Millimeters.X, topLeft.Millimeters.Y), true));
                prevSample = sample;
            }
        }

        private static Dictionary<int, MinMax> GetMinMaxColumnsPerRow(PressureIsland island)
        {
            var rowToColMinMax = new Dictionary<int, MinMax>();
            foreach (var sample in island.Samples)
            {
                if (!rowToColMinMax.ContainsKey(sample.Row))
                {
                    rowToColMinMax[sample.Row] = new MinMax { Max = sample.Column, Min = sample.Column };
                }
                else
                {
                    // MinMax is a struct, so the widened range is written back as a new entry
                    // rather than modified in place.
                    var minMax = rowToColMinMax[sample.Row];
                    rowToColMinMax[sample.Row] = new MinMax { Max = Math.Max(minMax.Max, sample.Column), Min = Math.Min(minMax.Min, sample.Column) };
                }
            }

            return rowToColMinMax;
        }

        /// <summary>
        /// Scans the grid by rows, then columns. Each cell at or above the configured threshold
        /// joins the first island holding a nearby cell, or starts a new island. Islands are never
        /// joined here, so a cell near two islands goes only to the earlier one; MergeFootIslands
        /// does the later grouping. Because samples are appended in scan order, each island's first
        /// sample has its smallest row and its last sample its largest.
        /// </summary>
        private static List<PressureIsland> GetPressureIslands(PressureGridSample grid) {
            var groups = new List<PressureIsland>();
            var minValue = SettingsModel.Instance.Hardware.PressurePad.Threshold;
            if (null != grid) {
                for (var row = 0; row < grid.Rows; ++row) {
                    for (var col = 0; col < grid.Columns; ++col) {
                        var sample = grid.Samples[row, col];
                        if (sample.Value >= minValue) {
                            var island = FindParentIsland(sample, groups);
                            if (null == island) {
                                island = new PressureIsland();
                                groups.Add(island);
                            }
                            island.Samples.Add(sample);
                        }
                    }
                }
            }
            return groups;
        }


        private static void VerifyContinuousRows(int[] rows) {
            if (rows == null) { throw new ArgumentNullException("rows"); }
        }

        private static PressureIsland FindParentIsland(GridPointSample cell, IEnumerable<PressureIsland> groups) {
            return groups.FirstOrDefault(group => SampleIsNearGroup(cell, group));
        }

        /// <summary>
        /// Compares position-to-position distances against four times this cell's width and returns
        /// on the first cell within range. Example: with 1 cm cells the limit is 4 cm, so two cells
        /// in one row up to four columns apart are near.
        /// </summary>
        private static bool SampleIsNearGroup(GridPointSample cell, PressureIsland island) {
            const int matchCellDistanceMultiplier = 4;
            var maxDistance = matchCellDistanceMultiplier * cell.Bounds.Width;
            var minDistance = SIDistance.Max;
            foreach (var groupCell in island.Samples) {
                var distance = SIDistance2D.GetDistance(cell.Position, groupCell.Position);
                if (distance < minDistance) {
                    minDistance = distance;
                    if (minDistance <= maxDistance) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
