/*
 * Draws shaded phase bands on a chart and toggles their visibility. SetPhaseAnnotations turns the
 * bookmark times into intervals through GetPhaseTimes and adds one box annotation per interval,
 * with a numbered style key. ChangePhaseAnnotationsVisibility later finds those boxes again by
 * matching the same style-key pattern, so the two methods must agree on the key format.
 */
using System.Collections.Generic;
using DynamicData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using TelnoRen.Model.Interfaces.Analysis;
using MoreLinq;
using System.Text.RegularExpressions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using System.Linq;
using System;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs.Extensions;

public static partial class GraphAnnotationsExtensions
{
    public static void SetPhaseAnnotations(this ICollection<IAnnotationViewModel> annotationList,
        DynamicData.Kernel.Optional<GraphParams[]> graphParams, BookmarkList bookmarks, List<DataBoxType> dataBoxTypes)
    {
        // With no graph parameters there is no range to end the last phase, so no annotations are
        // added.
        if (!graphParams.HasValue)
        {
            return;
        }

        var phaseTimes = GetPhaseTimes(graphParams.Value.GetCombinedGraphParams(dataBoxTypes), bookmarks);

        foreach (var phaseTime in phaseTimes)
        {
            // RelativeY with Y1 = 0 and Y2 = 1 makes the box span the full chart height, while X1
            // and X2 stay in data units. BelowChart draws it behind the series.
            annotationList.Add(new BoxAnnotationViewModel
            {
                StyleKey = $"Phase{phaseTimes.IndexOf(phaseTime) + 1}AnnotationStyle",
                AnnotationCanvas = AnnotationCanvas.BelowChart,
                CoordinateMode = AnnotationCoordinateMode.RelativeY,
                X1 = phaseTime.Start,
                X2 = phaseTime.End,
                Y1 = 0,
                Y2 = 1
            });
        }
    }

    public static void ChangePhaseAnnotationsVisibility(this ICollection<IAnnotationViewModel> annotationList, bool isVisible)
    {
        // The pattern is not anchored, so any style key containing the phase text matches,
        // whatever its number.
        var match = PhaseStyleKeyRegex();
        annotationList
            .Where(w => match.IsMatch(w.StyleKey))
            .ForEach(f =>
            {
                // Only the hidden flag changes; the annotations stay in the list and keep their
                // positions.
                f.IsHidden = !isVisible;
            });
    }

    static List<TimeInterval> GetPhaseTimes(GraphParams combinedGraphParams, BookmarkList bookmarks)
    {
        var visibleGraphRange = combinedGraphParams.SetRangeToDisplay(bookmarks);

        // The end of the visible range is appended so that the last bookmark also gets a closing
        // boundary.
        var bookmarksTimes = bookmarks.Select(s => s.Time).Append(visibleGraphRange.End).ToList();

        // Consecutive times are paired. For example, bookmarks at 1, 3 and 5 with a range end of 8
        // give (1,3), (3,5) and (5,8). With no bookmarks there is only one time, so no intervals
        // are produced.
        var phaseTimes = bookmarksTimes
            .Zip(bookmarksTimes.Skip(1), (start, end) => new TimeInterval(start, end)).ToList();

        var takeoffTime = bookmarks.FirstOrDefault(w => w.Name == "Takeoff");

        // Any interval that starts at the Takeoff bookmark is dropped, which removes the phase
        // after takeoff. The remaining bands are numbered by their position in this shortened
        // list.
        phaseTimes.RemoveAll(w => takeoffTime != null && w.Start == takeoffTime.Time);

        return phaseTimes;
    }

    [GeneratedRegex("Phase(\\d*)AnnotationStyle")]
    private static partial Regex PhaseStyleKeyRegex();
}
