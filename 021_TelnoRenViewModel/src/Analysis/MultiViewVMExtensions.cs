using MotionCatalyst.Settings.Gui;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
///     Contains helpers for accessing analysis view modes given a multiview
/// </summary>
public static class MultiViewVMExtensions
{
    /// <summary>
    ///     Helper function for getting the correct <see cref="IViewModeEntryVM" /> from a given <see cref="ViewMode" /> value
    /// </summary>
    /// <param name="multiView"> MultiView </param>
    /// <param name="viewMode"> View Mode enumeration value </param>
    /// <returns> <see cref="IViewModeEntryVM" /> </returns>
    public static IViewModeEntryVM GetViewModeFromEnum(this IMultiViewVM multiView, ViewMode viewMode)
    {
        // An empty list has no fallback entry, so this fails fast instead of letting First() throw
        // a less descriptive error.
        if (!multiView.AnalysisViewModes.Any())
            throw new InvalidOperationException("MultiView.AnalysisViewModes can not be empty");

        // A view mode with no matching entry falls back to the first entry rather than returning
        // null.
        return multiView.AnalysisViewModes.FirstOrDefault(v => v.ViewMode == viewMode) ??
               multiView.AnalysisViewModes.First();
    }
}
