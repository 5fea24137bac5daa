/*
 * Holds a version string and a lookup of sport definitions by SportEnum. GetSport returns the
 * lookup's default for a sport with no entry, and GetSportsWithActivities keeps only the
 * definitions whose HasActivities flag is set.
 */
using MelraLin.DomainModel.Core;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Sports;

/// <summary>
/// Immutable sport catalog implementation.
/// </summary>
public sealed class SportCatalog : ISportCatalog
{
    private readonly Dictionary<SportEnum, SportDefinition> _sports;

    public SportCatalog(string version, Dictionary<SportEnum, SportDefinition> sports)
    {
        Version = version;
        _sports = sports;
    }

    public string Version { get; }

    public IReadOnlyDictionary<SportEnum, SportDefinition> Sports => _sports;

    public SportDefinition? GetSport(SportEnum sport)
    {
        return _sports.GetValueOrDefault(sport);
    }

    public IEnumerable<SportDefinition> GetSportsWithActivities()
    {
        return _sports.Values.Where(s => s.HasActivities);
    }
}
