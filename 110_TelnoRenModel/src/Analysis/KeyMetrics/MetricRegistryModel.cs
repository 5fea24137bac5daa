/*
 * Keeps metric definitions and metric calculations in two keyed caches and answers lookups and
 * filtered queries over them. The constructor fills the two caches differently. Definitions are
 * read from an embedded JSON resource on a background task. Calculations are instantiated by
 * reflection before the constructor returns. Callers should await WaitForInitializationAsync
 * before querying definitions, because earlier queries can see an empty or partly filled cache.
 * Every query method copies matching items into a new list at call time.
 */
using System.Reflection;
using DynamicData;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Analysis.KeyMetrics;

[UsedImplicitly]
public sealed class MetricRegistryModel : IMetricRegistryModel
{
    private bool _isDisposed;
    private readonly Task _initializationTask;

    /// <summary>
    /// Definitions are keyed by Id, so a later definition with an existing Id replaces the earlier
    /// one through AddOrUpdate.
    /// </summary>
    private readonly SourceCache<IMetricDefinition, string> _definitions =
        new(d => d.Id);

    /// <summary>
    /// Calculations are keyed by Name, and the lookup in GetCalculation depends on that key.
    /// </summary>
    private readonly SourceCache<IMetricCalculation, string> _calculations =
        new(p => p.Name);

    public MetricRegistryModel(IMetricDefinitionLoaderService metricDefinitionLoaderService)
    {
        // Reading and parsing run on the thread pool, so the constructor does not wait on resource
        // IO.
        _initializationTask = Task.Run(async () =>
        {
            var metricDefinitions = await LoadMetricDefinitions(metricDefinitionLoaderService).ConfigureAwait(false);

            // A null or empty result only logs a warning, and the task still completes
            // successfully with an empty cache.
            if (metricDefinitions is { Count: > 0 })
            {
                _definitions.AddOrUpdate(metricDefinitions);
                Log.Model.Info($"Loaded {metricDefinitions.Count} metric definitions");
            }
            else
            {
                Log.Model.Warn($"No metrics loaded");
            }
        });

        // Handle any initialization errors
        _initializationTask.ContinueWith(t =>
        {
            // Because of OnlyOnFaulted this continuation runs only on failure, and the fault still
            // reaches anyone who awaits the initialization task.
            if (t.IsFaulted)
            {
                Log.Model.Error(t.Exception, "Error when loading metric definitions.");
            }
        }, TaskContinuationOptions.OnlyOnFaulted);

        // This runs synchronously, so calculations are ready as soon as construction finishes,
        // unlike definitions.
        LoadMetricCalculations();
    }

    public Task WaitForInitializationAsync() => _initializationTask;

    private static async Task<IReadOnlyCollection<IMetricDefinition>> LoadMetricDefinitions(
        IMetricDefinitionLoaderService metricDefinitionLoaderService) =>
        await LoadDefaultKeyMetrics(metricDefinitionLoaderService).ConfigureAwait(false);

    private static async Task<IReadOnlyCollection<IMetricDefinition>> LoadDefaultKeyMetrics(
        IMetricDefinitionLoaderService metricDefinitionLoaderService)
    {
        var jsonString = await GetResource("definitions.json");
        return metricDefinitionLoaderService.LoadFromJson(jsonString);
    }

    private static async Task<string> GetResource(string fileName)
    {
        var foundationModelAssembly = typeof(IMetricCalculation).Assembly;
        // "definitions.json" maps to a fixed resource name, while any other name is built from the
        // assembly name, for example "x.json" becomes
        // "{assembly}.Analysis.KeyMetrics.Resources.x.json".
        var resourceName = fileName == "definitions.json"
            ? "Foundation.Catalog.Metrics"
            : $"{foundationModelAssembly.GetName().Name}.Analysis.KeyMetrics.Resources.{fileName}";

        var stream = foundationModelAssembly.GetManifestResourceStream(resourceName);

        try
        {
            // A missing resource throws here, which faults the initialization task and is logged
            // by the continuation.
            if (stream == null)
                throw new FileNotFoundException("Embedded resource not found").AddData(resourceName, nameof(resourceName));

            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }
        finally
        {
            if (stream != null)
                await stream.DisposeAsync();
        }
    }

    private void LoadMetricCalculations()
    {
        // The namespace match is exact, so types in deeper sub-namespaces are not picked up.
        var targetNamespace = typeof(IMetricCalculation).Namespace + ".Implementations";

        var metricCalculationTypes = Assembly.GetAssembly(typeof(IMetricCalculation))?.GetTypes()
            .Where(t => typeof(IMetricCalculation).IsAssignableFrom(t)
                        && t is { IsInterface: false, IsAbstract: false }
                        && t.Namespace == targetNamespace)
            .ToList();

        // This is null only when the assembly lookup fails, and an empty list simply adds nothing.
        if (metricCalculationTypes == null)
        {
            Log.Model.Warn("No metric calculations found");
            return;
        }

        foreach (var type in metricCalculationTypes)
        {
            try
            {
                // Activator needs a public parameterless constructor, and a type that fails is
                // logged and skipped so the remaining types still load.
                var instance = (IMetricCalculation?)Activator.CreateInstance(type);
                _calculations.AddOrUpdate(instance);
            }
            catch (Exception ex)
            {
                Log.Model.Error($"Failed to create instance of {type.Name}: {ex.Message}");
            }
        }
    }

    public IObservableCache<IMetricDefinition, string> Definitions => _definitions.AsObservableCache();
    public IObservableCache<IMetricCalculation, string> Calculations => _calculations.AsObservableCache();

    public IMetricDefinition? GetDefinition(string metricId)
    {
        // An empty id is rejected as well as null, while an unknown id returns null.
        if (string.IsNullOrEmpty(metricId))
            throw new ArgumentNullException(nameof(metricId));

        var optional = _definitions.Lookup(metricId);
        return optional.HasValue ? optional.Value : null;
    }

    public IMetricCalculation? GetCalculation(string metricCalculation)
    {
        if (string.IsNullOrEmpty(metricCalculation))
            throw new ArgumentNullException(nameof(metricCalculation));

        var optional = _calculations.Lookup(metricCalculation);
        return optional.HasValue ? optional.Value : null;
    }

    public IReadOnlyCollection<IMetricDefinition> GetDefinitionsByFilter(Func<IMetricDefinition, bool> filter)
    {
        ArgumentNullException.ThrowIfNull(filter, nameof(filter));

        // The filter runs over the items present at call time, and the returned list does not
        // follow later cache changes.
        return _definitions.Items.Where(filter).ToList();
    }

    public IReadOnlyCollection<IMetricDefinition> GetDefinitionsByCategory(MetricCategoryEnum category)
    {
        return _definitions.Items
            .Where(d => d.Categories.Contains(category))
            .ToList();
    }

    public IReadOnlyCollection<IMetricDefinition> GetDefinitionsByProvider(string providerName)
    {
        if (string.IsNullOrEmpty(providerName))
            throw new ArgumentNullException(nameof(providerName));

        // string.Equals compares ordinally and is case-sensitive, so provider names must match
        // exactly.
        return _definitions.Items
            .Where(d => d.DataSources.Any(source => source.Provider.Equals(providerName)))
            .ToList();
    }

    public IReadOnlyCollection<IMetricDefinition> GetDefinitionsByActivity(ActivityEnum activity)
    {
        return _definitions.Items
            .Where(d => d.ApplicableActivities.Contains(activity))
            .ToList();
    }

    public void Dispose()
    {
        // The flag makes a repeated Dispose call a no-op.
        if (_isDisposed) return;
        _isDisposed = true;
        _definitions.Dispose();
        _calculations.Dispose();
    }
}
