using System;
using System.Linq;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// Extension methods for IMultiViewVM to handle view mode conversions
    /// </summary>
    public static class MultiViewVMExtensions
    {
        /// <summary>
        /// Gets the IViewModeEntryVM that corresponds to the given ViewMode enum value
        /// </summary>
        /// <param name="multiView">The MultiViewVM instance</param>
        /// <param name="viewMode">The ViewMode enum value to find</param>
        /// <returns>The corresponding IViewModeEntryVM</returns>
        /// <exception cref="InvalidOperationException">Thrown when AnalysisViewModes is empty</exception>
        public static IViewModeEntryVM GetViewModeFromEnum(this IMultiViewVM multiView, ViewMode viewMode)
        {
            // Fail fast when there are no modes, because the fallback to First() below would
            // otherwise throw a less descriptive error. A null AnalysisViewModes is not guarded
            // and throws here.
            if (!multiView.AnalysisViewModes.Any())
            {
                throw new InvalidOperationException($"MultiView.AnalysisViewModes can not be empty");
            }

            // Find the matching view mode entry
            var matchingViewMode = multiView.AnalysisViewModes.FirstOrDefault(v => v.ViewMode == viewMode);

            // If we find a match, return it; otherwise return the first available view mode
            return matchingViewMode ?? multiView.AnalysisViewModes.First();
        }
    }
}
