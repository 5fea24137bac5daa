/*
 * Turns the recorded positions of one body joint into coloured 3D polylines for a motion-capture
 * view, split into golf-swing phases when bookmarks allow it. InitializeTrajectory picks the
 * active-analysis stream for the view's viewport and pairs its bookmarks with the joint's pose
 * list for the current timeline. Each paired emission is mapped through ToLineArray. Without the
 * three swing bookmarks, the whole path becomes one backswing-coloured line. With them, poses are
 * split by timestamp at the top-of-swing and impact ticks into backswing, downswing and
 * follow-through lines, and positions without a value are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using static TelnoRen.Model.Interfaces.Analysis.Bookmarks.BookmarkPresets.Golf;
using static MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.JointTrajectoryColors;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Keeps no per-trajectory state; each InitializeTrajectory call builds a separate stream bound to
/// this instance's viewport identifier.
/// </summary>
public sealed class MotionCaptureJointTrajectoryPlaybackModel : IMotionCaptureJointTrajectoryBaseModel, IDisposable
{
    private readonly IAnalysisPlaybackModel _analysisPlaybackModel;
    private readonly IMotionCapturePlaybackModel _motionCapturePlaybackModel;
    private readonly DataVisualViewIdentifier _dataVisualViewIdentifier;
    private readonly CompositeDisposable _cds = new();
    public MotionCaptureJointTrajectoryPlaybackModel(
        IAnalysisPlaybackModel analysisPlaybackModel,
        IMotionCapturePlaybackModel motionCapturePlaybackModel,
        DataVisualViewIdentifier dataVisualViewIdentifier)
    {
        _analysisPlaybackModel = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
        _motionCapturePlaybackModel = motionCapturePlaybackModel ?? throw new ArgumentNullException(nameof(motionCapturePlaybackModel));
        _dataVisualViewIdentifier = dataVisualViewIdentifier ?? throw new ArgumentNullException(nameof(dataVisualViewIdentifier));
    }
    public IObservable<Line[]> InitializeTrajectory(Halpe26Keypoint joint)
    {
        // Only viewports A and B map to an analysis stream; any other value throws here, when
        // InitializeTrajectory is called, before a stream is returned.
        IObservable<Optional<ITakeAnalysis>> activeAnalysis = _dataVisualViewIdentifier.ViewPort switch
        {
            ViewPort.A => _analysisPlaybackModel.ActiveAnalysisA,
            ViewPort.B => _analysisPlaybackModel.ActiveAnalysisB,
            _ => throw new ArgumentOutOfRangeException(nameof(_dataVisualViewIdentifier.ViewPort), "Cannot find active analysis  for viewport").AddData(_dataVisualViewIdentifier.ViewPort, "_dataVisualViewIdentifier.ViewPort")
        };
        // Bookmarks stay wrapped in Optional, and HasGolfSwingBookmarks treats an empty Optional
        // as having no swing bookmarks.
        var optionalBookmarks = activeAnalysis.SelectOpt(analysis => analysis.Bookmarks.Bookmarks);
        // CombineLatest emits nothing until both the pose stream and the bookmark stream have
        // produced a value. After that, the lines are rebuilt whenever either stream changes.
        return _motionCapturePlaybackModel.GetPosesForCurrentTimeLine(_dataVisualViewIdentifier, joint)
                .CombineLatest(optionalBookmarks, static (poses, bookmarks) => (poses, bookmarks))
                .Select(static onNext => ToLineArray(onNext.poses, onNext.bookmarks));
    }
    private static Line[] ToLineArray(IReadOnlyList<Position?> poses, Optional<BookmarkList> bookmarks)
    {
        // An empty pose list yields no lines at all, but a list holding only missing positions
        // still gets through and produces a line with zero points.
        return poses.Count == 0 ? [] : GetTrajectoryLines(poses, bookmarks);
    }
    private static Line[] GetTrajectoryLines(IReadOnlyList<Position?> poses, Optional<BookmarkList> bookmarks)
    {
        if (!HasGolfSwingBookmarks(bookmarks))
        {
            // No bookmarks — show entire trajectory as a single backswing-colored line
            return [new Line { Color = GetColor(JointTrajectoryColorsEnum.BackswingMotionColor), Points = ToPoint3DArray(poses) }];
        }
        return GetLinesForGolfSwing(poses, bookmarks.Value!);
    }
    private static Point3D[] ToPoint3DArray(IReadOnlyList<Position?> poses)
    {
        // Counts present positions first, so the array can be allocated at its exact size before
        // the second pass fills it.
        var count = 0;
        foreach (var pose in poses) { if (pose.HasValue) count++; }
        var points = new Point3D[count];
        var index = 0;
        foreach (var pose in poses)
        {
            if (pose.HasValue)
                points[index++] = new Point3D(pose.Value.X, pose.Value.Y, pose.Value.Z);
        }
        return points;
    }
    private static bool HasGolfSwingBookmarks(Optional<BookmarkList> bookmarks)
    {
        if (!bookmarks.HasValue)
            return false;
        var hasTakeAwayBookmark = false;
        var hasTopOfSwingBookmark = false;
        var hasImpactBookmark = false;
        foreach (var bookmark in bookmarks.Value!)
        {
            // A single default bookmark anywhere in the list makes the check fail, even if all
            // three swing bookmarks are present. Repeated bookmark types just set their flag
            // again.
            if (bookmark.IsDefault)
                return false;
            if (bookmark.TypeID.Equals(GolfSwing3PointsPreset.StartOfTakeAway.TypeID))
                hasTakeAwayBookmark = true;
            else if (bookmark.TypeID.Equals(GolfSwing3PointsPreset.TopOfSwing.TypeID))
                hasTopOfSwingBookmark = true;
            else if (bookmark.TypeID.Equals(GolfSwing3PointsPreset.Impact.TypeID))
                hasImpactBookmark = true;
        }
        return hasTakeAwayBookmark && hasTopOfSwingBookmark && hasImpactBookmark;
    }
    private static Line[] GetLinesForGolfSwing(IReadOnlyList<Position?> poses, BookmarkList bookmarks)
    {
        // First cannot fail here, because HasGolfSwingBookmarks already required both types. When
        // a type is repeated, the earliest in list order wins. The take-away time is not used for
        // splitting, so poses before it still count as backswing.
        var topOfSwingTicks = bookmarks.First(v => v.TypeID.Equals(GolfSwing3PointsPreset.TopOfSwing.TypeID)).Time.Ticks;
        var impactTicks = bookmarks.First(v => v.TypeID.Equals(GolfSwing3PointsPreset.Impact.TypeID)).Time.Ticks;
        // Count points per section
        var backswingCount = 0;
        var downswingCount = 0;
        var followThroughCount = 0;
        foreach (var pose in poses)
        {
            if (!pose.HasValue) continue;
            var ticks = pose.Value.TimestampTicks;
            // With top-of-swing at 100 ticks and impact at 200: a pose at 50 is backswing, 100 is
            // downswing, and 200 is follow-through, so each boundary tick goes to the later phase.
            // If impact is not later than top-of-swing, downswing stays empty.
            if (ticks < topOfSwingTicks)
                backswingCount++;
            else if (ticks < impactTicks)
                downswingCount++;
            else
                followThroughCount++;
        }
        // Build pre-sized arrays for each section
        var backswingPoints = backswingCount > 0 ? new Point3D[backswingCount] : null;
        // A null array marks an empty phase. The second pass repeats the same comparisons as the
        // counting pass, so no index can pass its array's length.
        var downswingPoints = downswingCount > 0 ? new Point3D[downswingCount] : null;
        var followThroughPoints = followThroughCount > 0 ? new Point3D[followThroughCount] : null;
        var backswingIndex = 0;
        var downswingIndex = 0;
        var followThroughIndex = 0;
        foreach (var pose in poses)
        {
            if (!pose.HasValue) continue;
            var breadcrumb = pose.Value;
            var point = new Point3D(breadcrumb.X, breadcrumb.Y, breadcrumb.Z);
            if (breadcrumb.TimestampTicks < topOfSwingTicks)
                backswingPoints![backswingIndex++] = point;
            else if (breadcrumb.TimestampTicks < impactTicks)
                downswingPoints![downswingIndex++] = point;
            else
                followThroughPoints![followThroughIndex++] = point;
        }
        // Close the gap between sections by appending the first point of the next section
        var backswingLine = backswingPoints;
        // Joins the lines by giving backswing one extra point, the first downswing point. For
        // example, 3 backswing points become a 4-point line. When downswing is empty, no join is
        // made to follow-through.
        if (backswingPoints != null && downswingPoints != null)
        {
            backswingLine = new Point3D[backswingCount + 1];
            Array.Copy(backswingPoints, backswingLine, backswingCount);
            backswingLine[backswingCount] = downswingPoints[0];
        }
        var downswingLine = downswingPoints;
        if (downswingPoints != null && followThroughPoints != null)
        {
            downswingLine = new Point3D[downswingCount + 1];
            Array.Copy(downswingPoints, downswingLine, downswingCount);
            downswingLine[downswingCount] = followThroughPoints[0];
        }
        // Build only non-empty lines
        var lines = new Line[(backswingPoints != null ? 1 : 0) + (downswingPoints != null ? 1 : 0) + (followThroughPoints != null ? 1 : 0)];
        var lineIndex = 0;
        if (backswingLine != null)
            lines[lineIndex++] = new Line { Color = GetColor(JointTrajectoryColorsEnum.BackswingMotionColor), Points = backswingLine };
        if (downswingLine != null)
            lines[lineIndex++] = new Line { Color = GetColor(JointTrajectoryColorsEnum.DownswingMotionColor), Points = downswingLine };
        // Follow-through is the last phase, so it gets no joining point and uses its point array
        // directly.
        if (followThroughPoints != null)
            lines[lineIndex] = new Line { Color = GetColor(JointTrajectoryColorsEnum.FollowThroughMotionColor), Points = followThroughPoints };
        return lines;
    }
    public void Dispose()
    {
        _cds?.Dispose();
    }
}
