namespace TelnoRen.Model.Interfaces.Onboarding;

/// <summary>
/// Generic message that signals to show the onboarding guide.
/// Zero-payload record.
/// </summary>
public sealed record OnboardingGuideMessage;
