/*
 * Collects the detected markers of accepted frames for later calibration, together with the
 * coverage grid that decides acceptance. Update asks LensCalibrationGrid whether the frame adds
 * enough; CalibrationState is rebuilt either way so drawing shows the current pose and coverage,
 * but corners, IDs and the per-frame count are only appended when the frame is accepted, plus
 * ChArUco corners and IDs for ChArUco boards. Reset empties the collected vectors but keeps the
 * grid, and DeepCopy builds a separate snapshot.
 */
using System.Drawing;
using System.Numerics;
using Emgu.CV;
using Emgu.CV.Util;
using MelraLin.Video.Core;

namespace MelraLin.Video.Filtering.CV;

public sealed class MarkerCalibrationState : IDisposable
{
    private readonly LensCalibrationGrid _lensCalibrationGrid;
    private bool _isDisposed;

    /// <summary>
    /// The first state has the empty grid, no frame quality and zero coverage.
    /// </summary>
    public MarkerCalibrationState(Size size, CalibrationConfig calibrationConfig)
    {
        AllCorners = new VectorOfMat();
        AllCornersCharuco = new VectorOfMat();
        AllIds = new VectorOfInt();
        AllIdsCharuco = new VectorOfMat();
        MarkerCounterPerFrame = new VectorOfInt();
        _lensCalibrationGrid = new LensCalibrationGrid(size, calibrationConfig);
        CalibrationState = new CalibrationState(_lensCalibrationGrid.Grid, null, 0.0);
    }

    /// <summary>
    /// Used only by DeepCopy; it keeps the vectors, grid and state it is given.
    /// </summary>
    private MarkerCalibrationState(VectorOfMat allCorners, VectorOfMat allCornersCharuco, VectorOfInt allIds, VectorOfMat allIdsCharuco, VectorOfInt markerCounterPerFrame, LensCalibrationGrid lensCalibrationGrid, CalibrationState calibrationState)
    {
        AllCorners = allCorners;
        AllCornersCharuco = allCornersCharuco;
        AllIds = allIds;
        AllIdsCharuco = allIdsCharuco;
        MarkerCounterPerFrame = markerCounterPerFrame;
        _lensCalibrationGrid = lensCalibrationGrid;
        CalibrationState = calibrationState;
    }

    public VectorOfMat AllCorners { get; }

    public VectorOfMat AllCornersCharuco { get; }

    public VectorOfInt AllIds { get; }

    public VectorOfMat AllIdsCharuco { get; }

    public VectorOfInt MarkerCounterPerFrame { get; }

    public CalibrationState CalibrationState { get; private set; }

    public bool Update(IMarkersCurrentFrame markersCurrentFrame, CalibrationFrameQuality? calibrationFrameQuality, BoardTypeEnum boardType)
    {
        // A rejected frame still updates CalibrationState with its pose, but nothing is collected.
        if (!_lensCalibrationGrid.Update(markersCurrentFrame, calibrationFrameQuality))
        {
            CalibrationState = new CalibrationState(_lensCalibrationGrid.Grid, calibrationFrameQuality, _lensCalibrationGrid.Coverage);
            return false;
        }
        // Die grafische Darstellung

        CalibrationState = new CalibrationState(_lensCalibrationGrid.Grid, calibrationFrameQuality, _lensCalibrationGrid.Coverage);

        // eingehende Muster übernehmen

        AllCorners.Push(markersCurrentFrame.MarkerCorners);
        AllIds.Push(markersCurrentFrame.MarkerIDs);
        // Stores this frame's marker count, one entry per accepted frame.
        MarkerCounterPerFrame.Push([markersCurrentFrame.MarkerCorners.Size]);

        // The casts require a MarkersCurrentFrameCharuco whenever boardType is Charuco; any other
        // frame type throws InvalidCastException.
        if (boardType == BoardTypeEnum.Charuco)
        {
            AllCornersCharuco.Push(((MarkersCurrentFrameCharuco)markersCurrentFrame).CharucoCorners);
            AllIdsCharuco.Push(((MarkersCurrentFrameCharuco)markersCurrentFrame).CharucoIDS);
        }

        return true;
    }

    /// <summary>
    /// The grid and CalibrationState are left as they are, so coverage keeps its progress after a
    /// reset.
    /// </summary>
    public void Reset()
    {
        AllCorners.Clear();
        AllCornersCharuco.Clear();
        AllIds.Clear();
        AllIdsCharuco.Clear();
        MarkerCounterPerFrame.Clear();
    }

    /// <summary>
    /// The ChArUco corners and IDs are copied into new Mats with CopyTo, and IDs and per-frame
    /// counts go through managed arrays. The grid is copied and a new CalibrationState is built
    /// from the copy, sharing the current frame quality object.
    /// </summary>
    public MarkerCalibrationState DeepCopy()
    {
        // AllCorners
        var allCornersCopy = new VectorOfMat();
        for (var i = 0; i < AllCorners.Size; i++)
        {
            var originalMat = AllCorners[i];
            allCornersCopy.Push(originalMat);
        }

        // AllCornersCharuco
        var allCornersCharucoCopy = new VectorOfMat();
        for (var i = 0; i < AllCornersCharuco.Size; i++)
        {
            var originalMat = new Mat();
            AllCornersCharuco[i].CopyTo(originalMat);
            allCornersCharucoCopy.Push(originalMat);
        }

        // AllIds
        var allIdsCopy = new VectorOfInt(AllIds.ToArray());

        // AllIdsCharuco
        var allIdsCharucoCopy = new VectorOfMat();
        for (var i = 0; i < AllIdsCharuco.Size; i++)
        {
            var originalMat = new Mat();
            AllIdsCharuco[i].CopyTo(originalMat);
            allIdsCharucoCopy.Push(originalMat);
        }

        // MarkerCounterPerFrame
        var counterCopy = new VectorOfInt(MarkerCounterPerFrame.ToArray());

        // LensCalibrationGrid + CalibrationState
        var gridCopy = _lensCalibrationGrid.DeepCopy();
        var stateCopy = new CalibrationState(gridCopy.Grid, CalibrationState.CalibrationFrameQuality, gridCopy.Coverage);

        return new MarkerCalibrationState(allCornersCopy, allCornersCharucoCopy, allIdsCopy, allIdsCharucoCopy, counterCopy, gridCopy, stateCopy);
    }

    /// <summary>
    /// Releases the five native vectors; the flag is set in the finally so a second call returns
    /// early.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            AllIds.Dispose();
            AllCorners.Dispose();

            AllIdsCharuco.Dispose();
            AllCornersCharuco.Dispose();

            MarkerCounterPerFrame.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
