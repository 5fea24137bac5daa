namespace TelnoRen.ViewModel.Interfaces.Assessment;

/// <summary>
/// A named subset of an activity's DataBoxes.
/// </summary>
public interface IAssessmentDataBoxSubViewVM
{
    /// <summary>
    /// Display name of the sub-view.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// When true, every DataBox on the activity is part of this sub-view's
    /// highlight.
    /// </summary>
    bool HighLightAll { get; }
}
