/*
 * Tracks which cells of a grid laid over the image have been covered by calibration points, and
 * with what pose quality, and decides whether a frame adds enough to be kept. Update makes two
 * passes over the frame's calibration points: the first counts points whose cell would improve by
 * at least the required difference; only if that count is high enough does the second pass merge
 * the new status into those cells and recompute Coverage. DeepCopy copies the grid array with
 * Clone and carries Coverage over.
 */
using System.Drawing;
using Emgu.CV.Aruco;

namespace MelraLin.Video.Filtering.CV;

internal sealed class LensCalibrationGrid(Size size, CalibrationConfig config)
{
    private readonly Size _size = size;
    private readonly CalibrationConfig _config = config;

    public double Coverage { get; private set; }

    /// <summary>
    /// The grid is sized from the config; the first index is X, the second Y.
    /// </summary>
    public CalibrationGridQualityStatus[,] Grid { get; private set; } = new CalibrationGridQualityStatus[config.GridSizeX, config.GridSizeY];

    public bool Update(IMarkersCurrentFrame markersCurrentFrame, CalibrationFrameQuality? calibrationFrameQuality)
    {
        var frameQualityValid = 0;
        
        var gridSizeX = Grid.GetLength(0);
        var gridSizeY = Grid.GetLength(1);
        
        foreach (var calibrationPoint in markersCurrentFrame.GetCalibrationPoints())
        {
            // A negative coordinate rejects the whole frame before any cell changes.
            if (calibrationPoint.Item2.X < 0 || calibrationPoint.Item2.Y < 0)
                return false;

            // The cell index is the point's fraction of the image size times the cell count,
            // floored; x=500 on a 1920-wide image with 10 cells gives 2.6, so cell 2.
            var gridCellX = (int)Math.Floor(calibrationPoint.Item2.X / _size.Width * gridSizeX);
            var gridCellY = (int)Math.Floor(calibrationPoint.Item2.Y / _size.Height * gridSizeY);

            // Points at or past the right or bottom edge fall outside the grid and are skipped.
            if (gridCellX >= gridSizeX || gridCellY >= gridSizeY)
                continue;

            var currentCalibrationGridQuality = Grid[gridCellX, gridCellY];
            // Because the test is strict, a cell keeps counting until its frame count exceeds
            // RequiredFramesPerCell.
            if (currentCalibrationGridQuality.NumberOfFrames > _config.RequiredFramesPerCell)
                continue;

            var newCalibrationGridQuality = CalibrationGridQualityStatus.FromFrame(calibrationFrameQuality, currentCalibrationGridQuality, _config);
            if (CalibrationGridQualityStatus.GetDiff(currentCalibrationGridQuality, newCalibrationGridQuality) < _config.RequiredQualityDifference)
                continue;

            frameQualityValid++;
        }

        // The count must exceed the threshold: with a threshold of 3, four improving points are
        // needed, and several points in one cell each count.
        if (frameQualityValid <= _config.RequiredNumberOfNewQualityFrames)
            return false;

        // Repeats the first pass's checks so only improving cells are merged; since the grid
        // changes during this pass, a second point in an already merged cell is compared against
        // the merged status.
        foreach (var calibrationPoint in markersCurrentFrame.GetCalibrationPoints())
        {
            var (gridCellX, gridCellY) = ((int)Math.Floor(calibrationPoint.Item2.X / _size.Width * gridSizeX), (int)Math.Floor(calibrationPoint.Item2.Y / _size.Height * gridSizeY));

            if (gridCellX >= gridSizeX || gridCellY >= gridSizeY)
                continue;

            var currentCalibrationGridQuality = Grid[gridCellX, gridCellY];

            if (currentCalibrationGridQuality.NumberOfFrames > _config.RequiredFramesPerCell)
                continue;

            var newCalibrationGridQuality = CalibrationGridQualityStatus.FromFrame(calibrationFrameQuality, currentCalibrationGridQuality, _config);
            var newCalibrationQualityDiff = CalibrationGridQualityStatus.GetDiff(currentCalibrationGridQuality, newCalibrationGridQuality);

            if (newCalibrationQualityDiff < _config.RequiredQualityDifference)
                continue;

            var mergedCalibrationGridQuality = CalibrationGridQualityStatus.Merge(currentCalibrationGridQuality, newCalibrationGridQuality);
            Grid[gridCellX, gridCellY] = mergedCalibrationGridQuality;
        }

        Coverage = CalcCoverage(Grid);
        return true;
    }

    /// <summary>
    /// Coverage is the mean CellQuality over all X times Y cells: 60 cells whose qualities sum to
    /// 15 give 0.25.
    /// </summary>
    private double CalcCoverage(CalibrationGridQualityStatus[,] calibrationQualityGrid)
    {
        var coveragePercent = 0.0;
        var maxCoverage = calibrationQualityGrid.Length;
        for (var x = 0; x < calibrationQualityGrid.GetLength(0); x++)
        for (var y = 0; y < calibrationQualityGrid.GetLength(1); y++)
        {
            var v = calibrationQualityGrid[x, y];
            coveragePercent += v.CellQuality;
        }

        return coveragePercent / maxCoverage;
    }

    public LensCalibrationGrid DeepCopy() =>
        new(_size, _config)
        {
            Grid = (CalibrationGridQualityStatus[,])Grid.Clone(),
            Coverage = Coverage
        };
}
