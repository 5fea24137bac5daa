namespace TelnoRen.Model.Interfaces.Onboarding;

/// <summary>
/// Interface for managing the onboarding guide
/// </summary>
public interface IOnboardingGuideModel
{
    /// <summary>
    /// Gets all available onboarding slides
    /// </summary>
    System.Collections.ObjectModel.ObservableCollection<OnboardingSlide> GetSlides();

    /// <summary>
    /// Checks if the onboarding guide should be shown (hasn't been seen before)
    /// </summary>
    bool CheckShouldShowOnboardingGuide();

    /// <summary>
    /// Marks the onboarding guide as seen so it won't be shown again
    /// </summary>
    bool DontShowOnboardingGuide();

    /// <summary>
    /// Track onboarding guide opened event with analytics
    /// </summary>
    Task TrackOnboardingOpenedAsync();

    /// <summary>
    /// Track onboarding guide viewed event with analytics
    /// </summary>
    Task TrackOnboardingViewedAsync(int slideCount, bool dontShowAgain);
}
