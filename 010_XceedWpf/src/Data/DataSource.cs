/*
 * Wraps a DataSourceProvider and builds layered DataPath enumerators over it, keeping grouping,
 * sorting, filtering and throttling state in handler objects it creates itself. The constructor
 * initializes and checks the provider, then chains data helpers from a provider-level helper up to
 * the DataSourceDataHelper exposed as DataHelper. Each enumerator request builds a new pipeline.
 * Provider reads pass through navigation, paging and filter decorators, become DataPaths, are
 * grouped, may be buffered and counted, and end in either a reactive cached enumerator or a local
 * one. Handed-out enumerators are tracked through weak references, and those still alive are
 * disposed before SourceChanged is raised or the provider is invalidated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Xceed.Wpf.Data.Utils;

namespace Xceed.Wpf.Data
{
    internal sealed class DataSource : IDataEnumerable<DataPath>
    {
        /// <summary>
        /// Both arguments are required. Init runs with the dispatcher before
        /// CheckMinimumRequirements and before IsAsynchronous is read, so neither happens on an
        /// uninitialized provider.
        /// </summary>
        internal DataSource( Dispatcher dispatcher, DataSourceProvider dataSourceProvider )
        {
            if( dispatcher == null )
                throw new ArgumentNullException( "dispatcher" );

            if( dataSourceProvider == null )
                throw new ArgumentNullException( "dataSourceProvider" );

            m_dispatcher = dispatcher;
            m_dataSourceProvider = dataSourceProvider;

            m_dataSourceProvider.Init( dispatcher );

            // After its initialization, we check if the DataSourceProvider meets the minimum requirements.
            m_dataSourceProvider.CheckMinimumRequirements();

            // Keep track if this is a synchronous or asynchronous Data Source Provider.
            bool isAsyncDataSourceProvider = m_dataSourceProvider.IsAsynchronous;

            // We only here want a few milliseconds delay to throttle additional EndMove after
            // the first EndMove is requested so avoid extra queries if the user scrolls.
            m_throttleHandler.RequestExecutionDelay = isAsyncDataSourceProvider ? DefaultRequestExecutionDelay : TimeSpan.Zero;

            // Filter, sort and group changes all go to InternalSourceChanged, so any of them
            // disposes the tracked enumerators and then raises SourceChanged. Expansion changes
            // below are only re-raised and dispose nothing.
            m_filterHandler.SourceChanged += new EventHandler<SourceChangedEventArgs>( InternalSourceChanged );
            m_sortHandler.SourceChanged += new EventHandler<SourceChangedEventArgs>( InternalSourceChanged );

            m_groupHandler.SourceChanged += new EventHandler<SourceChangedEventArgs>( InternalSourceChanged );
            m_groupHandler.ExpansionChanged += new EventHandler<ExpansionChangedEventArgs>( GroupCollapseChanged );

            // Each helper wraps the one built just before it, in this order: provider helper,
            // DataPath helper, group helper, buffer helper, reactive helper, then
            // DataSourceDataHelper. The buffer and reactive helpers also receive the same three
            // handlers and the primary key, so they share this instance's grouping, sorting and
            // filtering state.
            m_dataSourceProviderDataHelper = new DataSourceProviderDataHelper( m_dataSourceProvider );

            m_dataPathDataHelper = new DataPathDataHelper<object>( m_dataSourceProviderDataHelper );
            m_groupDataHelper = new GroupDataHelper( new DataPathDataHelper( m_dataPathDataHelper ) );

            m_bufferDataHelper = new BufferDataHelper( m_groupDataHelper, m_groupHandler, m_sortHandler, m_filterHandler, m_dataSourceProvider.PrimaryKeyInfo );

            m_reactiveDataHelper = new ReactiveDataHelper( m_bufferDataHelper, m_groupHandler, m_sortHandler, m_filterHandler, m_dataSourceProvider.PrimaryKeyInfo );
            m_dataSourceDataHelper = new DataSourceDataHelper( m_reactiveDataHelper );

            // A provider that cannot count leaves GroupCountPolicy and IncludeGroupItemsCount at
            // the GroupHandler defaults. A counting synchronous provider gets queried group counts
            // with item counts included. A counting asynchronous provider gets counts cached as
            // estimates.
            if( dataSourceProvider.CanCount )
            {
                if( isAsyncDataSourceProvider == false )
                {
                    m_groupHandler.GroupCountPolicy = GroupCountPolicy.Query;

                    // There's no performance penalty in not doing so with a synchronous provider
                    // and it must be enabled so that Card View's VirtualizingStackPanel
                    // (and likely others) work properly with item counts.
                    m_groupHandler.IncludeGroupItemsCount = true;
                }
                else
                {
                    m_groupHandler.GroupCountPolicy = GroupCountPolicy.CacheAsEstimates;
                }
            }
        }

        #region GroupHeadersFootersSelector Property

        /// <summary>
        /// The selector is stored in the group handler inside a SafeGroupHeadersFootersSelector
        /// bound to the dispatcher. The getter unwraps it, and returns null when nothing is stored
        /// or the stored selector is not that wrapper type.
        /// </summary>
        public IGroupHeadersFootersSelector GroupHeadersFootersSelector
        {
            get
            {
                SafeGroupHeadersFootersSelector safeSelector = m_groupHandler.GroupHeadersFootersSelector as SafeGroupHeadersFootersSelector;

                if( safeSelector != null )
                    return safeSelector.UnsafeSelector;

                return null;
            }
            set
            {
                SafeGroupHeadersFootersSelector safeSelector = m_groupHandler.GroupHeadersFootersSelector as SafeGroupHeadersFootersSelector;

                // A new wrapper is built only when the unwrapped selector differs from value, so
                // reassigning the current selector leaves the handler untouched. Assigning null
                // clears the handler's selector, including one that was not wrapped here.
                if( safeSelector == null || safeSelector.UnsafeSelector != value )
                {
                    if( value != null )
                    {
                        m_groupHandler.GroupHeadersFootersSelector = new SafeGroupHeadersFootersSelector( value, m_dispatcher );
                    }
                    else
                    {
                        m_groupHandler.GroupHeadersFootersSelector = null;
                    }
                }
            }
        }

        #endregion

        #region GroupStatFunctionsSelector Property

        /// <summary>
        /// Uses the same wrap-and-unwrap scheme as GroupHeadersFootersSelector, with
        /// SafeGroupStatFunctionsSelector bound to the dispatcher. Reassigning the current selector
        /// creates no new wrapper.
        /// </summary>
        public IGroupStatFunctionsSelector GroupStatFunctionsSelector
        {
            get
            {
                SafeGroupStatFunctionsSelector safeSelector = m_groupHandler.GroupStatFunctionsSelector as SafeGroupStatFunctionsSelector;

                if( safeSelector != null )
                    return safeSelector.UnsafeSelector;

                return null;
            }
            set
            {
                SafeGroupStatFunctionsSelector safeSelector = m_groupHandler.GroupStatFunctionsSelector as SafeGroupStatFunctionsSelector;

                if( safeSelector == null || safeSelector.UnsafeSelector != value )
                {
                    if( value != null )
                    {
                        m_groupHandler.GroupStatFunctionsSelector = new SafeGroupStatFunctionsSelector( value, m_dispatcher );
                    }
                    else
                    {
                        m_groupHandler.GroupStatFunctionsSelector = null;
                    }
                }
            }
        }
      
        #endregion

        internal Type ElementType
        {
            get
            {
                return m_dataSourceProvider.ElementType;
            }
        }

        /// <summary>
        /// Returns the top of the helper chain built in the constructor. GroupHelper exposes the
        /// reactive helper one level below it.
        /// </summary>
        internal IDataHelper DataHelper
        {
            get
            {
                return m_dataSourceDataHelper;
            }
        }

        internal IGroupDataHelper GroupHelper
        {
            get
            {
                return m_reactiveDataHelper;
            }
        }

        /// <summary>
        /// The converter is created on first read, and the same delegate is returned afterwards. It
        /// passes null as the first argument of the provider helper's Convert.
        /// </summary>
        internal Func<object, DataItem> UserObjectConverter
        {
            get
            {
                if( m_userObjectConverter == null )
                {
                    m_userObjectConverter = userObject => m_dataSourceProviderDataHelper.Convert( null, userObject );
                }

                return m_userObjectConverter;
            }
        }

        internal Predicate<object> Filter
        {
            get
            {
                return m_filterHandler.Filter;
            }
            set
            {
                m_filterHandler.Filter = value;
            }
        }

        internal FilterExpressionBase FilterExpression
        {
            get
            {
                return m_filterHandler.FilterExpression;
            }
            set
            {
                m_filterHandler.FilterExpression = value;
            }
        }

        internal SortDescriptionCollection SortDescriptions
        {
            get
            {
                return m_sortHandler.SortDescriptions;
            }
        }

        internal ObservableCollection<GroupDescription> GroupDescriptions
        {
            get
            {
                return m_groupHandler.GroupDescriptions;
            }
        }

        internal DataSourceProvider Provider
        {
            get
            {
                return m_dataSourceProvider;
            }
        }

        internal IEnumerable<SortDescription> PrimaryKeyInfo
        {
            get
            {
                return m_dataSourceProvider.PrimaryKeyInfo;
            }
        }

        /// <summary>
        /// Setting this replaces the delay the constructor chose (25 ms for an asynchronous
        /// provider, zero otherwise) on the throttling handler that CreateEnumerator hands to each
        /// ReactiveDataPathEnumerator it builds later.
        /// </summary>
        internal TimeSpan RequestExecutionDelay
        {
            get
            {
                return m_throttleHandler.RequestExecutionDelay;
            }
            set
            {
                m_throttleHandler.RequestExecutionDelay = value;
            }
        }

        internal GroupLevelCollection CollapsedGroupCollections
        {
            get
            {
                return m_groupHandler.GroupCollections;
            }
        }

        /// <summary>
        /// Recomputed on each read from the group property names, the explicit sort descriptions
        /// and the provider's primary key, in the same way CreateEnumerator builds the order it
        /// passes to each new pipeline.
        /// </summary>
        internal IEnumerable<SortDescription> CurrentSortOrder
        {
            get
            {
                return DataUtils.GetSortOrder(
                    DataUtils.GetGroupNames( m_groupHandler.GroupDescriptions ),
                    m_sortHandler.SortDescriptions,
                    m_dataSourceProvider.PrimaryKeyInfo );
            }
        }

        internal bool IsPrimaryKeyVolatile
        {
            get
            {
                return m_dataSourceProvider.IsPrimaryKeyVolatile;
            }
        }

        internal event EventHandler<SourceChangedEventArgs> SourceChanged;
        /// <summary>
        /// DisposeEnumerators empties the tracking list before subscribers run. Enumerators a
        /// handler creates in response are therefore tracked afresh and are not disposed by this
        /// change.
        /// </summary>
        private void OnSourceChanged( SourceChangedEventArgs e )
        {
            // Dispose any Enumerators that might be left over
            DisposeEnumerators();

            if( this.SourceChanged != null )
                this.SourceChanged( this, e );
        }

        internal event EventHandler<ExpansionChangedEventArgs> ExpansionChanged;
        /// <summary>
        /// Only re-raises expansion changes. Unlike OnSourceChanged, it leaves the tracked
        /// enumerators alive.
        /// </summary>
        private void OnExpansionChanged( ExpansionChangedEventArgs args )
        {
            if( this.ExpansionChanged != null )
                this.ExpansionChanged( this, args );
        }

        #region Private Methods

        /// <summary>
        /// Builds the outermost position enumerator over a DataPath pipeline coming from
        /// CreateEnumerator. The reactive branch adds a throttled delay layer and a cache of
        /// DefaultCacheSize, and lets the group enumerator read paths from that cache. The other
        /// branch adds context tracking, optional group caching and a LocalDataSourceEnumerator.
        /// </summary>
        private static DataSourceEnumeratorBase CreateDataSourceEnumerator(
            IAsyncEnumerator<DataPath> childEnumerator,
            GroupEnumerator groupEnumerator,
            DataSourceProvider dataSourceProvider,
            ReactiveDataHelper reactiveDataHelper,
            DataSourceDataHelper dataSourceDataHelper,
            GroupHandler groupHandler,
            ThrottlingHandler throttleHandler,
            bool isAsynchronousDataSource,
            bool enableCaching,
            bool requireSyncResult )
        {
            if( childEnumerator == null )
                throw new ArgumentNullException( "childEnumerator" );

            if( groupEnumerator == null )
                throw new ArgumentNullException( "groupEnumerator" );

            if( reactiveDataHelper == null )
                throw new ArgumentNullException( "reactiveDataHelper" );

            //This is the position enumerator.
            DataSourceEnumeratorBase result;
            // Taken only when a synchronous result is required and either the provider is
            // asynchronous or the child is not fully synchronized. For example, an asynchronous
            // provider reached through GetSyncDataEnumerator lands here, while the same provider
            // reached through GetAsyncDataEnumerator goes to the else branch.
            if( requireSyncResult && ( isAsynchronousDataSource || !childEnumerator.IsFullySynchronized ) )
            {
                // Enumerator for asynchronous DataSourceProviders.
                ReactiveDataPathEnumerator delayLayer = new ReactiveDataPathEnumerator(
                    childEnumerator,
                    new DataPathFactory( reactiveDataHelper, groupHandler ),
                    dataSourceProvider, reactiveDataHelper, throttleHandler );

                // Note that we do not use the same reactiveDataHelper as the ReactiveDataPathEnumerator
                // because these caches the results and must notify changes in collapsed path invalidation
                // for cases of multiple data source enumerators (position enumerator, fake syn enumerator).
                ReactiveCacheEnumerator cacheLayer = new ReactiveCacheEnumerator( delayLayer, reactiveDataHelper, DefaultCacheSize );

                // Allow the caching of the data enumerator to inform the GroupEnumerator if any GroupHeaders present
                // in the cache from a Group enumeration when querying for data.
                groupEnumerator.CachedPathProvider = cacheLayer.ProvideCachedPath;

                // The standard enumerator receives both the cache layer and the delay layer
                // beneath it.
                result = new StandardDataSourceEnumerator( cacheLayer, delayLayer, dataSourceDataHelper, groupHandler );
            }
            else
            {
                // Enumerator for synchronous DataSourceProviders.
                IAsyncEnumerator<DataPath> internalChild = new ContextEnumerator( childEnumerator, dataSourceProvider, reactiveDataHelper, groupHandler );
                // enableCaching comes from CreateEnumerator. Without it, the ContextEnumerator
                // feeds LocalDataSourceEnumerator directly. The reactive helper fills all four
                // helper arguments of GroupCacheEnumerator.
                if( enableCaching )
                    internalChild = new GroupCacheEnumerator( internalChild, reactiveDataHelper, reactiveDataHelper, reactiveDataHelper, reactiveDataHelper, DefaultCacheSize );

                result = new LocalDataSourceEnumerator( internalChild, dataSourceDataHelper, groupHandler );
            }

            // Depends only on the provider's asynchrony, not on the branch taken. An asynchronous
            // provider in the local branch therefore still gets approximate moves.
            result.EnableApproximateMoves = dataSourceProvider.IsAsynchronous;

            return result;
        }

        /// <summary>
        /// <para>Instantiates the IAsyncEnumerator of DataPaths.</para>
        /// <para>Serves as common implementation for the public GetDataEnumerator methods.</para>
        /// </summary>
        /// <returns></returns>
        private static IAsyncEnumerator<DataPath> CreateDataPathEnumerator(
            IEnumerable<SortDescription> currentCompleteSortOrder,
            DataSourceProvider dataSourceProvider,
            IContextualCompareHelper<RawDataItem> dataItemCompareHelper,
            IContextualItemHelper<RawDataItem> dataItemValueHelper,
            IContextualConvertHelper<object, RawDataItem> dataItemConvertHelper,
            IContextualConvertHelper<RawDataItem, DataPath> dataPathConverterHelper,
            IContextualGroupDataHelper groupHelper,
            SynchronizationContext synchronizationContext,
            out GroupEnumerator groupEnumerator )
        {
            if( dataSourceProvider == null )
                throw new ArgumentNullException( "dataSourceProvider" );

            // Throws before any enumerator is built when the provider's capabilities cannot
            // support navigation under this sort order.
            CheckCapabilities( dataSourceProvider, currentCompleteSortOrder );

            // Decorators stack outward from this innermost provider reader: navigation, paging and
            // filtering over RawDataItems, then DataPath conversion and grouping, and last the
            // optional concurrent wrapper.
            IAsyncEnumerator<RawDataItem> childEnumerator = new DataSourceProviderEnumerator<RawDataItem>( dataSourceProvider );

            // The context is non-null only when threading is enabled. In that case the raw reader
            // is made fully synchronous here, and the finished pipeline is wrapped in a
            // ConcurrentEnumerator below.
            if( synchronizationContext != null )
                childEnumerator = new FullySyncAsyncEnumerator<RawDataItem>( childEnumerator );

            // CanSkip is passed as requiresOneWayNavigation, so each provider that can skip gets
            // the one-way layer and a second decoration pass.
            childEnumerator = CreateNavigationEnumerator(
                currentCompleteSortOrder,
                childEnumerator,
                dataSourceProvider,
                dataItemCompareHelper,
                dataItemValueHelper,
                dataSourceProvider.CanSkip );

            childEnumerator = CreatePagingEnumerator( childEnumerator, dataSourceProvider, dataItemValueHelper );
            childEnumerator = CreateFilteringEnumerator( childEnumerator, dataSourceProvider, dataItemConvertHelper, dataItemCompareHelper );

            IAsyncEnumerator<DataPath> dataPathEnumerator = new DataPathEnumerator( childEnumerator, dataPathConverterHelper );

            // Handed back through the out parameter before any concurrent wrapper is added, so
            // CreateDataSourceEnumerator can set CachedPathProvider on the GroupEnumerator itself.
            groupEnumerator = new GroupEnumerator( dataPathEnumerator, groupHelper );

            dataPathEnumerator = groupEnumerator;

            if( synchronizationContext != null )
            {
                dataPathEnumerator = new ConcurrentEnumerator( synchronizationContext, dataPathEnumerator );
            }

            return dataPathEnumerator;
        }

        private static IAsyncEnumerator<RawDataItem> CreateNavigationEnumerator(
            IEnumerable<SortDescription> currentCompleteSortOrder,
            IAsyncEnumerator<RawDataItem> childEnumerator,
            DataSourceProvider dataSourceProvider,
            IContextualCompareHelper<RawDataItem> compareHelper,
            IContextualItemHelper<RawDataItem> itemHelper,
            bool requiresOneWayNavigation )
        {
            IAsyncEnumerator<RawDataItem> result = childEnumerator;

            bool providerProvidesJump = dataSourceProvider.CanJump;
            bool providerProvidesItemJump = dataSourceProvider.CanJumpToItem;
            bool providerProvidesDeleteItemJump = dataSourceProvider.CanJumpToDeletedItem;
            // Key navigation needs a non-volatile primary key and NavigationFilterUtils support
            // for the full sort order.
            bool providerUsesKeyNavigation = !dataSourceProvider.IsPrimaryKeyVolatile
                                          && NavigationFilterUtils.IsSupported( dataSourceProvider, currentCompleteSortOrder );
            bool forceOneWayEnumerator = requiresOneWayNavigation;

            // This weird loop is made in cause a RawDataItemEnumerator decorator needs decorating.
            bool repeatEnumeratorDecoration;
            // Runs once, or twice when the one-way layer is forced; the second pass stacks the
            // same finder and converter layers again above the OneWayEnumerator. For example,
            // CanSkip true, CanJump false and CanJumpToItem false give, innermost first: finder,
            // item converter, one-way, finder, item converter.
            do
            {
                repeatEnumeratorDecoration = false;

                // The SortPositionFinder does the navigation search.
                if( !providerProvidesJump || !providerUsesKeyNavigation )
                {
                    // Skipped only when the provider can both jump and use key navigation.
                    result = new SortPositionFinderEnumerator<RawDataItem>( result, dataSourceProvider, compareHelper );
                }

                // Item converter managers are needed to keep track of converted items. These converter
                // managers also produce DeletedItemPosition instances for inserting bookmarks.
                if( providerProvidesItemJump && !providerProvidesDeleteItemJump )
                {
                    // A provider that jumps to items but not to deleted items gets the
                    // deleted-item converter. One that cannot jump to items gets the plain item
                    // converter. One that can do both gets neither.
                    result = new DeletedItemPositionConverterEnumerator<RawDataItem>( result, itemHelper );
                }
                else if( !providerProvidesItemJump )
                {
                    result = new ItemPositionConverterEnumerator<RawDataItem>( result, itemHelper );
                }

                // Optionnaly two-way to one-way style so that Take (without Skip) can be supported.
                if( forceOneWayEnumerator )
                {
                    result = new OneWayEnumerator<RawDataItem>( result );

                    // Clearing the flag while asking for a repeat limits the loop to exactly one
                    // extra pass.
                    repeatEnumeratorDecoration = true;
                    forceOneWayEnumerator = false;
                }
            }
            while( repeatEnumeratorDecoration );

            return result;
        }

        private static IAsyncEnumerator<RawDataItem> CreatePagingEnumerator(
            IAsyncEnumerator<RawDataItem> childEnumerator,
            DataSourceProvider dataSourceProvider,
            IContextualItemHelper<RawDataItem> itemHelper )
        {
            IAsyncEnumerator<RawDataItem> result = childEnumerator;

            // GetPageSize is passed as a delegate, so the page size is read whenever the paging
            // enumerator calls it rather than fixed here.
            Func<int> pageSizeProvider = new Func<int>( dataSourceProvider.GetPageSize );

            // Skip-capable providers page by skipping. The rest page with a Take-based enumerator
            // that also gets the item helper.
            if( dataSourceProvider.CanSkip )
            {
                result = new SkipPagingEnumerator<RawDataItem>( result, pageSizeProvider );
            }
            else
            {
                result = new TakePagingEnumerator<RawDataItem>( result, itemHelper, pageSizeProvider );
            }

            return result;
        }

        private static IAsyncEnumerator<RawDataItem> CreateFilteringEnumerator(
            IAsyncEnumerator<RawDataItem> childEnumerator,
            DataSourceProvider dataSourceProvider,
            IContextualConvertHelper<object, RawDataItem> convertHelper,
            IContextualCompareHelper<RawDataItem> compareHelper )
        {
            // The provider and the object-to-RawDataItem convert helper drive this filter layer.
            return new FilterEnumerator<RawDataItem>( childEnumerator, dataSourceProvider, convertHelper );
        }

        /// <summary>
        /// Rejects providers that cannot navigate under the given sort order. The checks run in
        /// order, so a provider with no skip, jump, item jump or key navigation gets the first
        /// message even though the second rule would also reject it.
        /// </summary>
        private static void CheckCapabilities(
            DataSourceProvider dataSource,
            IEnumerable<SortDescription> sortOrder )
        {
            bool canSkip = dataSource.CanSkip;
            bool canJump = dataSource.CanJump;
            bool canJumpToItem = dataSource.CanJumpToItem;
            bool providerUsesKeyNavigation = NavigationFilterUtils.IsSupported( dataSource, sortOrder );
            bool isPrimaryKeyVolatile = dataSource.IsPrimaryKeyVolatile;

            if( !canSkip && !canJumpToItem && !canJump && !providerUsesKeyNavigation )
            {
                throw new InvalidOperationException( "An attempt was made to use a DataSourceProvider that does not provide navigation capabilities." );
            }

            if( !canSkip && !providerUsesKeyNavigation )
            {
                throw new InvalidOperationException( "An attempt was made to use a DataSourceProvider that does not allow skipping and/or filtering." );
            }

            // Passing all three rules means that a provider which cannot skip has a non-volatile
            // primary key and NavigationFilterUtils support for this sort order. That makes the
            // key-navigation flag in CreateNavigationEnumerator true for it.
            if( ( !canSkip & isPrimaryKeyVolatile ) )
            {
                throw new InvalidOperationException( "An attempt was made to use a DataSourceProvider that does not allow skipping." );
            }
        }

        /// <summary>
        /// With true as the second argument, CreateEnumerator returns the DataSourceEnumeratorBase
        /// it builds, so the cast holds.
        /// </summary>
        private DataSourceEnumeratorBase CreateDataSourceEnumerator( bool requireSyncResult )
        {
            return (DataSourceEnumeratorBase)CreateEnumerator( requireSyncResult, true );
        }

        /// <summary>
        /// Returns a plain ContextEnumerator over the DataPath pipeline when
        /// requireDataSourceEnumerator is false, and otherwise a position enumerator with an
        /// initial count estimate. Either way the pipeline uses this instance's helpers and the
        /// current group, sort and primary key order.
        /// </summary>
        private IAsyncEnumerator<DataPath> CreateEnumerator( bool requireSyncResult, bool requireDataSourceEnumerator )
        {
            bool isAsyncDataSourceProvider = m_dataSourceProvider.IsAsynchronous;

            // Null whenever IsThreadingEnabled is false, which skips the synchronization layers in
            // CreateDataPathEnumerator.
            SynchronizationContext syncContext = DataSource.CreateSynchronizationContext(
                this.m_dispatcher,
                isAsyncDataSourceProvider,
                requireSyncResult );

                IAsyncEnumerator<DataPath> childEnumerator = DataSource.CreateDataPathEnumerator(
                DataUtils.GetSortOrder( DataUtils.GetGroupNames( m_groupHandler.GroupDescriptions ), m_sortHandler.SortDescriptions, m_dataSourceProvider.PrimaryKeyInfo ),
                m_dataSourceProvider,
                m_dataSourceProviderDataHelper,
                m_dataSourceProviderDataHelper,
                m_dataSourceProviderDataHelper,
                m_dataPathDataHelper,
                m_groupDataHelper,
                syncContext,
                out GroupEnumerator groupEnumerator );

            // Caching is not allowed in Synchronous mode except if the caller explicitly request a synchronous enumerator
            // even if the underlying Data Source Provider is Asynchronous (useful for cases like 111217-670).
            // Also, the CachedEnumerator has a FullyAsync flag so groups could remain Synchronous even if caching is enabled with an Async DataSourceProvider.
            bool enableCaching = ( isAsyncDataSourceProvider && requireSyncResult ) || m_dataSourceProvider.IsCachingAllowed;

            // Enable buffering.
            bool enableBuffering = enableCaching && m_dataSourceProvider.IsBufferingAllowed;
            IBufferConfigurable bufferConfigurable = m_dataSourceProvider as IBufferConfigurable;
            // Buffering needs caching, IsBufferingAllowed and a provider implementing
            // IBufferConfigurable. For example, an asynchronous provider with IsCachingAllowed
            // false is cached, and may be buffered, when requireSyncResult is true, and is neither
            // when it is false.
            if( enableBuffering && ( bufferConfigurable != null ) )
            {
                childEnumerator = GroupBufferingEnumerator.Create(
                    childEnumerator,
                    bufferConfigurable,
                    m_bufferDataHelper
                    );
            }

            // Used by the DataPath providers.
            if( !requireDataSourceEnumerator )
            {
                // This path, used by GetEnumerator, stops before count tracking and the position
                // enumerator, so it carries no initial count estimate.
                childEnumerator = new ContextEnumerator( childEnumerator, m_dataSourceProvider, m_reactiveDataHelper, m_groupHandler );
                return childEnumerator;
            }

            // Total count tracking is added only for providers that can count, and it sits below
            // the position enumerator.
            if( m_dataSourceProvider.CanCount )
                childEnumerator = new TotalCountEnumerator<DataPath>(childEnumerator);

            DataSourceEnumeratorBase dataSourceEnumerator = DataSource.CreateDataSourceEnumerator(
                childEnumerator,
                groupEnumerator,
                m_dataSourceProvider,
                m_reactiveDataHelper,
                m_dataSourceDataHelper,
                m_groupHandler,
                m_throttleHandler,
                isAsyncDataSourceProvider,
                enableCaching,
                requireSyncResult );

            // A count-restricted provider supplies the starting estimate, and any other provider
            // starts at SystemDefaultItemCount, 1000. The third EstimateItemCount argument is
            // false in the first case and true in the second.
            long? initialItemCount = null;
            if( m_dataSourceProvider is ICountRestrictedProvider )
                initialItemCount = ( (ICountRestrictedProvider)m_dataSourceProvider ).InitialItemCount;

            if( initialItemCount.HasValue )
            {
                dataSourceEnumerator.SetCountValues( null, new EstimateItemCount( initialItemCount.Value, true, false ) );
            }
            else
            {
                dataSourceEnumerator.SetCountValues( null, new EstimateItemCount( SystemDefaultItemCount, true, true ) );
            }

            return dataSourceEnumerator;
        }

        private void InternalSourceChanged( object sender, SourceChangedEventArgs args )
        {
            OnSourceChanged( args );
        }

        private void GroupCollapseChanged( object sender, ExpansionChangedEventArgs args )
        {
            OnExpansionChanged( args );
        }

        /// <summary>
        /// Weak references let an enumerator that no caller holds be garbage collected. Collected
        /// entries stay in the list until DisposeEnumerators clears it.
        /// </summary>
        private void RegisterDisposableEnumerator( IDisposable enumerator )
        {
            if( enumerator != null )
                m_activeEnumerators.Add( new WeakReference( enumerator ) );
        }

        /// <summary>
        /// Disposes each tracked enumerator that is still alive and skips collected ones. The list
        /// is then cleared, so nothing is disposed twice through it.
        /// </summary>
        private void DisposeEnumerators()
        {
            foreach( WeakReference weak in m_activeEnumerators )
            {
                IDisposable enumerator = weak.Target as IDisposable;
                if( enumerator != null )
                {
                    enumerator.Dispose();
                }
            }

            m_activeEnumerators.Clear();
        }

        #region Convert methods

        /// <summary>
        /// The item is cast with as, so a DataItem that is not a RawDataItem reaches the helper as
        /// null. The helper's first argument is also null.
        /// </summary>
        internal object GetDataObjectPropertyValue( string propertyName, DataItem item )
        {
            return m_dataSourceProviderDataHelper.GetMemberValue( null, propertyName, item as RawDataItem );
        }

        #endregion

        #endregion Private Methods

        #region Public Methods

        internal ISyncDataSourceEnumerator GetSyncDataEnumerator()
        {
            // Built with a synchronous result required, so an asynchronous or not fully
            // synchronized pipeline gets the reactive cached branch.
            DataSourceEnumeratorBase enumerator = CreateDataSourceEnumerator( true );

            //The temporary sync enumerator should not get a fabricated index
            enumerator.PreventEstimateIndex = true;

            //In some case, the ProviderSupportGroup has not been properly set as informed in the Item
            enumerator.ProviderSupportGroupCount = m_dataSourceProvider.CanGroupCount;

            // The sync wrapper, not the inner enumerator, is what gets registered and later
            // disposed.
            ISyncDataSourceEnumerator result = GetSyncDataEnumerator( enumerator );

            RegisterDisposableEnumerator( result );

            return result;
        }

        internal IPeekableEnumerator<DataPath> GetEnumerator()
        {
            // CreateEnumerator with false, false returns a ContextEnumerator. The cast requires it
            // to implement IPeekableEnumerator<DataPath>, and it is tracked for disposal like the
            // others.
            IPeekableEnumerator<DataPath> enumerator = (IPeekableEnumerator<DataPath>)CreateEnumerator( false, false );

            RegisterDisposableEnumerator( enumerator );

            return enumerator;
        }

        /// <summary>
        /// Enumerators that also implement ICachingEnumerator get the caching sync wrapper, and the
        /// others get the plain one. This overload does not register its result.
        /// </summary>
        internal ISyncDataSourceEnumerator GetSyncDataEnumerator( DataSourceEnumeratorBase asyncEnumerator )
        {
            if( asyncEnumerator is ICachingEnumerator )
                return new SyncCachingDataSourceEnumerator( asyncEnumerator );

            return new SyncDataSourceEnumerator( asyncEnumerator );
        }

        /// <summary>
        /// Makes the same caching-or-plain choice as GetSyncDataEnumerator, based on the sync
        /// enumerator being wrapped for debug logging. Nothing is registered.
        /// </summary>
        internal ISyncDataSourceEnumerator GetSyncDebugLogDataSourceEnumerator( ISyncDataSourceEnumerator enumerator )
        {
            if( enumerator is ICachingEnumerator )
                return new SyncCachingDebugLogDataSourceEnumerator( enumerator );

            return new SyncDebugLogDataSourceEnumerator( enumerator );
        }

        /// <summary>
        /// Built without requiring a synchronous result and tracked for disposal. The explicit
        /// IDataEnumerable implementation returns this same enumerator.
        /// </summary>
        internal IAsyncDataSourceEnumerator GetAsyncDataEnumerator()
        {
            DataSourceEnumeratorBase result = CreateDataSourceEnumerator( false );

            RegisterDisposableEnumerator( result );

            return result;
        }

        /// <summary>
        /// Captures the element type, the current combined sort order, the filter and the filter
        /// expression at call time.
        /// </summary>
        internal DataRangeContext GetCurrentDataRangeContext()
        {
            return new DataRangeContext(
                m_dataSourceProvider.ElementType, CurrentSortOrder, Filter, FilterExpression );
        }

        /// <summary>
        /// Passes empty group and sort descriptions. The other overload still adds the provider's
        /// primary key.
        /// </summary>
        internal IDataRangeEnumerator GetDataRangeEnumerator( IEnumerable<DataRange> ranges )
        {
            return GetDataRangeEnumerator( ranges,
                Enumerable.Empty<GroupDescription>(), Enumerable.Empty<SortDescription>() );
        }

        internal IDataRangeEnumerator GetDataRangeEnumerator( IEnumerable<DataRange> ranges,
            IEnumerable<GroupDescription> groupDescriptions, IEnumerable<SortDescription> sortDescriptions )
        {
            // Ranges are deduplicated and leading unselections are dropped first. A null input
            // becomes an empty sequence.
            ranges = OptimizeDataRanges( ranges );
            if( ranges == null )
                ranges = Enumerable.Empty<DataRange>();

            // dpEnumCreator builds a pipeline with new helpers for whatever provider and handlers
            // it is given. delayedEnumCreator fixes the provider to this instance's and leaves the
            // handlers to the range enumerator.
            var dpEnumCreator = GetDataPathEnumeratorCreator( m_dispatcher );          //returns function
            var delayedEnumCreator = new Func<GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>>(
                ( groupHandler, sortHandler, filterHandler ) => dpEnumCreator( m_dataSourceProvider, groupHandler, sortHandler, filterHandler ) );

            //This range enumerator work for these two scenarios only:
            //1) the provider is not query length limited
            //2) the provider supports filtering
            bool providerQueryLengthLimited = m_dataSourceProvider.IsQueryLengthLimited;
            // Property names from the requested grouping, the requested sorting and the primary
            // key decide whether the provider can filter on them.
            IEnumerable<string> provProps = groupDescriptions.Select( gd => gd.GetPropertyName() )
                .Concat( sortDescriptions.Select( sd => sd.PropertyName ) )
                .Concat( m_dataSourceProvider.PrimaryKeyInfo.Select( sd => sd.PropertyName ) );
            bool providerSupportsFilter = NavigationFilterUtils.IsSupported( m_dataSourceProvider, provProps );
            // True when all ranges have a filter or none do, which includes the case of no ranges.
            // For example, one filtered range among unfiltered ones makes it false.
            bool sameFilterInAllRanges = ranges.All( x => x.Context.Filter != null ) || ranges.All( x => x.Context.Filter == null );
            // A query-length-limited provider, unsupported filtering or mixed filters each select
            // the local range enumerator, which also gets the raw creator and the dispatcher.
            if( providerQueryLengthLimited || !providerSupportsFilter || !sameFilterInAllRanges )
            {
                return new LocalGroupDataRangeEnumerator( ranges,
                    groupDescriptions, sortDescriptions, m_dataSourceProvider.PrimaryKeyInfo,
                    m_dataSourceProvider.ElementType, delayedEnumCreator, dpEnumCreator, m_dispatcher );
            }

            // Otherwise the range enumerator gets the provider's member-type lookup and only the
            // delayed creator.
            return new GroupDataRangeEnumerator( ranges, groupDescriptions, sortDescriptions,
                m_dataSourceProvider.PrimaryKeyInfo, m_dataSourceProvider.ElementType, m_dataSourceProvider.GetElementMemberType, delayedEnumCreator );
        }

        /// <summary>
        /// Optimize ranges by merging duplicate and removing ranges that have no effect on selection
        /// </summary>
        private IEnumerable<DataRange> OptimizeDataRanges( IEnumerable<DataRange> ranges )
        {
            if( ranges == null )
                return Enumerable.Empty<DataRange>();

            // ToList copies the input, so the removals below change only this list. For example,
            // with unselection U, selection S and U2 the same range as U, [U, S, U2] becomes [S,
            // U2] after deduplication, and since S leads nothing more is removed.
            List<DataRange> actualRanges = ranges.ToList();

            // remove DataRange ranges that are before the first Select range and after the last Deselect range
            RemoveOlderDuplicateRange( actualRanges );

            //any unselection at the top start of the datasource, will have no effect
            RemoveStartingUnselectionRange( actualRanges );

            return actualRanges; //return optimized ranges
        }

        /// <summary>
        /// any intial unselection at the top start of the datasource, will have no effect
        /// </summary>
        private static void RemoveStartingUnselectionRange( IList<DataRange> ranges )
        {
            // Stops at the first range whose IsSelectionRangeInclusive is true. A list holding
            // only unselections ends empty.
            while( ranges.Count > 0 )
            {
                if( ranges.First().IsSelectionRangeInclusive == true )
                    break;

                //remove the first unselection and continue to check if there's another first unslection
                ranges.RemoveAt( 0 );
            }
        }

        /// <summary>
        /// remove DataRange ranges that are before the first Select range and after the last Deselect range
        /// </summary>
        private static void RemoveOlderDuplicateRange( IList<DataRange> ranges )
        {
            // Walks from the last range backward and, for each one, removes every earlier range
            // that IsSameRange matches, so the later copy survives. Removals happen only below
            // selPos, so the ranges after it keep their distance from the end and each remaining
            // range is visited once. For example, [A, B, A2] with A2 matching A: pos 0 removes A,
            // giving [B, A2]; pos 1 checks B against nothing; pos 2 ends the loop.
            for( int pos = 0; pos < ranges.Count; pos++ )
            {
                int selPos = ranges.Count - pos - 1; // start from the end of the list
                DataRange selectionRange = ranges[selPos]; //select the old one, older range is at the end
                for( int rangPos = selPos - 1; rangPos >= 0; rangPos-- ) //also start from the end compare with other range
                {
                    if( selectionRange.IsSameRange( ranges[rangPos] ) ) // if is the same, remove the older @ selPos
                        ranges.RemoveAt( rangPos );
                }
            }
        }

        /// <summary>
        /// Disposes tracked enumerators before asking the provider to invalidate its data.
        /// </summary>
        internal void InvalidateData()
        {
            DisposeEnumerators();

            if( m_dataSourceProvider != null )
                m_dataSourceProvider.InvalidateData();
        }

        /// <summary>
        /// Forwards to the top-level helper of the chain.
        /// </summary>
        internal void InvalidateDataPath( DataPath dataPath )
        {
            if( m_dataSourceDataHelper != null )
            {
                m_dataSourceDataHelper.Invalidate( dataPath );
            }
        }

        internal IEnumerable<FilterOperator> GetSupportedFilterOperators( Type dataType )
        {
            return m_dataSourceProvider.SupportedFilterOperators( dataType );
        }

        /// <summary>
        /// Returns a factory that builds an independent DataPath pipeline and ends it in a
        /// ContextEnumerator. It uses new provider, DataPath and group helpers and a new
        /// BufferDataHelper over the handlers it is given. Nothing it builds is registered for
        /// disposal.
        /// </summary>
        private static Func<DataSourceProvider, GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> GetDataPathEnumeratorCreator(
            Dispatcher dispatcher )
        {
            return ( DataSourceProvider dataSourceProvider, GroupHandler groupHandler, SortingHandler sortHandler, FilteringHandler filterHandler ) =>
            {
                // The dispatcher context is created only when IsThreadingEnabled allows it.
                SynchronizationContext syncContext = DataSource.IsThreadingEnabled( dataSourceProvider.IsAsynchronous, false ) ?
                    new DispatcherSynchronizationContext( dispatcher ) : null;

                DataSourceProviderDataHelper dataHelper = new DataSourceProviderDataHelper( dataSourceProvider );

                DataPathDataHelper<object> dataPathHelper = new DataPathDataHelper<object>( dataHelper );
                GroupDataHelper groupHelper = new GroupDataHelper( new DataPathDataHelper( dataPathHelper ) );

                IAsyncEnumerator<DataPath> childEnumerator = DataSource.CreateDataPathEnumerator(
                    DataUtils.GetSortOrder( DataUtils.GetGroupNames( groupHandler.GroupDescriptions ), sortHandler.SortDescriptions, dataSourceProvider.PrimaryKeyInfo ),
                    dataSourceProvider,
                    dataHelper,
                    dataHelper,
                    dataHelper,
                    dataPathHelper,
                    groupHelper,
                    syncContext,
                    out GroupEnumerator groupEnumerator );

                // Unlike CreateEnumerator, an asynchronous provider alone enables caching here,
                // since this factory has no synchronous-result flag.
                bool enableCaching = dataSourceProvider.IsAsynchronous || dataSourceProvider.IsCachingAllowed;
                bool enableBuffering = enableCaching && dataSourceProvider.IsBufferingAllowed;
                IBufferConfigurable bufferConfigurable = dataSourceProvider as IBufferConfigurable;
                BufferDataHelper bufferDataHelper = new BufferDataHelper( groupHelper, groupHandler, sortHandler, filterHandler, dataSourceProvider.PrimaryKeyInfo );
                if( enableBuffering && bufferConfigurable != null )
                {
                    childEnumerator = GroupBufferingEnumerator.Create(
                        childEnumerator,
                        bufferConfigurable,
                        bufferDataHelper
                        );
                }

                // The context layer receives the buffer helper built from the supplied handlers
                // rather than this instance's reactive helper.
                childEnumerator = new ContextEnumerator( childEnumerator, dataSourceProvider, bufferDataHelper, groupHandler );

                return childEnumerator;
            };
        }

        /// <summary>
        /// Returns false for any arguments, so CreateSynchronizationContext and the range factory
        /// both end up with a null context.
        /// </summary>
        private static bool IsThreadingEnabled( bool isAsynchronousDataSource, bool requireSyncResult )
        {
            return false;
        }

        /// <summary>
        /// Returns null while threading is disabled. The null dispatcher check applies only when a
        /// context is actually to be made.
        /// </summary>
        private static DispatcherSynchronizationContext CreateSynchronizationContext(
        Dispatcher dispatcher,
        bool isAsynchronousDataSource,
        bool requireSyncResult )
        {
            if( !DataSource.IsThreadingEnabled( isAsynchronousDataSource, requireSyncResult ) )
                return null;

            if( dispatcher == null )
                throw new ArgumentNullException( "dispatcher" );

            return new DispatcherSynchronizationContext( dispatcher );
        }
        #endregion

        #region IDataEnumerable<DataPath> Members
        
        /// <summary>
        /// Goes through GetAsyncDataEnumerator, so the result is tracked for disposal.
        /// </summary>
        IAsyncEnumerator<DataPath> IDataEnumerable<DataPath>.GetAsyncDataEnumerator()
        {
            return GetAsyncDataEnumerator();
        }

        #endregion

        #region FIELDS

        private readonly Dispatcher m_dispatcher;

        private readonly DataSourceProvider m_dataSourceProvider;
        private readonly DataSourceProviderDataHelper m_dataSourceProviderDataHelper;
        private readonly DataPathDataHelper<object> m_dataPathDataHelper;
        private readonly GroupDataHelper m_groupDataHelper;
        private readonly BufferDataHelper m_bufferDataHelper;
        private readonly ReactiveDataHelper m_reactiveDataHelper;
        private readonly DataSourceDataHelper m_dataSourceDataHelper;

        private Func<object, DataItem> m_userObjectConverter = null;

        /// <summary>
        /// Throttle delay the constructor applies for asynchronous providers. Synchronous ones get
        /// zero.
        /// </summary>
        private static readonly TimeSpan DefaultRequestExecutionDelay = TimeSpan.FromMilliseconds( 25 );

        /// <summary>
        /// Weak references to handed-out enumerators, filled by RegisterDisposableEnumerator and
        /// emptied by DisposeEnumerators.
        /// </summary>
        private readonly List<WeakReference> m_activeEnumerators = new List<WeakReference>();

        /// <summary>
        /// Created with the instance and shared by the buffer and reactive helpers and by the
        /// enumerators CreateEnumerator builds.
        /// </summary>
        private readonly GroupHandler m_groupHandler = new GroupHandler();
        private readonly SortingHandler m_sortHandler = new SortingHandler();
        private readonly FilteringHandler m_filterHandler = new FilteringHandler();
        private readonly ThrottlingHandler m_throttleHandler = new ThrottlingHandler();

        /// <summary>
        /// Starting count estimate for providers that are not ICountRestrictedProvider.
        /// </summary>
        internal const int SystemDefaultItemCount = 1000;

        /// <summary>
        /// Size passed to both ReactiveCacheEnumerator and GroupCacheEnumerator.
        /// </summary>
        private const int DefaultCacheSize = 30;

        #endregion
    }
}
