namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "STRENGTH" activity category.
/// Controls availability of strength training analysis tasks.
/// </summary>
public interface IStrengthActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "ISOMETRIC MID THIGH PULL" task.
    /// Controls visibility of;
    /// ClinicalWorkup
    /// </summary>
    IObservable<bool> IsIsometricMidThighPullEnabled { get; }

    /// <summary>
    /// Enables access to the "PLYO PUSH UP" task.
    /// Controls visibility of;
    /// Plyo
    /// </summary>
    IObservable<bool> IsPlyoPushUpEnabled { get; }

    /// <summary>
    /// Enables access to the "PUSH UP" task.
    /// Controls visibility of;
    /// Strength
    /// </summary>
    IObservable<bool> IsPushUpEnabled { get; }

    /// <summary>
    /// Enables access to the "SQUAT" task.
    /// Controls visibility of;
    /// Strength
    /// </summary>
    IObservable<bool> IsSquatEnabled { get; }

    /// <summary>
    /// Enables access to the "DEADLIFT" task.
    /// Controls visibility of;
    /// Strength
    /// </summary>
    IObservable<bool> IsDeadliftEnabled { get; }

    /// <summary>
    /// Enables access to the "CLEAN" task.
    /// Controls visibility of;
    /// Strength
    /// </summary>
    IObservable<bool> IsCleanEnabled { get; }

    /// <summary>
    /// Enables access to the "SNATCH" task.
    /// Controls visibility of;
    /// Strength
    /// </summary>
    IObservable<bool> IsSnatchEnabled { get; }
}
