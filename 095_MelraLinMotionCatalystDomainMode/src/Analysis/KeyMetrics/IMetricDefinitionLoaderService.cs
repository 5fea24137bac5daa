/*
 * Loads metric definitions in three ways: asynchronously from one JSON file or a whole directory,
 * or synchronously from a JSON string. Each returns a read-only collection.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics
{
    public interface IMetricDefinitionLoaderService
    {
        Task<IReadOnlyCollection<IMetricDefinition>> LoadFromJsonFileAsync(string filePath);
        Task<IReadOnlyCollection<IMetricDefinition>> LoadFromDirectoryAsync(string directoryPath);
        IReadOnlyCollection<IMetricDefinition> LoadFromJson(string json);
    }
}
