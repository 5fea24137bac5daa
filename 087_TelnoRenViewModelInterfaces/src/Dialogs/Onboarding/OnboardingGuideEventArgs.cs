/*
 * Carries an onboarding guide view model, fixed at construction, to the handler that shows the
 * guide.
 */
namespace TelnoRen.ViewModel.Interfaces.Dialogs.Onboarding;

public sealed class OnboardingGuideEventArgs
{
    // ReSharper disable once InconsistentNaming
    public TelnoRen.ViewModel.Interfaces.Onboarding.IOnboardingGuideVM ViewModel { get; }


    public OnboardingGuideEventArgs(TelnoRen.ViewModel.Interfaces.Onboarding.IOnboardingGuideVM viewModel)
    {
        this.ViewModel = viewModel;
    }
}
