using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for lesson module features and capabilities.
/// Controls availability of recording and lesson-related functionality.
/// </summary>
public interface ILessonFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables lesson recording functionality from take review.
    /// Controls visibility of the "Add to Lesson Recording" menu option in take review right-click context menu.
    /// </summary>
    IObservableProperty<bool> IsRecordVisible { get; }
}
