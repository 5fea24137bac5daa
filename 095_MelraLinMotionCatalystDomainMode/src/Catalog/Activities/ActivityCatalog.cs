namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities;

using MelraLin.DomainModel.Core;

/// <summary>
/// Complete catalog of all activities and their versions.
/// </summary>
public sealed class ActivityCatalog : IActivityCatalog
{
    /// <summary>
    /// Held by reference, not copied, so later changes to the caller's dictionary show through
    /// Activities.
    /// </summary>
    private readonly Dictionary<ActivityEnum, ActivityDefinition> _activities;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActivityCatalog"/> class.
    /// </summary>
    /// <param name="version">Catalog version.</param>
    /// <param name="activities">Dictionary of activities.</param>
    public ActivityCatalog(string version, Dictionary<ActivityEnum, ActivityDefinition> activities)
    {
        Version = version;
        _activities = activities;
    }

    /// <summary>
    /// Gets the catalog version.
    /// </summary>
    public string Version { get; }

    /// <summary>
    /// Gets all activities in the catalog.
    /// </summary>
    public IReadOnlyDictionary<ActivityEnum, ActivityDefinition> Activities => _activities;

    /// <summary>
    /// Gets an activity by enum value.
    /// </summary>
    public ActivityDefinition? GetActivity(ActivityEnum activity)
    {
        // Returns null for an activity with no entry, including ones the loader skipped as
        // unknown.
        return _activities.TryGetValue(activity, out var definition) ? definition : null;
    }
}
