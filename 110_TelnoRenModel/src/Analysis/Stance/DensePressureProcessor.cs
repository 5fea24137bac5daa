/*
 * Turns one pressure-pad frame into a stance sample with a back and a front footprint. Each frame
 * is copied into a per-thread set of dense buffers. Row and column sums give a bounding box, and a
 * pressure-weighted centre is taken over it. Connected cells are then labelled into islands, and
 * nearby islands are merged into one. The two largest islands are given back or front roles, and
 * each footprint gets its own copy of the cells, statistics and toe/heel outline. The buffers and
 * pooled islands are reused by the next frame on the same thread, so only the copied footprint
 * data may outlive a call.
 */
using System.Buffers;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using Math = System.Math;
using TelnoRen.Model.Analysis.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Analysis.Utils;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MelraLin.Collect.Core.Units;
using UnitsNet;
using MotionCatalyst.Logging;

using PressureStats = TelnoRen.Model.Interfaces.Analysis.PressureStats;
using FootPrint = TelnoRen.Model.Interfaces.Analysis.FootPrints.FootPrint;
// ReSharper disable ForCanBeConvertedToForeach

namespace TelnoRen.Model.Analysis.Stance;

public static class DensePressureProcessor
{
    /// <summary>
    /// A component is kept only if its highest single cell value reaches this; summed pressure does
    /// not count. For example, a component whose cells are 2, 5 and 7 peaks at 7 and is dropped.
    /// </summary>
    private const int MIN_PRESSURE_PER_ISLAND = 8;
    /// <summary>
    /// A component must have at least this many labelled cells to become an island, so isolated
    /// single cells are always discarded.
    /// </summary>
    private const int MIN_CELLS_PER_ISLAND = 2;
    
    // Thread-local reusable buffers avoid allocating the large arrays for every frame
    private static readonly ThreadLocal<DensePressureData> _densePressurePool = new(() => new DensePressureData(DEFAULT_MAX_ROWS, DEFAULT_MAX_COLS));
    
    /// <summary>
    /// Fixes the size of every pooled buffer; frames with more rows or columns than this are
    /// silently cut to the first 64×64 cells by PopulateDenseData.
    /// </summary>
    private const int DEFAULT_MAX_ROWS = 64;
    private const int DEFAULT_MAX_COLS = 64;
    
    /// <summary>
    /// Working set for one frame: cell copy, positive-cell mask, component labels, per-row and
    /// per-column sums, detected islands and the aggregate centre and total. One instance lives per
    /// thread and is wiped by Reset at the start of each frame.
    /// </summary>
    private sealed class DensePressureData
    {
        /// <summary>
        /// Raw cell values copied from the frame; cells outside the frame's rows/columns stay zero
        /// after Reset.
        /// </summary>
        public readonly int[,] Values;
        /// <summary>
        /// True where the copied value is strictly positive; only these cells take part in
        /// labelling.
        /// </summary>
        public readonly bool[,] Mask;
        /// <summary>
        /// Component label per cell; 0 means unlabelled, and after the third labelling pass each
        /// cell holds its resolved label.
        /// </summary>
        public readonly int[,] LabelMap;
        /// <summary>
        /// Sum of copied values per row, reused by the bounding box and to skip empty rows in the
        /// centre-of-pressure loop.
        /// </summary>
        public readonly int[] RowSums;
        public readonly int[] ColSums;
        public readonly List<PressureIsland> Islands = new();
        /// <summary>
        /// Half-open box: Right and Bottom are one past the last row/column with a positive sum.
        /// </summary>
        public IntRect BoundingBox;
        public Length2d CenterOfPressure;
        /// <summary>
        /// Sum of all positive cells inside the bounding box, set by CalculateCenterOfPressure and
        /// used as the total in the dense fallback stats.
        /// </summary>
        public double TotalPressure;
        
        public DensePressureData(int maxRows, int maxCols)
        {
            Values = new int[maxRows, maxCols];
            Mask = new bool[maxRows, maxCols];
            LabelMap = new int[maxRows, maxCols];
            RowSums = new int[maxRows];
            ColSums = new int[maxCols];
        }
        
        /// <summary>
        /// Clears every buffer and returns last frame's islands to the pool, so it must run before
        /// any new values are written; PopulateDenseData calls it first.
        /// </summary>
        public void Reset()
        {
            Array.Clear(Values, 0, Values.Length);
            Array.Clear(Mask, 0, Mask.Length);
            Array.Clear(LabelMap, 0, LabelMap.Length);
            Array.Clear(RowSums, 0, RowSums.Length);
            Array.Clear(ColSums, 0, ColSums.Length);
            
            // Return islands to pool
            if (Islands.Count > 0)
            {
                // Islands from the previous frame go back to the pool here. Footprints keep their
                // own copies of the cells, so earlier results are not changed by the reuse.
                PressureIslandPool.ReturnAll(Islands);
                Islands.Clear();
            }
            
            BoundingBox = IntRect.Empty;
            CenterOfPressure = Length2d.Zero;
            TotalPressure = 0;
        }
    }

    /// <summary>
    /// Runs the whole pipeline for one frame. It returns null, after logging, when any step throws,
    /// including the toe/heel search failing for an island.
    /// </summary>
    public static StanceSamplePressure? Create(PressureSample frame, PressurePadVersion pressurePadVersion,
            IPressurePadLayout pressurePadLayout, SIRectangle[,] pressureCellBounds,
            bool isLeftHanded)
    {
        // These checks sit outside the try, so null arguments throw to the caller instead of being
        // logged and turned into null.
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(pressurePadVersion);
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        ArgumentNullException.ThrowIfNull(pressureCellBounds);
        
        try
        {
            // Order matters: PopulateDenseData fills sums and the bounding box, which
            // ProcessDenseData needs. ProcessDenseData fills the islands that GetFootIslands
            // reads.
            var denseData = PopulateDenseData(frame, pressureCellBounds);
            ProcessDenseData(denseData, pressurePadLayout, pressureCellBounds);
            
            // Create footprints directly from dense data islands
            var footprintIslands = GetFootIslands(denseData, pressurePadVersion, pressurePadLayout);
            FootPrints footPrints;
            PressureStats pressureStats;
            
            // Null means no island survived the thresholds; the else branch then builds two empty
            // footprints.
            if (footprintIslands != null)
            {
                footPrints = CreateFootprints(pressurePadLayout, footprintIslands);
                
                // Get stats from footprint islands if available
                var backFoot = footPrints.Back;
                var frontFoot = footPrints.Front;
                
                // When neither foot reports data, the stats fall back to the whole-pad dense
                // values instead of the island values.
                if (backFoot.HasData || frontFoot.HasData)
                {
                    pressureStats = PressureDataUtils.GetPressureStatsFromIslands(backFoot.PressureData, frontFoot.PressureData);
                }
                else
                {
                    pressureStats = CreatePressureStatsFromDenseData(denseData);
                }
            }
            else
            {
                // Without islands, both feet hold the shared empty island, while the stats still
                // describe any sub-threshold pressure on the pad.
                pressureStats = CreatePressureStatsFromDenseData(denseData);
                footPrints = new FootPrints(
                    new FootPrint { PressureData = EmptyIsland.Instance },
                    new FootPrint { PressureData = EmptyIsland.Instance }
                );
            }
            
            return new StanceSamplePressure(
                frame.Time,
                footPrints.Back,
                footPrints.Front,
                pressureStats,
                isLeftHanded
            );
        }
        catch (Exception e)
        {
            // Any failure in the pipeline, such as a missing toe or heel band, ends here and the
            // frame yields no sample.
            Log.Model.Error(e, $"Unexpected error creating foot print with dense processor");
            return null;
        }
    }
    
    #region Dense Preprocessing
    
    /// <summary>
    /// Copies the frame into the thread's reset buffers, writing the mask and row sums in the same
    /// pass. Then column sums and the bounding box are derived from those arrays. The returned
    /// object is the thread's pooled instance, not a new one.
    /// </summary>
    private static DensePressureData PopulateDenseData(PressureSample frame, SIRectangle[,] cellBounds)
    {
        // ThreadLocal gives each thread its own buffers, so concurrent frames on different threads
        // do not share arrays.
        var denseData = _densePressurePool.Value!;
        denseData.Reset();
        
        // Limits the copy to the buffer size; any rows or columns past 64 are ignored.
        var rows = Math.Min(frame.Rows, denseData.Values.GetLength(0));
        var cols = Math.Min(frame.Columns, denseData.Values.GetLength(1));
        
        // Direct access to frame data
        var frameData = frame.Data;
        var values = denseData.Values;
        var mask = denseData.Mask;
        var rowSums = denseData.RowSums;
        
        // Combined loop for population + mask + row sums (better cache locality)
        for (var r = 0; r < rows; r++)
        {
            var rowSum = 0;
            
            // Unroll by 4 for better SIMD utilization
            for (var c = 0; c < cols; c += 4)
            {
                // Full groups of four are copied directly; the leftover columns go through the
                // inner loop. With 10 columns, c=0 and c=4 take this branch, and c=8 copies
                // columns 8 and 9 in the remainder loop.
                if (c + 3 < cols)
                {
                    // Process 4 cells at once
                    var v0 = frameData[r, c];
                    var v1 = frameData[r, c + 1];
                    var v2 = frameData[r, c + 2];
                    var v3 = frameData[r, c + 3];
                    
                    values[r, c] = v0;
                    values[r, c + 1] = v1;
                    values[r, c + 2] = v2;
                    values[r, c + 3] = v3;
                    
                    rowSum += v0 + v1 + v2 + v3;
                    
                    mask[r, c] = v0 > 0;
                    mask[r, c + 1] = v1 > 0;
                    mask[r, c + 2] = v2 > 0;
                    mask[r, c + 3] = v3 > 0;
                }
                else
                {
                    // Handle remainder
                    for (var cc = c; cc < cols; cc++)
                    {
                        // After the remainder loop finishes, the outer loop's c += 4 passes cols,
                        // so no column is processed twice.
                        var v = frameData[r, cc];
                        values[r, cc] = v;
                        rowSum += v;
                        mask[r, cc] = v > 0;
                    }
                }
            }
            
            // Row sums include any non-positive values, while the mask marks only positive cells.
            rowSums[r] = rowSum;
        }
        
        // Calculate column sums in a separate cache-friendlier pass
        CalculateColSums(denseData, rows, cols);
        
        // Bounding box from pre-computed arrays
        denseData.BoundingBox = CalculateBoundingBox(denseData, rows, cols);
        
        return denseData;
    }
    
    /// <summary>
    /// Fills ColSums over the copied region only; columns beyond cols keep the zero left by Reset.
    /// </summary>
    private static void CalculateColSums(DensePressureData denseData, int rows, int cols)
    {
        var colSums = denseData.ColSums;
        var values = denseData.Values;
        
        // Clear column sums
        Array.Clear(colSums, 0, colSums.Length);
        
        // Column-major traversal for better cache performance
        for (var c = 0; c < cols; c++)
        {
            var sum = 0;
            for (var r = 0; r < rows; r++)
            {
                sum += values[r, c];
            }
            colSums[c] = sum;
        }
    }
    
    /// <summary>
    /// Finds the first and last row and column whose sum is positive and returns them as a
    /// half-open rectangle, or Empty when no row or column has a positive sum.
    /// </summary>
    private static IntRect CalculateBoundingBox(DensePressureData denseData, int rows, int cols)
    {
        var rowSums = denseData.RowSums;
        var colSums = denseData.ColSums;
        
        // Find top
        int top = -1, bottom = -1;
        for (var i = 0; i < rows; i++)
        {
            if (rowSums[i] > 0)
            {
                // The top value is set only on the first positive row, while the bottom value
                // moves to every later positive row.
                top = top == -1 ? i : top;
                bottom = i;
            }
        }
        
        // Find left
        int left = -1, right = -1;
        for (var i = 0; i < cols; i++)
        {
            if (colSums[i] > 0)
            {
                left = left == -1 ? i : left;
                right = i;
            }
        }
        
        // An empty result makes ProcessDenseData skip all island work and makes the dense stats
        // return zeros.
        if (top == -1 || left == -1)
        {
            return IntRect.Empty;
        }
        
        // The +1 makes the far edges exclusive: pressure in rows 3–7 and columns 10–20 gives Top
        // 3, Bottom 8, Left 10, Right 21.
        return IntRect.FromLTRB(left, top, right + 1, bottom + 1);
    }
    
    #endregion
    
    #region Dense Processing
    
    /// <summary>
    /// Computes the centre of pressure and the islands only when the bounding box holds pressure.
    /// Otherwise the zero centre and empty island list from Reset are kept.
    /// </summary>
    private static void ProcessDenseData(DensePressureData denseData, IPressurePadLayout layout, SIRectangle[,] cellBounds)
    {
        
        if (denseData.BoundingBox.IsEmpty)
        {
            return; // No active pressure, results already initialized
        }
        
        // Calculate center of pressure for dense data
        CalculateCenterOfPressure(denseData, cellBounds);
        
        // Find connected islands directly from dense data
        DetectPressureIslands(denseData, cellBounds);
    }
    
    /// <summary>
    /// Pressure-weighted mean of cell centres over positive cells in the bounding box. For example,
    /// value 10 at x=0.1 m and value 30 at x=0.3 m give x=(1+9)/40=0.25 m. It also stores the
    /// summed pressure as TotalPressure.
    /// </summary>
    private static void CalculateCenterOfPressure(DensePressureData denseData, SIRectangle[,] cellBounds)
    {
        
        var bounds = denseData.BoundingBox;
        
        if (bounds.IsEmpty)
        {
            denseData.CenterOfPressure = Length2d.Zero;
            denseData.TotalPressure = 0;
            return;
        }
        
        double sum = 0, sumX = 0, sumY = 0;
        
        // Calculate weighted center using only the bounding box area
        for (var r = bounds.Top; r < bounds.Bottom; r++)
        {
            
            // A row with a zero sum is skipped without scanning its cells.
            if (denseData.RowSums[r] == 0)
            {
                continue; // Skip empty rows (already calculated)
            }
            
            for (var c = bounds.Left; c < bounds.Right; c++)
            {
                var pressure = denseData.Values[r, c];
                if (pressure > 0)
                {
                    // Cell geometry comes from cellBounds by row and column, so it must cover
                    // every row and column inside the bounding box.
                    var position = cellBounds[r, c].Center;
                    sumX += pressure * position.X.Meters;
                    sumY += pressure * position.Y.Meters;
                    sum += pressure;
                }
            }
        }
        
        // Guards the division; a box with no positive cells leaves a zero centre and total.
        if (sum > 0)
        {
            denseData.CenterOfPressure = new Length2d(Length.FromMeters(sumX / sum), Length.FromMeters(sumY / sum));
            denseData.TotalPressure = sum;
        }
        else
        {
            denseData.CenterOfPressure = Length2d.Zero;
            denseData.TotalPressure = 0;
        }
    }
    
    /// <summary>
    /// Detects connected pressure islands directly from dense data using connected-component labelling.
    /// </summary>
    private static void DetectPressureIslands(DensePressureData denseData, SIRectangle[,] cellBounds)
    {
        // Labels connected positive cells inside the bounding box in one raster pass and resolves
        // label merges. It then counts cells and peak pressure per component, turns the components
        // that meet both minimums into pooled islands, and merges those that are close together.
        if (denseData.BoundingBox.IsEmpty)
            return;
        
        // Use local references to avoid property access overhead
        var totalRows = denseData.Values.GetLength(0);
        var totalCols = denseData.Values.GetLength(1);
        
        // Ensure bounding box is within array bounds
        var bounds = denseData.BoundingBox;
        // Clamps the box origin at zero and caps the far edges at the last array index before
        // labelling.
        bounds = new IntRect(
            Math.Max(0, bounds.Left),
            Math.Max(0, bounds.Top),
            Math.Min(totalCols - 1, bounds.Right) - Math.Max(0, bounds.Left) + 1,
            Math.Min(totalRows - 1, bounds.Bottom) - Math.Max(0, bounds.Top) + 1
        );
        
        // Skip if bounding box is invalid
        if (bounds.Width <= 0 || bounds.Height <= 0)
            return;
        
        // The loops below stop at both the box edge and the full array size.
        var rows = totalRows;
        var cols = totalCols;
        
        var values = denseData.Values;
        var mask = denseData.Mask;
        var labelMap = denseData.LabelMap;
        
        // Clear the label map
        Array.Clear(labelMap, 0, labelMap.Length);
        
        // Labels start at 1 because 0 in LabelMap means unlabelled.
        var nextLabel = 1;
        // Maps a label to a smaller label it touches; filled by RecordEquivalence and read in the
        // resolution pass.
        var equivalences = new Dictionary<int, int>();
        
        // First pass: assign initial labels
        for (var r = bounds.Top; r < bounds.Bottom && r < rows; r++)
        {
            for (var c = bounds.Left; c < bounds.Right && c < cols; c++)
            {
                // Only positive cells are labelled; the rest keep 0.
                if (!mask[r, c])
                    continue;
                    
                // Check neighbors
                var topLabel = r > bounds.Top ? labelMap[r - 1, c] : 0;
                // Neighbours outside the box count as unlabelled. On the box's first row and first
                // column, a cell can only get a label from inside the box.
                var leftLabel = c > bounds.Left ? labelMap[r, c - 1] : 0;
                
                // When both orthogonal neighbours are labelled, the smaller label is taken. If the
                // two differ, the pair is recorded so both resolve to one component.
                if (topLabel > 0 && leftLabel > 0)
                {
                    var min = Math.Min(topLabel, leftLabel);
                    labelMap[r, c] = min;
                    
                    if (topLabel != leftLabel)
                        RecordEquivalence(equivalences, topLabel, leftLabel);
                }
                else if (topLabel > 0)
                {
                    labelMap[r, c] = topLabel;
                }
                else if (leftLabel > 0)
                {
                    labelMap[r, c] = leftLabel;
                }
                else
                {
                    // Check diagonal neighbors
                    var topLeftLabel = (r > bounds.Top && c > bounds.Left) ? labelMap[r - 1, c - 1] : 0;
                    // Diagonal neighbours are checked only when neither the top nor the left cell
                    // is labelled. This joins cells that touch only at a corner.
                    var topRightLabel = (r > bounds.Top && c < bounds.Right - 1 && c + 1 < cols) ? labelMap[r - 1, c + 1] : 0;
                    
                    if (topLeftLabel > 0 && topRightLabel > 0)
                    {
                        var min = Math.Min(topLeftLabel, topRightLabel);
                        labelMap[r, c] = min;
                        
                        if (topLeftLabel != topRightLabel)
                            RecordEquivalence(equivalences, topLeftLabel, topRightLabel);
                    }
                    else if (topLeftLabel > 0)
                    {
                        labelMap[r, c] = topLeftLabel;
                    }
                    else if (topRightLabel > 0)
                    {
                        labelMap[r, c] = topRightLabel;
                    }
                    else
                    {
                        // A cell with no labelled neighbour starts a new component.
                        labelMap[r, c] = nextLabel++;
                    }
                }
            }
        }
        
        // Second pass: resolve equivalences
        var finalLabels = new int[nextLabel];
        // Each label starts as its own final label; index 0 stays 0 for unlabelled cells.
        for (var i = 0; i < nextLabel; i++)
        {
            finalLabels[i] = i;
        }
        
        bool changed;
        
        // Each entry copies its value's current final label into the key's slot, repeated until
        // nothing changes. Entries always map to a smaller label, so chains collapse: with 3→2 and
        // 2→1, label 3 ends as 1 at most one pass after label 2 does.
        do
        {
            changed = false;
            
            foreach (var eq in equivalences)
            {
                var low = eq.Key;
                var high = eq.Value;
                
                // Here the key is the label being rewritten and the value is the smaller label it
                // joins.
                var lowRoot = finalLabels[high];
                if (finalLabels[low] != lowRoot)
                {
                    finalLabels[low] = lowRoot;
                    changed = true;
                }
            }
        } while (changed);
        
        // Third pass: build islands using final labels
        var labelCounts = new Dictionary<int, int>();
        var labelMaxPressures = new Dictionary<int, int>();
        
        // Rewrites each cell to its resolved label and builds per-component cell counts and peak
        // values in one scan.
        for (var r = bounds.Top; r < bounds.Bottom && r < rows; r++)
        {
            for (var c = bounds.Left; c < bounds.Right && c < cols; c++)
            {
                var initialLabel = labelMap[r, c];
                // Skips unlabelled cells and guards the index into finalLabels.
                if (initialLabel > 0 && initialLabel < finalLabels.Length)
                {
                    var finalLabel = finalLabels[initialLabel];
                    labelMap[r, c] = finalLabel;
                    
                    // Count cells
                    if (!labelCounts.ContainsKey(finalLabel))
                    {
                        labelCounts[finalLabel] = 0;
                        labelMaxPressures[finalLabel] = 0;
                    }
                    labelCounts[finalLabel]++;
                    
                    // Track max pressure
                    var pressure = values[r, c];
                    if (pressure > labelMaxPressures[finalLabel])
                    {
                        labelMaxPressures[finalLabel] = pressure;
                    }
                }
            }
        }
        
        // Create PressureIslands for qualifying components
        var islands = new List<PressureIsland>();
        
        foreach (var kvp in labelCounts)
        {
            // A component needs both at least two cells and a peak of at least 8; for example,
            // five cells all valued 6 are dropped.
            var label = kvp.Key;
            
            // Apply same thresholds as sparse processing
            if (kvp.Value < MIN_CELLS_PER_ISLAND || labelMaxPressures[label] < MIN_PRESSURE_PER_ISLAND)
                continue;
            
            // Collect sample data for this island
            var sampleCount = labelCounts[label];
            // Arrays are sized from the count, but filling them rescans the box, so cells outside
            // cellBounds leave trailing default entries.
            var islandValues = new int[sampleCount];
            var islandRows = new int[sampleCount];
            var islandColumns = new int[sampleCount];
            var islandPositions = new Length2d[sampleCount];
            var sampleIndex = 0;
            
            for (var r = bounds.Top; r < bounds.Bottom && r < rows; r++)
            {
                for (var c = bounds.Left; c < bounds.Right && c < cols; c++)
                {
                    // Cells beyond the geometry array are left out so that cellBounds is never
                    // indexed out of range.
                    if (labelMap[r, c] == label && r < cellBounds.GetLength(0) && c < cellBounds.GetLength(1))
                    {
                        islandValues[sampleIndex] = values[r, c];
                        islandRows[sampleIndex] = r;
                        islandColumns[sampleIndex] = c;
                        islandPositions[sampleIndex] = cellBounds[r, c].Center;
                        sampleIndex++;
                    }
                }
            }
            
            // Islands with no collected cells get no pooled object.
            if (sampleIndex > 0)
            {
                var island = PressureIslandPool.Get(islandValues, islandRows, islandColumns, islandPositions);
                // The resolved label becomes the island's Id, which later survives into the
                // footprint copies.
                island.Id = label;
                islands.Add(island);
            }
        }
        
        // Merge nearby islands that are part of the same foot
        var mergedIslands = MergeNearbyIslands(islands);
        
        // These pooled islands belong to this thread's buffers and go back to the pool in the next
        // Reset.
        denseData.Islands.AddRange(mergedIslands);
    }
    
    /// <summary>
    /// Merges islands that are within FootArea distance of each other
    /// </summary>
    private static List<PressureIsland> MergeNearbyIslands(List<PressureIsland> islands)
    {
        // Zero or one island needs no merging and is returned as is.
        if (islands.Count <= 1)
            return islands;
            
        // Early exit for common normal stance case
        if (islands.Count > 10)
        {
            // Most islands are individual cells in normal stance - skip merging
            bool allSingleCells = true;
            // With more than ten islands, merging is skipped when every island holds exactly one
            // sample.
            for (int i = 0; i < islands.Count; i++)
            {
                if (islands[i].Samples.Count != 1)
                {
                    allSingleCells = false;
                    break;
                }
            }
            
            if (allSingleCells)
                return islands; // Skip merging for isolated pressure points
        }
            
        // Use distance threshold for merging - islands within this distance are considered part of same foot
        // X must be within 10cm and Y within 40cm
        var mergeThreshold = Length2d.FromCentimeters(10, 40);
        
        // Calculate centers of all islands
        var centers = new Length2d[islands.Count];
        // Centres are unweighted means of cell positions, so pressure values do not affect which
        // islands merge.
        for (var i = 0; i < islands.Count; i++)
        {
            centers[i] = CalculateIslandCenter(islands[i]);
        }
        
        // Union-Find structure for grouping nearby islands
        var parent = new int[islands.Count];
        
        // Recursive root lookup that also points each visited node straight at its root, so later
        // lookups are shorter.
        int FindRoot(int x)
        {
            if (parent[x] != x)
                parent[x] = FindRoot(parent[x]);
            return parent[x];
        }
        
        // Attaches the first root under the second; no rank is kept, so tree shape depends on the
        // pair order.
        void Union(int x, int y)
        {
            var rootX = FindRoot(x);
            var rootY = FindRoot(y);
            if (rootX != rootY)
                parent[rootX] = rootY;
        }
        
        // Initialize Union-Find
        for (var i = 0; i < parent.Length; i++)
            parent[i] = i;
        
        // Merge islands that are within threshold distance
        for (var i = 0; i < centers.Length - 1; i++)
        {
            // Every pair is compared per axis, so two islands are near when |dx| is at most 0.10 m
            // and |dy| is at most 0.40 m. Merging is transitive: if A is near B and B is near C,
            // all three join even when A and C are far apart.
            for (var j = i + 1; j < centers.Length; j++)
            {
                var distance = centers[j] - centers[i];
                
                // Use separate X and Y thresholds like FootArea
                if (Math.Abs(distance.X.Meters) <= mergeThreshold.X.Meters && 
                    Math.Abs(distance.Y.Meters) <= mergeThreshold.Y.Meters)
                {
                    Union(i, j);
                }
            }
        }
        
        // Group islands by their root
        var groups = new Dictionary<int, List<PressureIsland>>();
        // Islands are added to their group in list order, so each group's first element has the
        // lowest original index.
        for (var i = 0; i < islands.Count; i++)
        {
            var root = FindRoot(i);
            if (!groups.ContainsKey(root))
                groups[root] = new List<PressureIsland>();
            groups[root].Add(islands[i]);
        }
            
        // Create merged islands
        var mergedIslands = new List<PressureIsland>();
        
        // Single-member groups pass their original pooled island through; larger groups are
        // replaced by a new merged island.
        foreach (var group in groups.Values)
        {
            if (group.Count == 1)
            {
                // Single island - no merging needed
                mergedIslands.Add(group[0]);
            }
            else
            {
                // Multiple islands - merge them
                mergedIslands.Add(MergeIslandGroup(group));
            }
        }
        
        return mergedIslands;
    }
    
    /// <summary>
    /// Records equivalence between two labels, always using the lower label as the canonical form.
    /// </summary>
    private static void RecordEquivalence(Dictionary<int, int> equivalences, int label1, int label2)
    {
        // Follows each label to its root, stopping at a missing entry or a self-map, then points
        // the larger root at the smaller one. Because keys always end up larger than their values,
        // the resolution loop terminates.
        var l1 = label1;
        while (equivalences.TryGetValue(l1, out var parent) && parent != l1)
            l1 = parent;
            
        var l2 = label2;
        while (equivalences.TryGetValue(l2, out var parent2) && parent2 != l2)
            l2 = parent2;
            
        // Labels that already share a root need no new entry.
        if (l1 != l2)
        {
            if (l1 < l2)
                equivalences[l2] = l1;
            else
                equivalences[l1] = l2;
        }
    }
    
    /// <summary>
    /// Calculates the geometric center of an island
    /// </summary>
    private static Length2d CalculateIslandCenter(PressureIsland island)
    {
        // Plain mean of sample positions, or zero for an island with no samples.
        var sum = Length2d.Zero;
        var count = 0;
        
        island.ForEachComponents((_, _, _, position) =>
        {
            sum += position;
            count++;
        });
        
        return count > 0 ? sum / count : Length2d.Zero;
    }
    
    /// <summary>
    /// Merges a group of islands into a single island when they represent pressure from the same foot.
    /// </summary>
    private static PressureIsland MergeIslandGroup(List<PressureIsland> group)
    {
        // Concatenates all members' cells in group order into one pooled island. The member
        // islands are then released back to the pool, so they must not be used after this call.
        var totalSamples = 0;
        
        foreach (var island in group)
        {
            totalSamples += island.Count;
        }
        
        var mergedValues = new int[totalSamples];
        var mergedRows = new int[totalSamples];
        var mergedColumns = new int[totalSamples];
        var mergedPositions = new Length2d[totalSamples];
        
        var index = 0;
        foreach (var island in group)
        {
            island.ForEachComponents((row, col, value, position) => 
            {
                mergedValues[index] = value;
                mergedRows[index] = row;
                mergedColumns[index] = col;
                mergedPositions[index] = position;
                index++;
            });
        }
            
        var merged = PressureIslandPool.Get(mergedValues, mergedRows, mergedColumns, mergedPositions);
        // The merged island takes the Id of the group's first member.
        merged.Id = group[0].Id; // Keep the first island's ID
        
        // Return source islands to pool
        foreach (var island in group)
        {
            // The members are returned only after their cells have been copied into the merged
            // arrays.
            PressureIslandPool.Return(island);
        }
        
        return merged;
    }
    
    /// <summary>
    /// Groups islands by INTERNAL_COL-based plate boundaries using dense bounding box.
    /// Simplified to use pre-computed bounding boxes instead of filtering Sparse pressure level.
    /// </summary>
    private static List<List<IntRect>> GroupByPlates(DensePressureData denseData, PressurePadVersion pressurePadVersion)
    {
        // Splits the dense bounding box at the version's internal column count into a left and a
        // right rectangle. Each side is included only when some column on it has a positive sum.
        // The result is empty when there is no pressure.
        var internalCols = pressurePadVersion.InternalColumns;
        
        var bounds = denseData.BoundingBox;
        var rows = denseData.Values.GetLength(0);
        var cols = denseData.Values.GetLength(1);
        
        if (bounds.IsEmpty)
        {
            return new List<List<IntRect>>();
        }
        
        // Ensure bounding box is within array bounds
        bounds = new IntRect(
            Math.Max(0, bounds.Left),
            Math.Max(0, bounds.Top),
            Math.Min(cols - 1, bounds.Right) - Math.Max(0, bounds.Left) + 1,
            Math.Min(rows - 1, bounds.Bottom) - Math.Max(0, bounds.Top) + 1
            );
            
        // Skip if bounding box is invalid
        if (bounds.Width <= 0 || bounds.Height <= 0)
            return new List<List<IntRect>>();
        
        
        var result = new List<List<IntRect>>();
        
        // Use INTERNAL_COL to determine plate boundary, but don't exceed array bounds
        var plateBoundary = Math.Min(internalCols, cols);
        // Each flag stops at the first column on its side with a positive column sum.
        bool hasLeftPlateData = false;
        bool hasRightPlateData = false;
        
        // Check if bounding box covers left plate area
        for (var col = bounds.Left; col < Math.Min(plateBoundary, bounds.Right + 1); col++)
        {
            // ColSums is read only within the array, even if the widened box edge goes past it.
            if (col < cols && denseData.ColSums[col] > 0)
            {
                hasLeftPlateData = true;
                break;
            }
        }
        
        // Check if bounding box covers right plate area
        for (var col = Math.Max(plateBoundary, bounds.Left); col < bounds.Right; col++)
        {
            if (col < cols && denseData.ColSums[col] > 0)
            {
                hasRightPlateData = true;
                break;
            }
        }
        
        // Add left plate if it has data
        if (hasLeftPlateData)
        {
            // The left plate ends at the last column before the boundary. With 32 internal columns
            // and bounds.Left 10, it covers columns 10–31, a width of 22.
            var leftPlateRight = Math.Min(plateBoundary - 1, bounds.Right);
            var plate   = new List<IntRect>
            {
                new IntRect(
                    left: bounds.Left,
                    top: bounds.Top, 
                    width: leftPlateRight - bounds.Left + 1, // Width from left to boundary
                    height: bounds.Height)
            };
            result.Add(plate);
        }
        
        // Add right plate if it has data  
        if (hasRightPlateData)
        {
            // The right plate starts at the boundary, or at the box's left edge if that lies
            // further right.
            var rightPlateLeft = Math.Max(plateBoundary, bounds.Left);
            if (rightPlateLeft <= bounds.Right)
            {
                var plate = new List<IntRect>
                {
                    new IntRect(
                        left: rightPlateLeft, 
                        top: bounds.Top,
                        width: bounds.Right - rightPlateLeft + 1, // From INTERNAL_COL to right edge
                        height: bounds.Height)
                };
                result.Add(plate);
            }
            
        }

        return result;
    }

    /// <summary>
    /// Determines foot islands from detected pressure islands.
    /// </summary>
    private static FootprintIslands? GetFootIslands(DensePressureData denseData, PressurePadVersion pressurePadVersion, IPressurePadLayout pressurePadLayout)
    {
        // Picks foot roles by island count: none gives null, one is placed by pad half, and two or
        // more use the two largest.
        if (denseData.Islands.Count == 0)
        {
            return null;
        }

        if (denseData.Islands.Count == 1)
        {
            return FindFootIslandsFromSingleIsland(denseData.Islands[0], pressurePadLayout.Columns);
        }
        
        if (denseData.Islands.Count >= 2)
        {
            return FindFootIslandsFromMultipleIslands(denseData.Islands);
        }

        return null;
    }

    /// <summary>
    /// Places a lone island by the integer midpoint of its column span against half the pad's
    /// columns. The centre column itself counts as front.
    /// </summary>
    private static FootprintIslands? FindFootIslandsFromSingleIsland(PressureIsland island, int pressurePadColumns)
    {
        if (island is null)
        {
            return null;
        }
        
        var minColumn = island.MinColumn();
        var maxColumn = island.MaxColumn();
        
        // Calculate the center of the pressure island
        var islandCenter = minColumn + (maxColumn - minColumn) / 2; // Center of min-max range
        
        // Split pressure pad in half to determine if island is left or right foot
        var padCenter = pressurePadColumns / 2;
        
        // With 64 columns, padCenter is 32; an island spanning columns 28–40 has centre 28+6=34,
        // so it becomes the front foot.
        if (islandCenter >= padCenter)
        {
            return new FootprintIslands(backFootIsland: null, frontFootIsland: island);
        }

        return new FootprintIslands(backFootIsland: island, frontFootIsland: null);
    }
    
    /// <summary>
    /// Only the two islands with the most cells become feet; any others are left out of the
    /// footprints.
    /// </summary>
    private static FootprintIslands? FindFootIslandsFromMultipleIslands(List<PressureIsland> islands)
    {
        if (islands == null || islands.Count < 2)
            return null;
            
        // Sort islands by size (largest first)
        var sortedIslands = new List<PressureIsland>(islands);
        // List.Sort is not stable, so islands with equal cell counts may come out in either order.
        sortedIslands.Sort((a, b) => b.Count.CompareTo(a.Count));
        
        // Take the two largest islands as foot candidates
        var islandA = sortedIslands[0];
        var islandB = sortedIslands[1];
        
        // Determine which is left/right by spatial position (lower column = left foot)
        var maxColumnA = islandA.MaxColumn();
        // The larger island is back only when its last column lies strictly left of the other's
        // first column. Any overlap or reversed order makes the smaller island back.
        var minColumnB = islandB.MinColumn();
        
        // Use simple spatial separation - islands should not significantly overlap
        if (maxColumnA < minColumnB)
        {
            // Island A is clearly to the left of island B
            return new FootprintIslands(backFootIsland: islandA, frontFootIsland: islandB);
        }
        else
        {
            // Island A is not clearly to the left of island B
            return new FootprintIslands(backFootIsland: islandB, frontFootIsland: islandA);
        }
    }
    
    
    /// <summary>
    /// Creates footprints directly from detected islands.
    /// </summary>
    private static FootPrints CreateFootprints(IPressurePadLayout pressurePadLayout, FootprintIslands footprintIslands)
    {
        // Builds each foot from its assigned island: a private copy of the cells, stats and
        // outline analysis. A missing foot gets the shared empty island and null stats and
        // outline.
        ArgumentNullException.ThrowIfNull(pressurePadLayout);
        
        var feet = new FootPrints(new FootPrint(), new FootPrint());
        
        if (footprintIslands == null)
        {
            return feet; // Return empty footprints
        }
        
        var backFoot = footprintIslands.BackFootIsland;
        var frontFoot = footprintIslands.FrontFootIsland;
        
        // Create back footprint if available
        if (backFoot != null)
        {
            // The island is pooled and refilled when this thread processes its next frame, so
            // the footprint keeps its own copy of the cells.
            feet.Back.PressureData = new PressureIsland(new List<CellSample>(backFoot.Samples)) { Id = backFoot.Id };
            
            // Stats and outline are read from the pooled island in the same call, before any Reset
            // can reuse it.
            var stats = CalculatePressureStatsDirectly(backFoot);
            // The back foot uses the left-foot angle formula and the front foot the negated one.
            feet.Back.OutlineAnalysis = GetFootPrintAnalysis(pressurePadLayout, backFoot, stats.CenterOfPressure, isLeftFootAngle: true);
            feet.Back.PressureStats = stats;
        }
        else
        {
            feet.Back.PressureData = EmptyIsland.Instance;
            feet.Back.PressureStats = null;
            feet.Back.OutlineAnalysis = null;
        }
        
        // Create front footprint if available
        if (frontFoot != null)
        {
            feet.Front.PressureData = new PressureIsland(new List<CellSample>(frontFoot.Samples)) { Id = frontFoot.Id };
            
            var stats = CalculatePressureStatsDirectly(frontFoot);
            feet.Front.OutlineAnalysis = GetFootPrintAnalysis(pressurePadLayout, frontFoot, stats.CenterOfPressure, isLeftFootAngle: false);
            feet.Front.PressureStats = stats;
        }
        else
        {
            feet.Front.PressureData = EmptyIsland.Instance;
            feet.Front.PressureStats = null;
            feet.Front.OutlineAnalysis = null;
        }
        
        return feet;
    }
    
    /// <summary>
    /// Creates pressure stats from dense representation.
    /// </summary>
    private static PressureStats CreatePressureStatsFromDenseData(DensePressureData denseData)
    {
        // With no pressure at all, every statistic is zero.
        if (denseData.BoundingBox.IsEmpty)
        {
            return new PressureStats(Length2d.Zero, 0, 0, 0, 0, 0, 0, 0);
        }
        
        var totalPressure = denseData.TotalPressure;
        
        // Find min and max pressure within the active area only (we know bounding box)
        var maxPressure = int.MinValue;
        var minPressure = int.MaxValue;
        var bounds = denseData.BoundingBox;
        var cellCount = 0;
        
        for (var r = bounds.Top; r < bounds.Bottom; r++)
        {
            for (var c = bounds.Left; c < bounds.Right; c++)
            {
                var v = denseData.Values[r, c];
                if (v > 0)
                {
                    minPressure = Math.Min(minPressure, v);
                    maxPressure = Math.Max(maxPressure, v);
                    cellCount++;
                }
            }
        }
        // The average covers only positive cells in the box, while totalPressure is the sum from
        // the centre-of-pressure pass over the same cells.
        var averagePressure = totalPressure / cellCount;
        var median = averagePressure;
        // These fields are filled from the extremes rather than the cell distribution: with max
        // 200 and min 10, they are 180 and 11. The median field is the average.
        var percentile_90 = maxPressure * 0.9;
        var percentile_10 = minPressure * 1.1;

        return new PressureStats(denseData.CenterOfPressure, totalPressure, maxPressure, minPressure, averagePressure,
            median, percentile_90, percentile_10);
    }
    
    /// <summary>
    /// Gets footprint analysis for a foot island
    /// </summary>
    private static FootprintOutlineAnalysis? GetFootPrintAnalysis(IPressurePadLayout pressurePadLayout, PressureIsland footIsland, Length2d footCop,
        bool isLeftFootAngle)
    {
        // If we have no data, return null
        if (footIsland?.Samples == null || footIsland.Samples.Count <= 0)
        {
            return null;
        }

        // Toe and heel centres are band averages near the island's smallest and largest row;
        // either search throws if its band is empty.
        var toeCenter = FindToeAreaCenterPoint(footIsland, pressurePadLayout.CellSpacing);
        var heelCenter = FindHeelAreaCenterPoint(footIsland, pressurePadLayout.CellSpacing);
        // The footprint centre is the midpoint of the toe and heel centres, not the centre of
        // pressure.
        var center = (heelCenter + toeCenter) / 2;

        // The foot's own centre of pressure is passed along with the toe and heel points to derive
        // the foot pressure value.
        var footPressure = AccumulatedFootPrintMaker.FindFootPressure(toeCenter, heelCenter, footCop);
        var footAngle = isLeftFootAngle 
            ? FindLeftFootAngle(toeCenter, heelCenter) 
            : FindRightFootAngle(toeCenter, heelCenter);

        return new FootprintOutlineAnalysis()
        {
            ToeCenter = toeCenter,
            HeelCenter = heelCenter,
            Angle = footAngle,
            Center = center,
            FootPressure = footPressure
        };
    }
    
    /// <summary>
    /// Calculates pressure stats directly from island samples.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static PressureStats CalculatePressureStatsDirectly(PressureIsland island)
    {
        // Null or empty islands give all-zero stats without touching the samples.
        if (island == null || island.Count == 0)
        {
            return new PressureStats(Length2d.Zero, 0, 0, 0, 0, 0, 0, 0);
        }
        
        // Values are gathered in the same pass so DescriptiveStatistics can give the median and
        // percentiles afterwards.
        var allValues = new double[island.Count];
        var valueIndex = 0;
        double sumX = 0, sumY = 0, sum = 0;
        double min = double.MaxValue;
        double max = double.MinValue;
        
        // Single traversal for all calculations
        island.ForEachComponents((_, _, value, position) =>
        {
            var doubleValue = (double)value;
            allValues[valueIndex++] = doubleValue;
            sumX += doubleValue * position.X.Meters;
            sumY += doubleValue * position.Y.Meters;
            sum += doubleValue;
            min = Math.Min(min, doubleValue);
            max = Math.Max(max, doubleValue);
        });
        
        // Pressure-weighted centre of the island's cell positions; it uses the same formula as the
        // dense centre but only over this island.
        var centerOfPressure = new Length2d(
            Length.FromMeters(sumX / sum),
            Length.FromMeters(sumY / sum)
        );
        
        var averagePressure = sum / island.Count;
        
        // Create descriptive statistics from array
        var stats = new DescriptiveStatistics(allValues);
        // Analyze must run before Result is read for the median and percentiles.
        stats.Analyze();
        
        return new PressureStats(
            centerOfPressure,
            sum,
            max,
            min,
            averagePressure,
            stats.Result.Median,
            stats.Result.Percentile(90),
            stats.Result.Percentile(10)
        );
    }
    
    /// <summary>
    /// Averages positions of cells in a band of rows starting at the island's smallest row and
    /// spanning 0.05 m of cell spacing. The band includes its last row.
    /// </summary>
    private static Length2d FindToeAreaCenterPoint(PressureIsland island, Length2d cellSpacing)
    {
        var diff = 0.05;
        // Convert.ToInt32 rounds to the nearest integer; with 0.01 m row spacing this gives 5, so
        // rows minRow through minRow+5 (six rows) are averaged.
        var numberOfIslandCellsForToeDiff = Convert.ToInt32(diff / cellSpacing.Y.Meters);
        var minRow = island.MinRow();
        var toeAreaUpperRow = minRow;
        var toeAreaLowerRow = toeAreaUpperRow + numberOfIslandCellsForToeDiff;
        
        var toeAreaSum = Length2d.Zero;
        var toeCount = 0;
        
        // Single traversal to calculate toe area center
        island.ForEachComponents((row, _, _, position) =>
        {
            if (row >= toeAreaUpperRow && row <= toeAreaLowerRow)
            {
                toeAreaSum += position;
                toeCount++;
            }
        });
        
        // This exception is caught in Create, which then logs and returns null for the frame.
        if (toeCount == 0)
        {
            throw new InvalidOperationException("No toe area samples found");
        }
        
        return toeAreaSum / toeCount;
    }
    
    /// <summary>
    /// Mirror of the toe search, using a 0.05 m band of rows ending at the island's largest row.
    /// </summary>
    private static Length2d FindHeelAreaCenterPoint(PressureIsland island, Length2d cellSpacing)
    {
        var diff = 0.05;
        var numberOfIslandCellsForHeelDiff = Convert.ToInt32(diff / cellSpacing.Y.Meters);
        var maxRow = island.MaxRow();
        var heelAreaLowerRow = maxRow;
        // With 0.01 m row spacing, the band covers rows maxRow−5 through maxRow.
        var heelAreaUpperRow = heelAreaLowerRow - numberOfIslandCellsForHeelDiff;
        
        var heelAreaSum = Length2d.Zero;
        var heelCount = 0;
        
        // Single traversal to calculate heel area center
        island.ForEachComponents((row, _, _, position) =>
        {
            if (row >= heelAreaUpperRow && row <= heelAreaLowerRow)
            {
                heelAreaSum += position;
                heelCount++;
            }
        });
        
        if (heelCount == 0)
        {
            throw new InvalidOperationException("No heel area samples found");
        }
        
        return heelAreaSum / heelCount;
    }
    
    #endregion
    
    #region Angle Calculations
    
    /// <summary>
    /// The mirror image of the left-foot angle, so a toe turned 45° one way gives +45° on the back
    /// foot and −45° on the front foot.
    /// </summary>
    private static Angle FindRightFootAngle(Length2d toeCenter, Length2d heelCenter)
    {
        return -FindLeftFootAngle(toeCenter, heelCenter);
    }

    /// <summary>
    /// The result equals 90° minus the heel-to-toe direction from atan2. A toe straight along +Y
    /// gives 0°, a toe at (+0.1 m, +0.1 m) from the heel gives 45°, and a toe straight along −Y
    /// gives 180°.
    /// </summary>
    private static Angle FindLeftFootAngle(Length2d toeCenter, Length2d heelCenter)
    {
        var x_changes = toeCenter.X - heelCenter.X;
        var angle = Angle.FromRadians(Math.Atan2((toeCenter.Y - heelCenter.Y).Meters, x_changes.Meters)) - Angle.FromDegrees(90);

        return -angle;
    }

    #endregion
}
