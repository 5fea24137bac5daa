/*
 * A versioned catalog mapping each ActivityEnum to its ActivityDefinition, with a single-activity
 * lookup. Its loader builds one synchronously, asynchronously or from a JSON string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelraLin.DomainModel.Core;


namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities
{
    public interface IActivityCatalog
    {
        string Version { get; }
        IReadOnlyDictionary<ActivityEnum, ActivityDefinition> Activities { get; }

        ActivityDefinition GetActivity(ActivityEnum activity);
    }

    public interface IActivityCatalogLoaderService
    {
        IActivityCatalog Load();
        Task<IActivityCatalog> LoadAsync();
        IActivityCatalog LoadFromJson(string json);
    }
}
