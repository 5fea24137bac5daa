/*
 * Drives a slide-based onboarding guide: a slide collection with a nullable current slide, first
 * and last flags for navigation, next, previous and close commands, a user-interaction event, and
 * a don't-show-again flag applied through UpdateDontShowAgainSetting.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Onboarding;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.ViewModel.Interfaces.Onboarding;

public interface IOnboardingGuideVM
{
    bool DontShowAgain { get; set; }
    ObservableCollection<OnboardingSlide> Slides { get; }
    OnboardingSlide? CurrentSlide { get; set; }
    bool IsFirstSlide { get; }
    bool IsLastSlide { get; }
    
    ICommand NextCommand { get; }
    ICommand PreviousCommand { get; }
    ICommand CloseCommand { get; }
    
    event EventHandler<EventArgs>? OnUserInteraction;

    void UpdateDontShowAgainSetting();
}
