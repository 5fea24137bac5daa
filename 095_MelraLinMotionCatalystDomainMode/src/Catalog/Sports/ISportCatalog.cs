/*
 * A versioned catalog mapping SportEnum to SportDefinition, with a single-sport lookup and a query
 * for sports that have activities. Its loader builds it asynchronously or from a JSON string.
 */
using MelraLin.DomainModel.Core;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Sports
{
    public interface ISportCatalog
    {
        string Version { get; }
        IReadOnlyDictionary<SportEnum, SportDefinition> Sports { get; }

        SportDefinition GetSport(SportEnum sport);

        IEnumerable<SportDefinition> GetSportsWithActivities();
    }

    public interface ISportCatalogLoaderService
    {
        Task<ISportCatalog> LoadAsync();
        ISportCatalog LoadFromJson(string json);
    }
}
