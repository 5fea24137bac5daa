using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Onboarding;

public sealed record OnboardingSlide(int Sequential, string Title, IList<string> Descriptions, string ImagePath)
{
    /// <summary>
    /// Order to display in Slide
    /// </summary>
    public int Sequential { get; set; } = Sequential;
    /// <summary>
    /// Title of the Slide
    /// </summary>
    public string Title { get; set; } = Title;
    /// <summary>
    /// List of Descriptions to display in the Slide
    /// </summary>
    public IList<string> Descriptions { get; set; } = Descriptions;
    /// <summary>
    /// Image path for the given slide
    /// </summary>
    public string ImagePath
    {
        // The getter turns the stored name into a full pack URI, e.g. "swing1" becomes
        // ".../Onboarding/swing1.png", so setting the value read back from here nests the path
        // twice.
        get => $"pack://application:,,,/MotionCatalyst.Present;component/Resources/Onboarding/{_imagePath}.png";
        set => _imagePath = value;
    }

    /// <summary>
    /// Holds only the bare name given to the constructor or setter.
    /// </summary>
    private string _imagePath = ImagePath;
}
