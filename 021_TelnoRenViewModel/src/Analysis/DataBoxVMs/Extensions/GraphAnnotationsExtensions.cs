/*
 * Builds and toggles SciChart box annotations that shade the phases between bookmarks on a graph.
 * Phase intervals come from consecutive bookmark times plus the end of the display range, minus
 * the interval that starts at the "Takeoff" bookmark. Each box gets a numbered style key, which
 * the visibility toggle later finds with a regex.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Types;
using MoreLinq;
using MotionCatalyst.Settings.Gui;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.ViewModel.Analysis.DataBoxVMs.SciChart;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.Extensions;

public static partial class GraphAnnotationsExtensions {
    /// <summary>
    /// Adds nothing when graphParams is empty. Otherwise it appends one full-height box per phase,
    /// spanning X1 to X2 and Y from 0 to 1 in relative Y coordinates, drawn below the chart.
    /// </summary>
    public static void SetPhaseAnnotations(this ICollection<IAnnotationViewModel> annotationList, Optional<GraphParams[]> graphParams, BookmarkList bookmarks, List<DataBoxType> dataBoxTypes) {
        if (!graphParams.HasValue) {
            return;
        }

        var annotations = GetPhaseTimes(graphParams.Value.GetCombinedGraphParams(dataBoxTypes), bookmarks);
        foreach (var a in annotations) {
            // The style key number is the 1-based position of the interval, so the first phase
            // uses "Phase1AnnotationStyle".
            annotationList.Add(new BoxAnnotationViewModel {
                StyleKey = $"Phase{annotations.IndexOf(a) + 1}AnnotationStyle",
                AnnotationCanvas = AnnotationCanvas.BelowChart,
                CoordinateMode = AnnotationCoordinateMode.RelativeY,
                X1 = a.Start,
                X2 = a.End,
                Y1 = 0,
                Y2 = 1,
            });
        }
    }

    /// <summary>
    /// Hides or shows every annotation whose style key matches the phase pattern and leaves all
    /// other annotations untouched.
    /// </summary>
    public static void ChangePhaseAnnotationsVisibility(this ICollection<IAnnotationViewModel> annotationList, bool isVisible) {
        var r = PhaseStyleKeyRegex();
        annotationList.Where(w => r.IsMatch(w.StyleKey)).ForEach( f => f.IsHidden = !isVisible);
    }

    /// <summary>
    /// Example: bookmarks at 1.0 and 2.0 (Takeoff) with a range end of 3.0 give [1,2] and [2,3].
    /// The second interval starts at Takeoff and is removed, leaving [1,2]. With no bookmarks the
    /// list holds only the end time, so no intervals come out.
    /// </summary>
    private static List<TimeInterval> GetPhaseTimes(GraphParams combinedGraphParams, BookmarkList bookmarks) {
        var timeInterval = combinedGraphParams.SetRangeToDisplay(bookmarks);
        var bookmarkTimes = bookmarks.Select(s => s.Time).Append(timeInterval.End).ToList();
        var times = bookmarkTimes.Zip(bookmarkTimes.Skip(1), (start, end) => new TimeInterval(start, end)).ToList();
        var takeoffTime = bookmarks.FirstOrDefault(w => w.Name == "Takeoff");
        times.RemoveAll(w => takeoffTime != null && w.Start == takeoffTime.Time);
        return times;
    }

    /// <summary>
    /// Because \d* allows zero digits and the match is not anchored, keys such as
    /// "PhaseAnnotationStyle" or ones with extra text around the pattern also match.
    /// </summary>
    [GeneratedRegex("Phase(\\d*)AnnotationStyle")]
    private static partial Regex PhaseStyleKeyRegex();
} 
