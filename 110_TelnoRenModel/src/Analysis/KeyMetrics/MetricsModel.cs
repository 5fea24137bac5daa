/*
 * Keeps per-category caches of metric statistics that registered providers compute, and recomputes
 * them when the activity, the bookmark list or the set of providers changes. The constructor joins
 * the data view's activity, the bookmarks and the provider cache into one stream handled on the
 * default scheduler. Add and Remove entries in each provider changeset build or tear down that
 * provider's subscriptions, which push computed statistics into the category caches. Each metric
 * resolves its data sources through providers, its locations through the activity's bookmark
 * preset and a named calculation from the registry, then gets a range check. MetricsCombined
 * merges the category caches, and IsBusy joins the model's own flag with the providers' busy
 * streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Calculations;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.DataSources;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Locations;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Utilities;
using IBookmarksModel = TelnoRen.Model.Interfaces.Analysis.Bookmarks.IBookmarksModel;

namespace TelnoRen.Model.Analysis.KeyMetrics;

public sealed class MetricsModel : IMetricsModel, IDisposable
{
    private readonly IMetricRegistryModel _metricRegistryModel;
    private readonly ISchedulers _schedulers;
    /// <summary>
    /// Read on the default scheduler inside HandleProviderChange and SetBusy, and set by Dispose,
    /// which may run on another thread.
    /// </summary>
    private volatile bool _isDisposed;
    /// <summary>
    /// Activity and bookmarks seen by the previous HandleProviderChange call; null until the first
    /// call, so that call does no full recompute beyond the Add entries in its changeset.
    /// </summary>
    private (ActivityEnum, BookmarkList)? _lastInputs;

    /// <summary>
    /// One cache per category, keyed by definition Id; a metric with several categories is stored
    /// in each of those caches.
    /// </summary>
    private readonly Dictionary<MetricCategoryEnum, SourceCache<IBaseStatistic, string>> _metricsForCategory = new();
    private readonly SourceCache<IMetricProvider, string> _providers = new(p => p.ProviderId);
    /// <summary>
    /// Subscriptions feeding one provider's metrics, keyed by ProviderId; replaced whenever that
    /// provider is reinitialized and disposed when it is removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, DisposableGroup> _providerSubs = new();
    /// <summary>
    /// Starts true, so IsBusy reports busy until the first HandleProviderChange finishes and clears
    /// it.
    /// </summary>
    private readonly BehaviorSubject<bool> _isBusyObs = new(true);
    private readonly DisposableGroup _cds = new();

    public MetricsModel(
        IMetricRegistryModel metricRegistryModel,
        ITakeDataView dataView,
        IBookmarksModel bookmarksModel,
        ISchedulers schedulers)
    {
        _metricRegistryModel = metricRegistryModel;
        _schedulers = schedulers;

        // Every defined category gets a cache up front, so the indexer lookups in
        // AddOrUpdateMetric and FinalizeProvider find an entry for any category a definition
        // lists.
        foreach ( var metricCategory in Enum.GetValues<MetricCategoryEnum>() ) 
            _metricsForCategory[metricCategory] = new SourceCache<IBaseStatistic, string>(b => b.Definition.Id);

        // The same Id can arrive from several category caches, so EnsureUniqueKeys keeps the
        // merged cache keyed once per metric Id.
        MetricsCombined = _metricsForCategory.Values
                                             .Select(cache => cache.Connect())
                                             .Merge() 
                                             .EnsureUniqueKeys()
                                             .AsObservableCache();

        // Setup the observables derived from the external models
        dataView.Activity.CombineLatest( bookmarksModel.Bookmarks, _providers.Connect(),
                                       (activity, bookmarks, providers) => (activity, bookmarks, providers ) )
                .ObserveOn( schedulers.Default )
                .SubCatchLog( res => { HandleProviderChange( res.activity, res.bookmarks, res.providers ); } )
                .AddTo( _cds );

        // Each change to the provider collection builds a new CombineLatest over the providers'
        // IsBusy streams, and Switch drops the previous one. StartWith(false) gives the IsBusy
        // join below a value before any provider has reported.
        var anyProviderBusy = _providers.Connect()
                                        .ObserveOn(schedulers.Default)
                                        .ToCollection()
                                        .Select(providers => providers.Select(p => p.IsBusy).CombineLatest())
                                        .Switch()
                                        .Select(providers => providers.Any(isBusy => isBusy))
                                        .StartWith(false)
                                        .DistinctUntilChanged();

        // True while either side is busy; for example, model false and one provider true gives
        // true. DistinctUntilChanged suppresses repeats.
        IsBusy = _isBusyObs.ObserveOn(schedulers.Default).CombineLatest(anyProviderBusy, (modelBusy, providersBusy) => modelBusy || providersBusy).DistinctUntilChanged();
    }

    private void HandleProviderChange(ActivityEnum activity, BookmarkList bookmarks, IChangeSet<IMetricProvider, string> providers)
    {
        if (_isDisposed)
            return;

        // Set before any work and cleared in the finally block, so IsBusy drops back even when an
        // exception is caught.
        SetBusy(true);
        try
        {
            foreach (var provider in providers)
            {
                // Only Add and Remove are handled; other change reasons in the changeset do
                // nothing here.
                switch (provider.Reason)
                {
                    case ChangeReason.Add:
                        Log.Model.Info($"Added provider: {provider.Current.ProviderId}");
                        InitializeMetricsForProvider(activity, bookmarks, provider.Current);
                        break;
                    case ChangeReason.Remove:
                        Log.Model.Info($"Removed provider: {provider.Current.ProviderId}");
                        FinalizeProvider(provider.Current);
                        break;
                }
            }

            // CombineLatest replays only the last changeset, so a change in activity or bookmarks
            // recomputes every registered provider.
            if (_lastInputs is { } last && !Equals(last, (activity, bookmarks)))
            {
                // Safe to repeat because InitializeMetricsForProvider disposes the provider's
                // previous subscriptions and replaces them.
                foreach (var registered in _providers.Items)
                    InitializeMetricsForProvider(activity, bookmarks, registered);
            }
            _lastInputs = (activity, bookmarks);
        }
        catch (Exception ex)
        {
            // Logged and not rethrown, so the combined input subscription stays alive; providers
            // later in the same changeset are skipped.
            Log.Model.Error(ex, "Error initializing providers");
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// Publishes the model's own busy flag unless disposed; the catch covers Dispose running
    /// between the flag check and OnNext.
    /// </summary>
    private void SetBusy(bool busy)
    {
        if (_isDisposed)
            return;

        try
        {
            _isBusyObs.OnNext(busy);
        }
        catch (ObjectDisposedException)
        {
            // ignore
        }
    }

    #region Accessors

    public IObservableCache<IBaseStatistic, string> MetricsCombined { get; }

    /// <summary>
    ///     Gets an observable cache that tracks the metrics for a specific category.
    /// </summary>
    /// <param name="category">The metric category.</param>
    /// <returns>An observable cache that tracks the metrics for the specified category.</returns>
    public IObservableCache<IBaseStatistic, string> GetMetricsForCategory(MetricCategoryEnum category)
    {
        // Only reached for a value outside the defined enum members, since the constructor fills
        // every defined category.
        if (!_metricsForCategory.TryGetValue(category, out var cache))
            throw new ArgumentException("No metric cache found for category").AddData( category, nameof(category) );

        // Builds a new read-only view over the category cache on each call.
        return cache.AsObservableCache();
    }

    public IObservable<bool> IsBusy { get; }

    /// <summary>
    /// A provider whose ProviderId is already registered is rejected with false and not replaced. A
    /// successful add reaches HandleProviderChange as an Add change on the default scheduler, not
    /// inside this call.
    /// </summary>
    public bool RegisterProvider(IMetricProvider provider)
    {
        try
        {
            if (_providers.Lookup(provider.ProviderId).HasValue)
                return false;

            _providers.AddOrUpdate(provider);
            return true;
        }
        catch(Exception ex)
        {
            Log.Model.Error(ex, $"Error registering provider {provider.ProviderId}");
            return false;
        }
    }

    public bool DeregisterProvider(IMetricProvider provider)
    {
        try
        {
            // Looked up by ProviderId, so the stored instance is removed even when the argument is
            // a different object with the same Id.
            Optional<IMetricProvider> optProvider = _providers.Lookup(provider.ProviderId);
            if ( !optProvider.HasValue )
                return false;

            _providers.Remove(optProvider.Value);
            return true;
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error deregistering provider {provider.ProviderId}");
            return false;
        }
    }

    /// <summary>
    /// Per-provider results are discarded, so duplicates and failures are skipped silently.
    /// </summary>
    public void RegisterProviders(IEnumerable<IMetricProvider> providers)
    {
        foreach (var provider in providers)
        {
            RegisterProvider( provider );
        }
    }

    public IMetricProvider GetProvider(string providerName)
    {
        var cachedProviderLookup = _providers.Lookup(providerName);

        // A missing provider yields null, which ResolveDataSources treats as an unresolved data
        // source.
        if (cachedProviderLookup.HasValue) return cachedProviderLookup.Value;

        Log.Model.Warn($"No cached provider for name {providerName}");
        return null;
    }

    public IBaseStatistic GetMetricValue(IMetricDefinition metric)
    {
        // An empty Id is rejected as well as a null one; a null metric fails earlier, on reading
        // Id.
        if (string.IsNullOrEmpty(metric.Id))
            throw new ArgumentNullException(nameof(metric));

        try
        {
            var lookup = MetricsCombined.Lookup(metric.Id);
            if (lookup.HasValue)
                return lookup.Value;

            // The placeholder returned below is not stored in any cache.
            Log.Model.Warn($"No definition found for metric {metric.Id}");
            return new BaseStatistic(null, metric, MetricState.NotInitialized);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Error getting metric value for {metric.Id}");
            return new BaseStatistic(null, metric, MetricState.Error("Unexpected error when retrieving metric value"));
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Disposes the provider's old subscriptions, removes cached entries for its metrics that do
    /// not apply to the activity, then subscribes to a fresh value stream for each applicable
    /// metric. Its streams write into the caches through AddOrUpdateMetric.
    /// </summary>
    private void InitializeMetricsForProvider(ActivityEnum activity, BookmarkList bookmarks, IMetricProvider provider)
    {
        // First, kill the old subscription
        if (_providerSubs.TryRemove(provider.ProviderId, out var oldSub))
        {
            oldSub.Dispose();
        }

        // Drop entries of this provider's metrics that do not apply to the current activity
        foreach (var metric in _metricRegistryModel.GetDefinitionsByProvider(provider.ProviderId)
                                                   .Where(metric => metric.ApplicableActivities.Count != 0 && !metric.ApplicableActivities.Contains(activity))
                                                   .ToList())
        {
            // Entries are removed from every category the definition lists, mirroring how
            // AddOrUpdateMetric stores them.
            foreach (var category in metric.Categories)
                _metricsForCategory[category].Edit(list => list.Remove(metric.Id));
        }

        var newSub = new DisposableGroup();

        // An empty ApplicableActivities list means the metric applies to all activities.
        foreach (var metricObs in _metricRegistryModel.GetDefinitionsByProvider(provider.ProviderId)
                                                      .Where(metric => metric.ApplicableActivities.Count == 0 || metric.ApplicableActivities.Contains(activity))
                                                      .Select(v => ResolveMetricValue(v, activity, bookmarks))
                                                      .Select(metricObs => metricObs
                                                                          .ObserveOn(_schedulers.CurrentThread)
                                                                          .SubCatchLog(AddOrUpdateMetric)))
        {
            // Add to to our new group, which we will set later
            metricObs.AddTo(newSub);
        }

        // Overwrite the disposable group for the provider with our new one
        _providerSubs[provider.ProviderId] = newSub;
    }

    /// <summary>
    /// By getting the locations and data source from the registry, this function resolves the metric value from the datasource
    /// (if available) and wraps it in a BaseStatistic object returning it as an IObservable<BaseStatistic>
    /// </summary>
    private INonBlockingObservable<IBaseStatistic> ResolveMetricValue(IMetricDefinition metric, ActivityEnum activity, BookmarkList bookmarks)
    {
        try
        {
            // Checks run in order (data sources, locations, calculation), and the first one that
            // fails decides the error statistic returned.
            var dataSources = ResolveDataSources(metric.DataSources);
            // Definitions that name a provider called "Metric" get a NotInitialized statistic
            // instead of an error when a source cannot be resolved.
            if (dataSources == null)
                return metric.DataSources.Any(source => source.Provider.Equals("Metric"))
                    ? Observable.Return(new BaseStatistic(null, metric, MetricState.NotInitialized)).CastToNonBlocking()
                    : CreateErrorStatistic(metric, "Missing data source needed to calculate metric");

            var locations = ResolveLocations(metric.Locations, activity, bookmarks);
            if (locations == null)
                return CreateErrorStatistic(metric, "Missing location needed to calculate metric. Please make sure bookmarks are set");

            var metricCalculation = ResolveMetricCalculation(metric.MetricCalculation);
            if (metricCalculation == null)
                return CreateErrorStatistic(metric, "Unknown calculation");

            // Every value the calculation emits passes through CheckValidRange before reaching the
            // caches.
            return metricCalculation.Calculate(metric, locations, dataSources)
                                    .Select(m => CheckValidRange( m, metric, activity ))
                                    .CastToNonBlocking();
        }
        catch (MetricCalculationException ex)
        {
            // Only MetricCalculationException becomes an error statistic; other exceptions
            // propagate to the catch in HandleProviderChange.
            Log.Model.Error(ex, $"Calculation error resolving metric value for {metric.Id}. Please make sure that the metric is defined correctly");
            return CreateErrorStatistic(metric, "Unexpected error during calculation: " + ex.Message);
        }
    }

    /// <summary>
    /// Sets a Warning state on the statistic itself when its value is outside the valid range for
    /// the activity. Statistics without a quantity result, definitions without a MetricUnit and
    /// empty range lists pass through unchanged.
    /// </summary>
    private static IBaseStatistic CheckValidRange( IBaseStatistic result, IMetricDefinition definition, ActivityEnum activity )
    {
        var value = result.TryGetResult<UnitsNet.IQuantity>();

        if( value is null || definition.MetricUnit is null || definition.ValueRanges?.Count == 0 )
            return result;

        // Converted so the comparison uses the unit the range bounds are written in; for example,
        // 120 cm with a metre unit becomes 1.2, and a range of 0.5 to 1.0 gives a warning.
        var valueInMetricUnit = value.ToUnit( definition.MetricUnit.Value );
        // A range that lists the activity wins; otherwise the first range with no activities
        // applies, and a null range list leaves exactRange null.
        var exactRange = definition.ValueRanges?.FirstOrDefault( range => range.Activities.Contains( activity ) ) 
                         ?? definition.ValueRanges?.FirstOrDefault( range => range.Activities.Count == 0 );   // If no exact range is found, use the one, which is valid for all activities

        if( exactRange == null )
            return result;

        if (valueInMetricUnit.Value < exactRange.ValidMin ||
            valueInMetricUnit.Value > exactRange.ValidMax)
            result.State = MetricState.Warning("Value is outside of expected range. Please make sure bookmarks are set correctly and that the relevant sensor is working properly." );

        return result;
    }

    private static INonBlockingObservable<IBaseStatistic> CreateErrorStatistic(IMetricDefinition metric, string description)
    {
        return Observable.Return(new BaseStatistic(null, metric, MetricState.Error(description))).CastToNonBlocking();
    }

    /// <summary>
    /// Writes the statistic into each category its definition lists, replacing any entry with the
    /// same Id.
    /// </summary>
    private void AddOrUpdateMetric( IBaseStatistic metric )
    {
        foreach (MetricCategoryEnum category in metric.Definition.Categories)
            _metricsForCategory[category].Edit(list => list.AddOrUpdate(metric) );
    }

    /// <summary>
    /// Removes cached entries for all of the provider's definitions, whatever activity they apply
    /// to.
    /// </summary>
    private void FinalizeProvider(IMetricProvider provider)
    {
        // Dispose of the subscriptions for the provider
        if (_providerSubs.TryRemove(provider.ProviderId, out var sub))
        {
            sub.Dispose();
        }

        // Remove the statistic entries that were created by this provider
        foreach (var metric in _metricRegistryModel.GetDefinitionsByProvider(provider.ProviderId).ToList())
        {
            foreach (var category in metric.Categories)
                _metricsForCategory[category].Edit(list => list.Remove(metric.Id));
        }
    }

    /// <summary>
    /// Maps the names of locations defined in the metric defintions (start and end points) to the corresponding bookmarks
    /// </summary>
    /// <returns><see langword="null"/> when one or more locations could not be resolved</returns>
    private static List<ILocation>? ResolveLocations(
        IReadOnlyCollection<string> metricLocations,
        ActivityEnum                activity,
        BookmarkList                bookmarks)
    {
        // No location names gives an empty list, not null, so metrics without locations still
        // calculate.
        var locations = new List<ILocation>();
        if (metricLocations.Count == 0)
            return locations;

        var preset = BookmarkPresets.GetPresetForActivity(activity);

        foreach (var locationName in metricLocations)
        {
            // Names are trimmed and compared ignoring case; bookmarks in the preset are checked
            // before phases.
            var bookmarkInfo = preset.Bookmarks.FirstOrDefault(b => b.Name.Equals(locationName.Trim(), StringComparison.CurrentCultureIgnoreCase));
            IPointOfInterest[] pois;
            if (bookmarkInfo is null)
            {
                var phaseInfo = preset.Phases.FirstOrDefault(b => b.Name.Equals(locationName.Trim(), StringComparison.CurrentCultureIgnoreCase));
                if (phaseInfo is null)
                {
                    Log.Model.Warn($"No definition found for location: {locationName}. Returning null.");
                    return null;
                }

                // A phase adds two locations, start then end; for example, one bookmark name
                // followed by one phase name yields three locations.
                pois = [phaseInfo.StartPoint, phaseInfo.EndPoint];
            }
            else
                pois = [bookmarkInfo];

            foreach (var poi in pois)
            {
                // Presence is checked by TypeID in the current bookmark list, and the location
                // takes that bookmark's time.
                if (bookmarks.TryGet(poi.TypeID, out var bookmark))
                {
                    locations.Add(new BookmarkInfo(poi.TypeID, poi.Name, bookmark.Time));
                    continue;
                }

                Log.Model.Warn($"Could not find bookmark with name '{poi.Name}'");
                // A single missing bookmark makes the whole resolution return null.
                return null;
            }
        }

        return locations;
    }

    /// <summary>
    /// Returns null as soon as one source cannot be resolved; an empty input gives an empty list.
    /// </summary>
    private List<IMetricDataSource>? ResolveDataSources(IReadOnlyCollection<SerializableMetricDataSource> metricDataSources)
    {
        var dataSources = new List<IMetricDataSource>();
        foreach( var dataSourceRegistration in metricDataSources )
        {
            IMetricDataSource? dataSource = GetProvider(dataSourceRegistration.Provider)?.GetDataSource(dataSourceRegistration.DataSource);
            if (dataSource is null)
                return null;

            dataSources.Add(dataSource);
        }

        return dataSources;
    }

    private IMetricCalculation? ResolveMetricCalculation(string metricCalculation)
    {
        // If nothing is specified, default to the ValueAt calculation
        if (string.IsNullOrEmpty(metricCalculation))
            metricCalculation = "ValueAt";

        // Unknown names return null, which ResolveMetricValue turns into an "Unknown calculation"
        // error statistic.
        var calculation = _metricRegistryModel.GetCalculation(metricCalculation);
        if (calculation is null)
        {
            Log.Model.Warn($"No metric calculation found for name: {metricCalculation}");
        }

        return calculation;
    }

    #endregion

    #region Dispose
    public void Dispose()
    {
        if (_isDisposed)
            return;

        // Set first so HandleProviderChange and SetBusy calls already under way return early.
        _isDisposed = true;
        // Disposes the combined input subscription before the caches, so no further changesets
        // reach the disposed caches.
        _cds.Dispose();

        MetricsCombined?.Dispose();

        foreach (var cache in _metricsForCategory.Values)
        {
            cache.Dispose();
        }

        foreach (var sub in _providerSubs.Values)
        {
            sub.Dispose();
        }

        _providers.Dispose();
        _isBusyObs.Dispose();
    }
    #endregion
}
