/*
 * Steps a user through onboarding slides from the model and reports the close to the model and to
 * listeners. Next, Previous and Close commands move CurrentSlide or close the guide. A
 * subscription on CurrentSlide refreshes the derived first/last flags, and Dispose ends it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Onboarding;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Onboarding;

namespace TelnoRen.ViewModel.General;

public sealed class OnboardingGuideVM : ReactiveObject, IOnboardingGuideVM
{
    public event EventHandler<EventArgs>? OnUserInteraction;

    private readonly DisposableGroup _cds = new();
    private readonly IOnboardingGuideModel _onboardingGuideModel;

    public OnboardingGuideVM(IOnboardingGuideModel onboardingGuideModel)
    {
        _onboardingGuideModel = onboardingGuideModel;

        Slides = _onboardingGuideModel.GetSlides();
        // Slides.First() needs at least one slide.
        _currentSlide = Slides.First();

        NextCommand = ReactiveCommand.Create(
            () =>
            {
                // Closing depends on Sequential equalling the slide count, not on position: with 4
                // slides, the slide whose Sequential is 4 closes the guide. Any other slide
                // advances one position by index.
                if (CurrentSlide.Sequential == Slides.Count)
                {
                    ClosePopup();
                }
                else
                {
                    CurrentSlide = Slides[Slides.IndexOf(CurrentSlide) + 1];
                }
            });

        // Moves one position back by index in Slides.
        PreviousCommand = ReactiveCommand.Create(() => CurrentSlide = Slides[Slides.IndexOf(CurrentSlide) - 1]);
        CloseCommand = ReactiveCommand.Create(ClosePopup);

        (this).WhenAnyValue(x => x.CurrentSlide)
            .SubCatchLog(_ =>
            {
                this.RaisePropertyChanged(nameof(IsFirstSlide));
                this.RaisePropertyChanged(nameof(IsLastSlide));
            })
            .AddTo(_cds);

        // Called without awaiting, so the constructor does not wait for tracking.
        _onboardingGuideModel.TrackOnboardingOpenedAsync();
    }

    public ObservableCollection<OnboardingSlide> Slides { get; }

    private OnboardingSlide _currentSlide;
    public OnboardingSlide CurrentSlide
    {
        get => _currentSlide;
        set => this.RaiseAndSetIfChanged(ref _currentSlide, value);
    }

    private bool _dontShowAgain;
    public bool DontShowAgain
    {
        get => _dontShowAgain;
        set => this.RaiseAndSetIfChanged(ref _dontShowAgain, value);
    }

    public bool IsFirstSlide => CurrentSlide == Slides.First();

    public bool IsLastSlide => CurrentSlide == Slides.Last();

    public ICommand NextCommand { get; }

    public ICommand PreviousCommand { get; }

    public ICommand CloseCommand { get; }

    public void UpdateDontShowAgainSetting()
    {
        // Only a checked box is sent to the model, and leaving it unchecked never turns the
        // setting back on.
        if (DontShowAgain)
        {
            _onboardingGuideModel.DontShowOnboardingGuide();
        }
    }

    /// <summary>
    /// Saves the setting and tracks the view before raising OnUserInteraction, which tells
    /// listeners that the guide has closed.
    /// </summary>
    private void ClosePopup()
    {
        UpdateDontShowAgainSetting();
        _onboardingGuideModel.TrackOnboardingViewedAsync(Slides.Count, DontShowAgain);
        OnUserInteraction?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _cds.Dispose();
    }
}
