namespace MelraLin.DomainModel.Core;

/// <summary>
/// Definition of a sport from the sports catalog.
/// </summary>
public sealed record SportDefinition
{
    public SportEnum Sport { get; init; }

    public string Label { get; init; } = string.Empty;

    /// <summary>
    /// True when the sport offers activities to choose from.
    /// </summary>
    public bool HasActivities { get; init; }

    /// <summary>
    /// Keys of the sport's activities in the activities catalog.
    /// </summary>
    public IReadOnlyList<string> Activities { get; init; } = [];

    /// <summary>
    /// Key of the activity chosen when the sport is picked; null when there is none.
    /// </summary>
    public string? DefaultActivity { get; init; }
}
