using System.Collections.Generic;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.Model.Gui;

public static class DefaultDataBoxLists
{
    /// <summary>
    /// The live view defaults to balance first, with image as the fallback.
    /// </summary>
    public static IReadOnlyList<DataBoxType> ForLiveState { get; } =
    [
        DataBoxType.Balance,
        DataBoxType.Image
    ];

    /// <summary>
    /// The numbers in the trailing comments are not in ascending order, so this list is not sorted
    /// by them. The image types come last, so every non-image type is listed before them.
    /// </summary>
    public static IReadOnlyList<DataBoxType> ForPlaybackState { get; } =
    [
        DataBoxType.Assessment, // 2 - Metrics
        DataBoxType.Biomechanics, // 5 - Biomechanics
        DataBoxType.JointsScatterCumulative, // 7 - Joints Scatter Cumulative
        DataBoxType.MetricsScatterPlot, // 13 - Metrics Scatter Plot
        DataBoxType.MetricsStreamPlot, // 14 - Metrics Stream Plot
        DataBoxType.MetricsSurfacePlot, // 11 - Metrics Surface Plot
        DataBoxType.HeatmapCumulative, // 4 - Heatmap Cumulative
        DataBoxType.MotionPath, // 15 - Motion Path
        DataBoxType.MotionPathHeatmap, // 20 - Motion Path Heatmap
        DataBoxType.MotionPathCumulative, // 21 - Motion Path Cumulative
        DataBoxType.AssessmentControlLocationCumulative, // 16 - Assessment Control Location Cumulative
        DataBoxType.Heatmap, // 6 - Heatmap
        DataBoxType.JointsScatter, // 17 - Joints Scatter
        DataBoxType.MetricsScatter, // 18 - Metrics Scatter
        DataBoxType.Image, // 1 - Image
        DataBoxType.ImageCumulative // 26 - ImageCumulative
    ];
}
