/*
 * Backs the onboarding guide. It reads a settings flag that decides whether the guide appears and
 * lets the user turn that flag off. It hands out one fixed slide list and records feature-usage
 * analytics when the guide is opened and when slides are viewed. The slide list is static, so
 * every instance returns the same collection. Both tracking methods return without recording
 * anything when no analytics factory was supplied.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Onboarding;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TelnoRen.Model.Onboarding;

public sealed class OnboardingGuideModel : IOnboardingGuideModel
{
    private ISettingsModel _settingsModel;
    /// <summary>
    /// Declared nullable, and the tracking methods check it for null before each use.
    /// </summary>
    private readonly ICollectAnalyticsFactory? _analyticsFactory;

    public OnboardingGuideModel(ISettingsModel settingsModel, ICollectAnalyticsFactory analyticsFactory)
    {
        this._settingsModel = settingsModel;
        this._analyticsFactory = analyticsFactory;
    }

    public bool CheckShouldShowOnboardingGuide()
    {
        return _settingsModel.General.ShowOnboardingGuide;
    }

    /// <summary>
    /// Writes false to ShowOnboardingGuide through UpdateAndSaveIfNeeded and passes on that
    /// method's bool result.
    /// </summary>
    public bool DontShowOnboardingGuide()
    {
        return _settingsModel.General.UpdateAndSaveIfNeeded(settings => settings.ShowOnboardingGuide, false);
    }

    /// <summary>
    /// Returns the same static instance on every call, so a change made by one caller is seen by
    /// every other caller.
    /// </summary>
    public ObservableCollection<OnboardingSlide> GetSlides() => Slides;

    /// <summary>
    /// Eight slides numbered 1 to 8, each with a title, body lines and an identifier in number-name
    /// form. Empty strings are list entries of their own, placed between paragraphs. Slide 1 lists
    /// the titles of slides 2 to 8 in the same order.
    /// </summary>
    private static readonly ObservableCollection<OnboardingSlide> Slides = new()
    {
        new OnboardingSlide(1, "How to use TelnoRen",
            new List<string>
            {
                "A brief walkthrough of essential features:",
                "",
                " 1. Capture",
                " 2. Explorer",
                " 3. Layout",
                " 4. Drawing tools",
                " 5. Motion Capture",
                " 6. Settings",
                " 7. Record lesson"
            },
            "1-HowToUse"),
        new OnboardingSlide(2, "Capture",
            new List<string>
            {
                "Enter capture mode by clicking the Capture button in the top bar or via the Quick Start menu.",
                "",
                "Start recording with an automatic trigger selected in Capture Options or by clicking Manual Trigger."
            },
            "2-Capture"),
        new OnboardingSlide(3, "Explorer",
            new List<string>
            {
                "This is the storage space for all your recordings and sessions.",
                "",
                "Enter Explorer by clicking the Explorer button in the top bar or via the Quick Start menu."
            },
            "3-Explorer"),
        new OnboardingSlide(4, "Layout",
            new List<string>
            {
                "Choose from a variety of different layouts."
            },
            "4-Layout"),
        new OnboardingSlide(5, "Drawing Tools",
            new List<string>
            {
                "You can draw lines, arrows, circles, measure angles and much more with the tools on the left side panel."
            },
            "5-DrawingTools"),
        new OnboardingSlide(6, "Motion Capture",
            new List<string>
            {
                "Track movement and analyze key metrics using motion capture tools."
            },
            "6-MotionCapture"),
        new OnboardingSlide(7, "Settings",
            new List<string>
            {
                "This is where you can configure the following settings:",
                "",
                " • General",
                " • Video & Capture",
                " • Cameras",
                " • Hardware",
                " • Screen",
                " • Lesson & Sharing"
            },
            "7-Settings"),
        new OnboardingSlide(8, "Record Lesson",
            new List<string>
            {
                "Take a screen recording of your session and share it with your coach, students or friends."
            },
            "8-RecordLesson")
    };

    /// <summary>
    /// Records one OpenSlideShow event per call.
    /// </summary>
    public async Task TrackOnboardingOpenedAsync()
    {
        if (_analyticsFactory is null)
        {
            return;
        }

        await _analyticsFactory.CreateForFeatureUsage().CollectFeatureUsageAsync(
            FeatureUsageCategoryEnum.Ui,
            FeatureUsageEnum.OnboardingGuide,
            FeatureUsageActionEnum.OpenSlideShow);
    }

    /// <summary>
    /// Example: slideCount 5 and dontShowAgain true send the extra strings "Slides: 5" and "Dont
    /// Show Again: True".
    /// </summary>
    public async Task TrackOnboardingViewedAsync(int slideCount, bool dontShowAgain)
    {
        if (_analyticsFactory is null)
        {
            return;
        }

        await _analyticsFactory.CreateForFeatureUsage().CollectFeatureUsageAsync(
            FeatureUsageCategoryEnum.Ui,
            FeatureUsageEnum.OnboardingGuide,
            FeatureUsageActionEnum.ViewSlide,
            $"Slides: {slideCount}",
            $"Dont Show Again: {dontShowAgain}");
    }
}
