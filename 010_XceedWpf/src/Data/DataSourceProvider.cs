/*
 * Base provider that checks each query's parameters against its capability flags and unwraps
 * RawDataItem wrappers. It runs the derived Begin/End core methods through a TaskScheduler, so
 * only one query is active at a time. Results are checked, rewrapped as RawDataItem and delivered
 * on the dispatcher. Failures go to the UnhandledException event, whose handler picks Retry, Quit
 * or another action. Stat functions the source cannot compute natively are split into prerequisite
 * functions that are queried in order and then combined. Change notifications are wrapped and
 * raised as DataSourceChanged through the dispatcher's synchronization context. Init must run
 * before any query or notification.
 */
namespace Xceed.Wpf.Data
{
  using System;
  using System.ComponentModel;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Threading;
  using System.Linq;
  
  /// <summary>
  /// Base class for synchronous and asynchronous data source providers.
  /// </summary>
  public abstract partial class DataSourceProvider : INotifyDataSourceChanged
  {
    /// <summary>
    /// The constructor is internal, so only types in this assembly can derive from this class.
    /// </summary>
    internal DataSourceProvider()
    {
    }

    #region ElementType Property

    protected internal abstract Type ElementType
    {
      get;
    }

    #endregion

    #region IsAsynchronous Property

    internal abstract bool IsAsynchronous
    {
      get;
    }

    #endregion

    #region IsCachingAllowed Property

    internal abstract bool IsCachingAllowed
    {
      get;
    }

    #endregion

    #region IsBufferingAllowed Property

    internal abstract bool IsBufferingAllowed
    {
      get;
    }

    #endregion

    #region PageSize Property

    /// <summary>
    /// Rejects negative values. Zero is the default and is allowed. GetPageSize returns this value
    /// unless it is overridden.
    /// </summary>
    public int PageSize
    {
      get
      {
        return m_pageSize;
      }

      set
      {
        if( value < 0 )
          throw new ArgumentOutOfRangeException( "PageSize", "PageSize must be greater than or equal to zero." );

        m_pageSize = value;
      }
    }

    #endregion

    #region CanFilter Property

    /// <summary>
    /// All the capability flags below default to false, and derived providers override the ones
    /// they support. CanFilter gates CanFilterBy for filter expressions. The Begin*Internal methods
    /// throw DataInternalException when a query uses a feature whose flag is false.
    /// </summary>
    public virtual bool CanFilter
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanJumpToItem Property

    public virtual bool CanJumpToItem
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanJump Property

    public virtual bool CanJump
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanFilterGroup Property

    public virtual bool CanFilterGroup
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanSkip Property

    public virtual bool CanSkip
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanCount Property

    public virtual bool CanCount
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanGroupCount Property

    public virtual bool CanGroupCount
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanCalculateStats Property

    public virtual bool CanCalculateStats
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanSort Property

    internal virtual bool CanSort
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region IsQueryLengthLimited Property

    internal virtual bool IsQueryLengthLimited
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region IsPrimaryKeyVolatile Property

    internal virtual bool IsPrimaryKeyVolatile
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanFilterPredicate Property

    internal virtual bool CanFilterPredicate
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region CanJumpToDeletedItem Property

    internal virtual bool CanJumpToDeletedItem
    {
      get
      {
        return false;
      }
    }

    #endregion

    #region PrimaryKeyInfo Property

    /// <summary>
    /// Built once, on first read, from GetPrimaryKeyInfo. A null result caches an empty list, and
    /// later changes in the derived provider are not seen. CheckMinimumRequirements throws when the
    /// list is empty.
    /// </summary>
    internal IEnumerable<SortDescription> PrimaryKeyInfo
    {
      get
      {
        if( m_primaryKeyInfo == null )
        {
          m_primaryKeyInfo = new List<SortDescription>( 3 );

          IEnumerable<SortDescription> primaryKeyInfo = this.GetPrimaryKeyInfo();

          if( primaryKeyInfo != null )
            m_primaryKeyInfo.AddRange( primaryKeyInfo );
        }

        return m_primaryKeyInfo;
      }
    }

    #endregion

    #region Dispatcher Property

    internal Dispatcher Dispatcher
    {
      get
      {
        return m_dispatcher;
      }
    }

    #endregion

    #region UnhandledException Event

    public event EventHandler<UnhandledDataExceptionEventArgs> UnhandledException;

    /// <summary>
    /// Wraps a rethrow of the exception in an action and hands it to the dispatcher synchronization
    /// context. The error then surfaces through the dispatcher instead of the thread that caught
    /// it.
    /// </summary>
    internal void HandleAsyncException( Exception e )
    {
      // Throw asynchronously the exception in the Dispatcher thread.
      Action unhandleAsyncExceptionAction = new Action( delegate ()
        {
          throw e;
        } );

      m_synchonizationContext.InvokeAction( unhandleAsyncExceptionAction );
    }

    /// <summary>
    /// Raising goes through the dispatcher synchronization context, like DataSourceChanged.
    /// </summary>
    private void OnUnhandledException( UnhandledDataExceptionEventArgs e )
    {
      m_synchonizationContext.InvokeAction<UnhandledDataExceptionEventArgs>( this.RaiseUnhandledException, e );
    }

    private void RaiseUnhandledException( UnhandledDataExceptionEventArgs e )
    {
      if( this.UnhandledException != null )
        this.UnhandledException( this, e );
    }

    /// <summary>
    /// The event args start with Quit, so Quit is the answer when no handler changes Result. The
    /// value returned is whatever the args hold when OnUnhandledException returns. retryCount lets
    /// a handler stop retrying after some number of attempts.
    /// </summary>
    private ErrorResultAction HandleException( Exception exception, int retryCount )
    {
      UnhandledDataExceptionEventArgs eventArgs = new UnhandledDataExceptionEventArgs( exception, ErrorResultAction.Quit, retryCount );
      this.OnUnhandledException( eventArgs );
      return eventArgs.Result;
    }

    #endregion

    #region INotifyDataSourceChanged Members

    /// <summary>
    /// Explicit interface event backed by m_dataSourceChanged. It can only be subscribed through
    /// INotifyDataSourceChanged, and only RaiseDataSourceChanged invokes it.
    /// </summary>
    event EventHandler<DataSourceChangedEventArgs> INotifyDataSourceChanged.DataSourceChanged
    {
      add
      {
        m_dataSourceChanged += value;
      }

      remove
      {
        m_dataSourceChanged -= value;
      }
    }

    /// <summary>
    /// Sent through the dispatcher synchronization context, so subscribers are called by way of the
    /// dispatcher.
    /// </summary>
    protected void OnDataSourceChanged( DataSourceChangedEventArgs e )
    {
      m_synchonizationContext.InvokeAction<DataSourceChangedEventArgs>( this.RaiseDataSourceChanged, e );
    }

    private void RaiseDataSourceChanged( DataSourceChangedEventArgs e )
    {
      // Copies the delegate into a local, so an unsubscribe between the null check and the call
      // cannot leave a null delegate to invoke.
      EventHandler<DataSourceChangedEventArgs> dataSourceChanged = m_dataSourceChanged;

      if( dataSourceChanged == null )
        return;

      // Wraps every item in RawDataItem. An Add, Remove or Replace item that is not of ElementType
      // throws when its list is enumerated, while item-changed entries that cannot be wrapped are
      // dropped.
      DataSourceChangedEventArgs wrappedEventArgs = this.WrapDataObjectEventArgs( e );

      // Events with nothing to report are not raised. For example, an Add whose wrapped NewItems
      // list is empty reaches no subscriber; Reset is always raised.
      bool shouldHandleItemsChange =
        ( ( wrappedEventArgs.Action == DataSourceChangedAction.Reset )
      || ( ( wrappedEventArgs.Action == DataSourceChangedAction.Add ) && ( wrappedEventArgs.NewItems.Count > 0 ) )
      || ( ( wrappedEventArgs.Action == DataSourceChangedAction.Remove ) && ( wrappedEventArgs.OldItems.Count > 0 ) )
      || ( ( wrappedEventArgs.Action == DataSourceChangedAction.Replace ) && ( wrappedEventArgs.NewItems.Count > 0 ) )
      || ( ( wrappedEventArgs.Action == DataSourceChangedAction.ItemChanged ) && ( wrappedEventArgs.ItemsChanged.Count > 0 ) ) );

      if( shouldHandleItemsChange )
      {
        // Delete wrapped items.
        IList<object> newItems = wrappedEventArgs.NewItems;
        IList<object> oldItems = wrappedEventArgs.OldItems;
        
        // Optimization to not check if the newItems contains the object if the two
        // lists are not similar.
        bool areItemListsSimilar = ( newItems.Count == oldItems.Count );

        for( int i = 0; i < oldItems.Count; i++ )
        {
          bool deleteItem = true;

          if( areItemListsSimilar )
          {
            deleteItem = !newItems.Contains( oldItems[ i ] );
          }

          if( deleteItem )
          {
            // The cast holds because WrapDataObjects yields RawDataItem. Old wrappers still
            // present in the new list are kept alive.
            RawDataItem rawDataItem = ( RawDataItem )( oldItems[ i ] );
            rawDataItem.Delete();
          }
        }

        dataSourceChanged( this, wrappedEventArgs );
      }
    }

    #endregion

    #region Query Methods

    /// <summary>
    /// Nullable structs are checked as their underlying type, so int? gets the six operators of
    /// int. Primitives, enums, IEquatable&lt;T&gt; types and IComparable types get Equal and
    /// NotEqual; only primitives, enums and IComparable types get the ordering operators. A type
    /// implementing only IEquatable&lt;T&gt; therefore gets two operators. string is IComparable
    /// and IEquatable&lt;string&gt;, so it gets all ten. A null type yields nothing.
    /// </summary>
    protected virtual IEnumerable<FilterOperator> GetSupportedFilterOperators( Type dataType )
    {
      if( dataType == null )
        yield break;

      if( DataUtils.IsNullableStruct( dataType ) )
        dataType = Nullable.GetUnderlyingType( dataType );

      if( dataType.IsPrimitive || dataType.IsEnum || 
        typeof( IEquatable<> ).MakeGenericType( dataType ).IsAssignableFrom( dataType ) || 
        typeof( IComparable ).IsAssignableFrom( dataType ) )
      {
        yield return FilterOperator.Equal;
        yield return FilterOperator.NotEqual;
      }

      if( dataType.IsPrimitive || dataType.IsEnum || typeof( IComparable ).IsAssignableFrom( dataType ) )
      {
        yield return FilterOperator.LessThan;
        yield return FilterOperator.LessThanOrEqual;
        yield return FilterOperator.GreaterThan;
        yield return FilterOperator.GreaterThanOrEqual;
      }
      
      if( typeof( string ) == dataType )
      {
        yield return FilterOperator.StartsWith;
        yield return FilterOperator.EndsWith;
        yield return FilterOperator.Contains;
        yield return FilterOperator.ContainedIn;
      }
    }

    /// <summary>
    /// Yields nothing by default, so IsStatFunctionSupported answers false until a derived provider
    /// lists the stat function types it supports.
    /// </summary>
    protected virtual IEnumerable<Type> GetSupportedStatFunctions( Type dataType )
    {
      yield break;
    }

    /// <summary>
    /// A null sort order is accepted. Each property must resolve to a member type whose type, with
    /// Nullable unwrapped, implements IComparable. The first failing property returns false.
    /// </summary>
    protected virtual bool CanSortBy( IEnumerable<SortDescription> sortOrder )
    {
      if( sortOrder != null )
      {
        foreach( var property in sortOrder )
        {
          Type type;

          if( !this.FindElementMemberType( property.PropertyName, out type ) )
            return false;

          // If the type is nullable, we use the underlying (value) type to check if it's comparable.
          if( DataUtils.IsNullableStruct( type ) )
            type = Nullable.GetUnderlyingType( type );

          if( !typeof( IComparable ).IsAssignableFrom( type ) )
            return false;
        }
      }

      return true;
    }

    #endregion

    /// <summary>
    /// Read only once, through PrimaryKeyInfo.
    /// </summary>
    protected abstract IEnumerable<SortDescription> GetPrimaryKeyInfo();

    /// <summary>
    /// The Begin/End core pairs below are the derived provider's actual queries. BeginExecute calls
    /// the Begin half from a scheduled task and the End half from the query callback.
    /// </summary>
    internal abstract IAsyncResult BeginExecuteCountQueryCore( CountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal abstract CountQueryResult EndExecuteCountQueryCore( IAsyncResult asyncResult );

    internal abstract IAsyncResult BeginExecuteDataQueryCore( DataQueryParameters queryParameters, AsyncCallback callback, object state );

    internal abstract DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult );

    internal abstract IAsyncResult BeginExecuteGroupCountQueryCore( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state );

    internal abstract GroupCountQueryResult EndExecuteGroupCountQueryCore( IAsyncResult asyncResult );

    internal abstract IAsyncResult BeginExecuteStatQueryCore( StatQueryParameters queryParameters, AsyncCallback callback, object state );

    internal abstract StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult );

    internal virtual IEnumerable<FilterOperator> SupportedFilterOperators( Type dataType )
    {
      return this.GetSupportedFilterOperators( dataType );
    }

    /// <summary>
    /// The member name goes through GetElementMemberType, so an unknown name throws
    /// ArgumentException instead of yielding an empty list.
    /// </summary>
    internal virtual IEnumerable<FilterOperator> SupportedFilterOperators( string dataString )
    {
      Type dataType = this.GetElementMemberType( dataString );
      return this.GetSupportedFilterOperators( dataType );
    }

    internal virtual IEnumerable<Type> SupportedStatFunctions( Type dataType )
    {
      return this.GetSupportedStatFunctions( dataType );
    }

    internal virtual bool IsStatFunctionSupportedNatively( Stats.StatFunction statFunction )
    {
      return this.IsStatFunctionSupported( statFunction );
    }

    /// <summary>
    /// Collects the distinct member types of the function's source properties, or a single null
    /// when it has none. For every one of those types, SupportedStatFunctions must list either the
    /// function's exact type or an abstract base it derives from. For example, sources of type int
    /// and double require both lists to qualify. An unknown source property throws
    /// ArgumentException.
    /// </summary>
    internal bool IsStatFunctionSupported( Stats.StatFunction statFunction )
    {
      if( statFunction == null )
        return false;

      // We use a list instead of a set in case we have duplicate elements.
      var dataTypes = new List<Type>();

      // null is used for the "Count" property, who doesn't have any source.
      if( statFunction.GetSourcePropertyNames().Count > 0 )
        dataTypes.AddRange( statFunction.GetSourcePropertyNames().Select( ( spn ) => this.GetElementMemberType( spn ) ).Distinct() );
      else
        dataTypes.Add( null );

      var statFunctionType = statFunction.GetType();

      bool findSupportedStatFunctionType = false;

      foreach( var type in dataTypes )
      {
        // Check if all the sourceProperties are supported.
        // statFunctionType is concrete.

        findSupportedStatFunctionType = false;

        foreach( var supportedStatFunctionType in this.SupportedStatFunctions( type ) )
        {
          // the member type is supported
          // supportedStatFunctionType can be abstract.
          findSupportedStatFunctionType = ( ( supportedStatFunctionType == statFunctionType )
            || ( supportedStatFunctionType.IsAbstract && supportedStatFunctionType.IsAssignableFrom( statFunctionType ) ) );

          if( findSupportedStatFunctionType )
            break;
        }

        // We haven't find one supported stat operator for a source property, 
        // which means that the statfunction is not supported.
        if( !findSupportedStatFunctionType )
          break;
      }

      // The loop breaks on the first type that fails, so this is true only when every type found a
      // match.
      return findSupportedStatFunctionType;
    }

    internal virtual bool IsSortOrderSupported( IEnumerable<SortDescription> sortOrder )
    {
      return this.CanSortBy( sortOrder );
    }

    /// <summary>
    /// A null predicate is always accepted; a real predicate needs CanFilterPredicate.
    /// </summary>
    internal bool CanFilterBy( Predicate<object> predicate )
    {
      return ( predicate == null || this.CanFilterPredicate );
    }

    /// <summary>
    /// A null expression is accepted. CanFilter false rejects every expression. Otherwise the
    /// visitor requires every leaf's member and operator to be supported.
    /// </summary>
    internal bool CanFilterBy( FilterExpressionBase filterExpression )
    {
      if( filterExpression == null )
        return true;

      // Return false if any leaf expression value does not exist in the element type.
      // Return false if can filter and operator are not both supported.
      if( this.CanFilter == false )
        return false;

      var canFilterByVisitor = new CanFilterByVisitor( filterExpression, this.GetElementMemberType, this.GetSupportedFilterOperators );
      return canFilterByVisitor.Result;
    }

    /// <summary>
    /// Ignores the properties by default; only the CanJump flag decides.
    /// </summary>
    internal virtual bool CanJumpTo( IEnumerable<SortDescription> properties )
    {
      return this.CanJump;
    }

    internal virtual int GetPageSize()
    {
      return this.PageSize;
    }

    /// <summary>
    /// Reads PrimaryKeyInfo, which calls GetPrimaryKeyInfo the first time. Throws when no key
    /// column is listed.
    /// </summary>
    internal void CheckMinimumRequirements()
    {
      // Throw an exception if no primary key has been provided.
      if( this.PrimaryKeyInfo.Count() <= 0 )
        throw new InvalidOperationException( "An attempt was made to use a data source that has not provided a primary key." );
    }

    #region Query Methods

    #region CountQuery Methods

    /// <summary>
    /// The capability checks throw right away, before anything is queued. After unwrapping, the
    /// query is scheduled under the count call id. EndExecuteCountQueryInternal must then be the
    /// matching end, because it validates that id.
    /// </summary>
    internal IAsyncResult BeginExecuteCountQueryInternal( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // Check if the query is supported.
      if( this.CanCount == false )
        throw new DataInternalException( "The underlying data source does not support counting." );

      // Only a predicate in Filter.Filter needs CanFilterPredicate; a Filter object without a
      // predicate passes this check.
      if( ( queryParameters.Filter != null )
        && ( queryParameters.Filter.Filter != null )
        && ( this.CanFilterPredicate == false ) )
        throw new DataInternalException( "The underlying data source does not support filtering." );

      if( ( queryParameters.Jump != null ) && ( this.CanJump == false ) )
        throw new DataInternalException( "The underlying data source does not support jumping." );

      if( ( queryParameters.FilterGroup != null ) && ( this.CanFilterGroup == false ) )
        throw new DataInternalException( "The underlying data source does not support group filtering." );

      // Unwrap the layer of the queryParameters parameter.
      queryParameters = UnwrapLayer( queryParameters );

      // Start the task.
      var executeCountQueryResult = this.BeginExecute(
        ExecuteCountQueryCallId,
        ( cb, st ) => { return this.BeginExecuteCountQueryCore( queryParameters, cb, st ); },
        this.EndExecuteCountQueryCore,
        callback,
        state );

      return executeCountQueryResult;
    }

    /// <summary>
    /// The call result is the Tuple of query result and exception that EndExecute builds. A
    /// captured exception is thrown wrapped in DataSourceProviderException. A missing result or a
    /// negative count, such as -1, is rejected.
    /// </summary>
    internal CountQueryResult EndExecuteCountQueryInternal( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteCountQueryCallId );

      var queryResult = asyncResult.GetCallResult<Tuple<object, Exception>>();
      var countQueryResult = queryResult.Item1 as CountQueryResult;
      var exception = queryResult.Item2;

      if( exception != null )
        throw new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", exception );

      if( countQueryResult == null )
        throw new DataSourceProviderException( "The query result is required." );

      if( countQueryResult.Count < 0 )
        throw new DataSourceProviderException( "The count value cannot be less than zero." );

      return this.WrapDataObjectQueryResult( countQueryResult );
    }

    #endregion

    #region DataQuery Methods

    /// <summary>
    /// Checks Skip, Sort, the predicate filter, ItemJump and Jump against their flags. UnwrapLayer
    /// then replaces a wrapped ItemJump item with its underlying data.
    /// </summary>
    internal IAsyncResult BeginExecuteDataQueryInternal( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // Check if the query is supported.
      if( ( queryParameters.Skip != null ) && ( this.CanSkip == false ) )
        throw new DataInternalException( "The underlying data source does not support skipping." );

      if( ( queryParameters.Sort != null ) && ( this.CanSort == false ) )
        throw new DataInternalException( "The underlying data source does not support sorting." );

      if( ( queryParameters.Filter != null ) && ( queryParameters.Filter.Filter != null ) && ( this.CanFilterPredicate == false ) )
        throw new DataInternalException( "The underlying data source does not support filtering." );

      if( ( queryParameters.ItemJump != null ) && ( this.CanJumpToItem == false ) )
        throw new DataInternalException( "The underlying data source does not support jumping to items." );

      if( ( queryParameters.Jump != null ) && ( this.CanJump == false ) )
        throw new DataInternalException( "The underlying data source does not support jumping." );

      // Unwrap the layer of the queryParameters parameter.
      queryParameters = UnwrapLayer( queryParameters );

      // Start the task.
      return this.BeginExecute(
        ExecuteDataQueryCallId,
        ( cb, st ) => { return this.BeginExecuteDataQueryCore( queryParameters, cb, st ); },
        this.EndExecuteDataQueryCore,
        callback,
        state );
    }

    /// <summary>
    /// A null InlineCount or TotalCount counts as 0 and passes; only negatives are rejected. The
    /// returned Data is rewrapped by a lazy iterator, so an item not of ElementType throws only
    /// when the caller enumerates it.
    /// </summary>
    internal DataQueryResult EndExecuteDataQueryInternal( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteDataQueryCallId );

      var queryResult = asyncResult.GetCallResult<Tuple<object, Exception>>();
      var dataQueryResult = queryResult.Item1 as DataQueryResult;
      var exception = queryResult.Item2;

      if( exception != null )
        throw new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", exception );

      if( dataQueryResult == null )
        throw new DataSourceProviderException( "The query result is required." );

      if( dataQueryResult.InlineCount.GetValueOrDefault( 0 ) < 0 )
        throw new DataSourceProviderException( "The inline count cannot be less than zero." );

      if( dataQueryResult.TotalCount.GetValueOrDefault( 0 ) < 0 )
        throw new DataSourceProviderException( "The total count cannot be less than zero." );

      return this.WrapDataObjectQueryResult( dataQueryResult );
    }

    #endregion

    #region GroupCountQuery Methods

    /// <summary>
    /// Same order of steps as the count query, gated by CanGroupCount.
    /// </summary>
    internal IAsyncResult BeginExecuteGroupCountQueryInternal( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // Check if the query is supported.
      if( this.CanGroupCount == false )
        throw new DataInternalException( "The underlying data source does not support group counting." );

      if( ( queryParameters.Filter != null )
        && ( queryParameters.Filter.Filter != null )
        && ( this.CanFilterPredicate == false ) )
        throw new DataInternalException( "The underlying data source does not support filtering." );

      if( ( queryParameters.Jump != null ) && ( this.CanJump == false ) )
        throw new DataInternalException( "The underlying data source does not support jumping." );

      if( ( queryParameters.FilterGroup != null ) && ( this.CanFilterGroup == false ) )
        throw new DataInternalException( "The underlying data source does not support group filtering." );

      // Unwrap the layer of the queryParameters parameter.
      queryParameters = UnwrapLayer( queryParameters );

      // Start the task.
      return this.BeginExecute(
        ExecuteGroupCountQueryCallId,
        ( cb, st ) => { return this.BeginExecuteGroupCountQueryCore( queryParameters, cb, st ); },
        this.EndExecuteGroupCountQueryCore,
        callback,
        state );
    }

    internal GroupCountQueryResult EndExecuteGroupCountQueryInternal( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteGroupCountQueryCallId );

      var queryResult = asyncResult.GetCallResult<Tuple<object, Exception>>();
      var groupCountQueryResult = queryResult.Item1 as GroupCountQueryResult;
      var exception = queryResult.Item2;

      if( exception != null )
        throw new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", exception );

      if( groupCountQueryResult == null )
        throw new DataSourceProviderException( "The query result is required." );

      // GroupCounts is mandatory, unlike the counts of a data query.
      if( groupCountQueryResult.GroupCounts == null )
        throw new DataSourceProviderException( "The query result must provided a GroupCounts value." );

      return this.WrapDataObjectQueryResult( groupCountQueryResult );
    }

    #endregion

    #region StatQuery Methods

    /// <summary>
    /// After the capability checks and unwrapping, the method requires a StatFunction. It refuses
    /// one already in calculation, initializes the function's accumulation types, then runs it
    /// either as a single native query or as a chain of prerequisite queries.
    /// </summary>
    internal IAsyncResult BeginExecuteStatQueryInternal( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // Check if the query is supported.
      if( this.CanCalculateStats == false )
        throw new DataInternalException( "The underlying data source does not support statistical functions." );

      if( ( queryParameters.Filter != null )
        && ( queryParameters.Filter.Filter != null )
        && ( this.CanFilterPredicate == false ) )
        throw new DataInternalException( "The underlying data source does not support filtering." );

      if( ( queryParameters.FilterGroup != null ) && ( this.CanFilterGroup == false ) )
        throw new DataInternalException( "The underlying data source does not support group filtering." );

      // Unwrap the layer of the queryParameters parameter.
      queryParameters = this.UnwrapLayer( queryParameters );

      // Check if the statFunction is not currently in calculation.
      var statFunction = ( queryParameters.Function != null ) ? queryParameters.Function.StatFunction : null;

      // A stat query without a function is refused here.
      if( statFunction == null )
        throw new DataInternalException();

      // Check if the statFunction is not currently in calculation.
      this.CheckIfStatFunctionIsInCalculation( statFunction );

      // Initialize the statFunction and its prerequisite functions.
      this.InitializeStatFunction( statFunction );

      // Compute the result.
      IAsyncResult result;

      // By default the native path is taken when SupportedStatFunctions covers every source type.
      if( this.IsStatFunctionSupportedNatively( statFunction ) )
      {
        // Start the numeric statistical function query directly and natively, can be called directly.
        result = this.StartNativeStatQuery( queryParameters, statFunction, null, callback, state );
      }
      else
      {
        // Start an execution that will perform a native query for all the statFunctions needed 
        // to calculate the statFunction.
        result = this.StartPrerequisiteStatQuery( queryParameters, statFunction, callback, state );
      }

      return result;
    }

    /// <summary>
    /// Unlike the other End methods, a captured exception does not throw: it becomes a StatResult
    /// carrying the exception, so stat failures reach the caller as a value.
    /// </summary>
    internal StatQueryResult EndExecuteStatQueryInternal( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteStatQueryCallId );

      var queryResult = asyncResult.GetCallResult<Tuple<object, Exception>>();
      var statQueryResult = queryResult.Item1 as StatQueryResult;
      var exception = queryResult.Item2;

      if( exception != null )
        statQueryResult = new StatQueryResult( new Stats.StatResult( exception ) );

      if( statQueryResult == null )
        throw new DataSourceProviderException( "The query result is required." );

      return this.WrapDataObjectQueryResult( statQueryResult );
    }

    #endregion

    #region CancelQuery Methods

    /// <summary>
    /// Only flags the scheduled task. A waiting query is skipped when it reaches the head. A
    /// running one completes, but EndExecute then drops its result. An id no longer queued is
    /// ignored.
    /// </summary>
    internal void CancelQuery( IAsyncResult asyncResult )
    {
      m_taskScheduler.Cancel( asyncResult );
    }

    #endregion

    #endregion

    #region BeginExecute Methods

    /// <summary>
    /// The returned AsyncResult also serves as the scheduler's task id. The query's Begin method
    /// runs from a scheduled action, and its callback goes through EndExecute, which delivers the
    /// result inline or through the dispatcher. isCompletedSynchronously becomes false right after
    /// Enqueue returns, so it is true only when the callback runs within Enqueue itself.
    /// </summary>
    private IAsyncResult BeginExecute( Guid callId, Func<AsyncCallback, object, IAsyncResult> beginExecuteMethod, Func<IAsyncResult, object> endExecuteMethod, AsyncCallback callback, object state )
    {
      // The result object that the user will wait for the result.
      // Start with the default value to be sure that the starting mode is correct.
      var asyncResult = new AsyncResult( callId, callback, state );

      // Flag that indicates if the query has been completed synchronously or not.
      bool isCompletedSynchronously = true;

      // The task identifier used to keep track of this executution.
      IAsyncResult taskId = asyncResult;
      // Shared by every attempt of this call, so the retry count passed to UnhandledException
      // handlers grows across retries.
      var taskRetryAttempt = new RetryAttempt();

      // To receive the query's result.
      var queryCallback = new AsyncCallback( ar =>
      {
        // Inline delivery needs both conditions: this method has not yet returned, and the inner
        // call reports CompletedSynchronously. StartSync then completes the caller's result on the
        // current thread.
        Action<object> sendResultMethod = null;

        // Make sure that it was really synchronous. 
        // The first part of the test is for ADO, the second for LINQ.
        if( isCompletedSynchronously && ar.CompletedSynchronously )
        {
          // Keep the default value that was setup at the beginning of the method.
          sendResultMethod = asyncResult.StartSync;
        }
        else
        {
          // Delivery for the asynchronous path: posts asyncResult.Start(qr, true) to the
          // dispatcher. If posting throws, the error is wrapped and rethrown through
          // HandleAsyncException.
          sendResultMethod = delegate( object qr )
          {
            try
            {
              // Raise the Completed event in the Dispatcher thread.
              // Some controls won't agree to be re-populated in a different thread.
              this.Dispatcher.BeginInvoke( new Action( delegate()
                {
                  asyncResult.Start( qr, true );
                } )
              );
            }
            catch( Exception ex )
            {
              Exception exception = ex;

              // A DataSourceProviderException is passed on as is; any other exception is wrapped
              // in one.
              if( !( exception is DataSourceProviderException ) )
                exception = new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", ex );

              this.HandleAsyncException( exception );
            }
          };
        }

        // Both delivery paths share EndExecute, which owns retry, dequeue and cancel handling.
        this.EndExecute( sendResultMethod, endExecuteMethod, ar, taskId, taskRetryAttempt );
      } );

      // Declare a generic task.
      Action beginExecuteQueryAction = new Action( delegate()
        {
          // A failure inside the Begin call is resolved here by the UnhandledException handler.
          // Retry raises the count and restarts this task, which is the head because only the head
          // runs. Quit builds an AsyncResult tagged ExecuteExceptionCallId whose callback is
          // queryCallback, so EndExecute receives the exception as the query outcome. Any other
          // answer rethrows.
          try
          {
            // Start the query to the underlying data storage.
            // Generic part of the task.
            beginExecuteMethod.Invoke( queryCallback, null );
          }
          catch( Exception ex )
          {
            ErrorResultAction errorResultAction = this.HandleException( ex, taskRetryAttempt.Count );

            if( errorResultAction == ErrorResultAction.Retry )
            {
              taskRetryAttempt.Increment();
              // Restart puts this same action back at the head and runs it again.
              m_taskScheduler.Restart( taskId );
            }
            else if( errorResultAction == ErrorResultAction.Quit )
            {
              // Create an asyncResult that indicates that the call ended with an exception.
              var exceptionToSend = new AsyncResult( ExecuteExceptionCallId, queryCallback, null );

              // Make sure that it was really synchronous.
              if( isCompletedSynchronously )
                exceptionToSend.StartSync( ex );
              else
                exceptionToSend.StartAsync( ex );
            }
            else
            {
              // A DataSourceProviderException is wrapped in a new one; any other exception is
              // rethrown unchanged.
              if( ex is DataSourceProviderException )
                throw new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", ex );

              throw;
            }
          }
        } );

      // Enqueue the task.
      m_taskScheduler.Enqueue( taskId, beginExecuteQueryAction );

      // Declare that this query will not be completed synchronously in the queryCallback.
      isCompletedSynchronously = false;

      return asyncResult;
    }

    /// <summary>
    /// Gets the outcome: the exception carried by the Quit path's ExecuteExceptionCallId result, or
    /// else whatever endExecuteMethod returns or throws. The handler then decides. Retry reruns the
    /// task unless it was canceled. Quit lets the exception travel to the caller in the tuple. Any
    /// other answer throws here.
    /// </summary>
    private void EndExecute( Action<object> sendResultMethod, Func<IAsyncResult, object> endExecuteMethod, IAsyncResult asyncResult, IAsyncResult taskId, RetryAttempt taskRetryAttempt )
    {
      // Check if the call to BeginExecute has been successfull or not.
      object queryResult = null;
      Exception exception = null;

      if( asyncResult.UseCallId( ExecuteExceptionCallId ) )
      {
        exception = asyncResult.GetCallResult<Exception>();
      }
      else
      {
        try
        {
          queryResult = endExecuteMethod.Invoke( asyncResult );
        }
        catch( Exception e )
        {
          exception = e;
        }
      }

      // EndExecute action.
      var endExecuteAction =
        new Action( delegate()
        {
          // Set only by a Retry answer; combined with the cancel check below.
          bool retryIsNeeded = false;

          if( exception != null )
          {
            var errorResultAction = this.HandleException( exception, taskRetryAttempt.Count );

            if( errorResultAction == ErrorResultAction.Retry )
            {
              // Increment the retry count.
              // Anything executed after this call will re-execute the same action with the same parameters.
              taskRetryAttempt.Increment();

              // Retry the query.
              retryIsNeeded = true;
            }
            else if( errorResultAction != ErrorResultAction.Quit )
            {
              // Stop the query.
              // Throw the exception again to be consistent with ADO/LINQ.
              if( exception is DataSourceProviderException )
                throw new DataSourceProviderException( "An unhandled exception was raised by the DataSourceProvider. Refer to the InnerException for more information.", exception );

              // Any answer other than Retry or Quit stops the query by throwing on the thread
              // running the callback.
              throw new DataInternalException( exception );
            }

            // Let the value of variable exception leak to the query result.
          }

          // Check if the query has been canceled.
          bool isCanceled = m_taskScheduler.IsCanceled( taskId );

          // A canceled query is not retried. IsCanceled also answers true once the task has left
          // the queue.
          if( retryIsNeeded && !isCanceled )
          {
            // Restart the query.
            m_taskScheduler.Restart( taskId );
          }
          else
          {
            // Dequeue the task.
            m_taskScheduler.Dequeue( taskId );

            // The dequeue happens first, so the next query may start before this result is
            // delivered. No result is sent for a canceled query.
            if( !isCanceled )
            {
              // Send the query's result to the user.
              var result = new Tuple<object, Exception>( queryResult, exception );
              // This tuple is what the End*Internal methods read back through GetCallResult.
              sendResultMethod( result );
            }
          }
        } );

      endExecuteAction();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Hook called by Init after the dispatcher, synchronization context and scheduler exist.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    /// <summary>
    /// Init the data source provider with its Dispatcher
    /// </summary>
    internal void Init( Dispatcher dispatcher )
    {
      if( dispatcher == null )
        throw new ArgumentNullException( "dispatcher" );

      if( ( m_dispatcher != null ) && ( m_dispatcher != dispatcher ) )
        throw new DataInternalException();

      if( m_isInitialized )
        return;

      m_dispatcher = dispatcher;

      m_synchonizationContext = new DispatcherSynchronizationContext( dispatcher );

      // Create the scheduler and try to get the throttler if it's an IAsyncDataSourceProvider.
      m_taskScheduler = new TaskScheduler( this as IAsyncDataSourceProvider );

      // Initialize the provider only if everything else succeeded.
      this.Initialize();

      // Set last, so a throwing Initialize leaves the provider uninitialized, and a later Init
      // with the same dispatcher repeats the setup.
      m_isInitialized = true;
    }

    /// <summary>
    /// "." names the element type itself. Any other name is resolved against ElementType by
    /// ComplexStringHelper, and a null type from it means the member does not exist.
    /// </summary>
    internal virtual bool FindElementMemberType( string memberName, out Type type )
    {
      type = null;

      var elementType = this.ElementType;

      if( memberName == "." )
      {
        type = elementType;
        return true;
      }

      type = ComplexStringHelper.GetExpressionTypeFromString( memberName, elementType );

      return ( type != null );
    }

    /// <summary>
    /// Throws for a null name and for a name FindElementMemberType cannot resolve.
    /// </summary>
    internal Type GetElementMemberType( string memberName )
    {
      if( memberName == null )
        throw new ArgumentNullException( "memberName" );

      Type type;

      if( this.FindElementMemberType( memberName, out type ) )
        return type;

      throw new ArgumentException( "The specified member name does not exist.", "memberName" );
    }

    internal bool TryGetElementMemberType( string memberName, out Type type )
    {
      type = null;

      return this.FindElementMemberType( memberName, out type );
    }

    #endregion

    #region Wrapping

    // No corresponding unwrap method, since IEnumerable<RawDataItem>
    // can be converted to an IEnumerable via Cast or ConvertAll in
    // order to unwrap.
    internal RawDataItem WrapDataObject( object item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      RawDataItem dataItem;

      if( !this.TryWrapDataObject( item, out dataItem ) )
        throw new DataInternalException();

      return dataItem;
    }

    /// <summary>
    /// A RawDataItem whose Data is of ElementType is returned as the same instance; a bare element
    /// gets a new wrapper. For example, with ElementType Customer, a Customer is wrapped once, and
    /// passing that wrapper back returns it unchanged. Null and other types give false and a null
    /// dataItem.
    /// </summary>
    internal virtual bool TryWrapDataObject( object item, out RawDataItem dataItem )
    {
      if( item != null )
      {
        dataItem = item as RawDataItem;

        object actualDataItem = ( dataItem != null ) ? dataItem.Data : item;

        if( this.IsOfElementType( actualDataItem ) )
        {
          if( dataItem == null )
            dataItem = new RawDataItem( item );

          return true;
        }
      }

      dataItem = null;
      return false;
    }

    internal object UnwrapDataObject( RawDataItem dataItem )
    {
      if( dataItem == null )
        throw new ArgumentNullException( "dataItem" );

      object item;

      if( !this.TryUnwrapDataObject( dataItem, out item ) )
        throw new DataInternalException();

      return item;
    }

    /// <summary>
    /// Returns the wrapper's Data only when that data is of ElementType.
    /// </summary>
    internal virtual bool TryUnwrapDataObject( RawDataItem dataItem, out object item )
    {
      if( dataItem != null )
      {
        object originalItem = dataItem.Data;

        if( this.IsOfElementType( originalItem ) )
        {
          item = originalItem;

          return true;
        }
      }

      item = null;
      return false;
    }

    internal object UnwrapLayer( RawDataItem dataItem )
    {
      if( dataItem == null )
        throw new ArgumentNullException( "dataItem" );

      object item;

      if( !this.TryUnwrapLayer( dataItem, out item ) )
        throw new DataInternalException( "The item cannot be retrieved." );

      return item;
    }

    /// <summary>
    /// By default this is the same as TryUnwrapDataObject.
    /// </summary>
    internal virtual bool TryUnwrapLayer( RawDataItem dataItem, out object item )
    {
      return this.TryUnwrapDataObject( dataItem, out item );
    }

    #endregion

    #region Wrapping Helper Methods

    /// <summary>
    /// A lazy iterator: null yields nothing, and an item not of ElementType throws only when it is
    /// reached during enumeration.
    /// </summary>
    private IEnumerable<RawDataItem> WrapDataObjects( IEnumerable items )
    {
      if( items == null )
      {
        // Do not convert for null.
        yield break;
      }

      foreach( var item in items )
      {
        yield return this.WrapDataObject( item );
      }
    }

    private CountQueryResult WrapDataObjectQueryResult( CountQueryResult queryResult )
    {
      // No associated data to wrap.
      return queryResult;
    }

    /// <summary>
    /// Data is rewrapped lazily; both counts are copied unchanged.
    /// </summary>
    private DataQueryResult WrapDataObjectQueryResult( DataQueryResult queryResult )
    {
      if( queryResult == null )
        return queryResult;

      return new DataQueryResult(
        this.WrapDataObjects( ( IEnumerable )queryResult.Data ),
        queryResult.InlineCount,
        queryResult.TotalCount );
    }

    private GroupCountQueryResult WrapDataObjectQueryResult( GroupCountQueryResult queryResult )
    {
      // No associated data to wrap.
      return queryResult;
    }

    private StatQueryResult WrapDataObjectQueryResult( StatQueryResult queryResult )
    {
      // No associated data to wrap.
      return queryResult;
    }

    /// <summary>
    /// Items that cannot be wrapped are silently dropped. A description is recreated only when
    /// wrapping produced a different object, meaning a bare element got a new wrapper; an existing
    /// wrapper keeps its description.
    /// </summary>
    private IEnumerable<ItemChangedDescription> WrapDataObjectItemsChangedDescription( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      if( itemsChanged == null )
      {
        yield break;
      }

      foreach( var itemChanged in itemsChanged )
      {
        object oldItem = itemChanged.Item;

        RawDataItem dataItem;
        if( this.TryWrapDataObject( oldItem, out dataItem ) )
        {
          ItemChangedDescription wrappedItemChanged = ( !object.Equals( oldItem, dataItem ) ) ? itemChanged.CreateWithNewItem( dataItem ) : itemChanged;

          yield return wrappedItemChanged;
        }
      }
    }

    /// <summary>
    /// All three sequences are lazy, so only the ones the chosen constructor enumerates do any
    /// work. ItemChanged uses the wrapped descriptions; every other action uses the new and old
    /// item lists.
    /// </summary>
    private DataSourceChangedEventArgs WrapDataObjectEventArgs( DataSourceChangedEventArgs eventArgs )
    {
      var action = eventArgs.Action;
      var newItems = this.WrapDataObjects( eventArgs.NewItems );
      var oldItems = this.WrapDataObjects( eventArgs.OldItems );
      var itemsChanged = this.WrapDataObjectItemsChangedDescription( eventArgs.ItemsChanged );

      DataSourceChangedEventArgs wrappedEventArgs;

      if( action == DataSourceChangedAction.ItemChanged )
      {
        wrappedEventArgs = new DataSourceChangedEventArgs( itemsChanged );
      }
      else
      {
        wrappedEventArgs = new DataSourceChangedEventArgs(
          action,
          newItems.Cast<object>(),
          oldItems.Cast<object>() );
      }

      return wrappedEventArgs;
    }

    /// <summary>
    /// Each element is cast to RawDataItem, so any other object throws InvalidCastException during
    /// enumeration.
    /// </summary>
    private IEnumerable<object> UnwrapLayer( IEnumerable items )
    {
      if( items == null )
      {
        // Do not convert for null.
        yield break;
      }

      foreach( RawDataItem item in items )
      {
        yield return this.UnwrapLayer( item );
      }
    }

    private CountQueryParameters UnwrapLayer( CountQueryParameters queryParameters )
    {
      // No change required.
      return queryParameters;
    }

    /// <summary>
    /// Only ItemJump holds an item that needs unwrapping. When unwrapping returns the same object,
    /// the parameters are reused; otherwise they are copied with a new ItemJumpRequest.
    /// </summary>
    private DataQueryParameters UnwrapLayer( DataQueryParameters queryParameters )
    {
      if( queryParameters.ItemJump == null )
      {
        // No change required.
        return queryParameters;
      }

      // Assume the ItemJump.Item is of correct type, since the ItemJump.Item must have come from local data.
      var rawDataItem = ( RawDataItem )queryParameters.ItemJump.Item;

      object unwrappedItem = this.UnwrapLayer( rawDataItem );

      if( object.Equals( unwrappedItem, rawDataItem ) )
      {
        // No change required.
        return queryParameters;
      }

      var unwrappedItemJump = new ItemJumpRequest( unwrappedItem );
      return new DataQueryParameters(
        queryParameters.Take,
        queryParameters.Skip,
        queryParameters.Sort,
        queryParameters.Filter,
        unwrappedItemJump,
        queryParameters.Jump );
    }

    private GroupCountQueryParameters UnwrapLayer( GroupCountQueryParameters queryParameters )
    {
      // No change required.
      return queryParameters;
    }

    private StatQueryParameters UnwrapLayer( StatQueryParameters queryParameters )
    {
      // No change required.
      return queryParameters;
    }

    /// <summary>
    /// Each element is cast to RawDataItem during enumeration; a description is recreated only when
    /// unwrapping yields a different object.
    /// </summary>
    private IEnumerable<ItemChangedDescription> UnwrapLayer( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      if( itemsChanged == null )
      {
        yield break;
      }

      foreach( var itemChanged in itemsChanged )
      {
        // Should only be given items of the correct type.
        var oldItem = ( RawDataItem )itemChanged.Item;

        object unwrappedItem = this.UnwrapLayer( oldItem );

        ItemChangedDescription unwrappedItemChanged = ( !object.Equals( unwrappedItem, oldItem ) ) ? itemChanged.CreateWithNewItem( oldItem ) : itemChanged;

        yield return unwrappedItemChanged;
      }
    }

    /// <summary>
    /// Null is never of the element type. Subclasses of ElementType are accepted.
    /// </summary>
    private bool IsOfElementType( object item )
    {
      return ( item != null ) && ( this.ElementType.IsAssignableFrom( item.GetType() ) );
    }

    #endregion

    #region StatFunction Execution Helper Methods

    /// <summary>
    /// InCalculation is set when a stat query begins, so this refuses to start a second overlapping
    /// query on the same StatFunction instance.
    /// </summary>
    internal virtual void CheckIfStatFunctionIsInCalculation( Stats.StatFunction statFunction )
    {
      // Check if the statFunction is not currently in calculation.
      if( ( statFunction != null ) && statFunction.InCalculation )
        throw new DataInternalException();
    }

    /// <summary>
    /// Toggles the InCalculation flag checked by CheckIfStatFunctionIsInCalculation.
    /// </summary>
    internal virtual void SetStatFunctionCalculationState( Stats.StatFunction statFunction, bool inCalculation )
    {
      if( statFunction == null )
        return;

      // Don't throw in case of any errors.
      if( inCalculation )
        statFunction.StartCalculation();
      else
        statFunction.EndCalculation();
    }

    /// <summary>
    /// Wraps a Begin method. It resets the function, feeds it the prerequisite results from
    /// statResults, marks it in calculation, then calls the method. On failure it clears the mark
    /// and rethrows, so the function can be queried again.
    /// </summary>
    private Func<AsyncCallback, object, IAsyncResult> CreateBeginExecuteStatQuery( Func<StatQueryParameters, AsyncCallback, object, IAsyncResult> method, StatQueryParameters queryParameters, Stats.StatFunction statFunction, IDictionary<Stats.StatFunction, Stats.StatResult> statResults )
    {
      return delegate( AsyncCallback cb, object st )
      {
        try
        {
          PreparePrerequisiteFunctions( statFunction, statResults );
          this.SetStatFunctionCalculationState( statFunction, true );

          return method( queryParameters, cb, st );
        }
        catch( Exception )
        {
          this.SetStatFunctionCalculationState( statFunction, false );
          throw;
        }
      };
    }

    /// <summary>
    /// Any exception from the End method becomes a StatResult carrying it, and the finally block
    /// always clears the calculation mark.
    /// </summary>
    private Func<IAsyncResult, StatQueryResult> CreateEndExecuteStatQuery( Func<IAsyncResult, StatQueryResult> method, Stats.StatFunction statFunction )
    {
      return delegate( IAsyncResult iar )
      {
        try
        {
          return method( iar );
        }
        catch( Exception ex )
        {
          return new StatQueryResult( new Stats.StatResult( ex ) );
        }
        finally
        {
          this.SetStatFunctionCalculationState( statFunction, false );
        }
      };
    }

    /// <summary>
    /// Scheduled through BeginExecute under ExecuteStatQueryCallId, so it ends through
    /// EndExecuteStatQueryInternal. statResults lets the begin wrapper feed already-computed
    /// prerequisites.
    /// </summary>
    private IAsyncResult StartNativeStatQuery( StatQueryParameters queryParameters, Stats.StatFunction statFunction, IDictionary<Stats.StatFunction, Stats.StatResult> statResults, AsyncCallback callback, object state )
    {
      var beginExecuteNative = this.CreateBeginExecuteStatQuery( this.BeginExecuteStatQueryCore, queryParameters, statFunction, statResults );
      var endExecuteStatQuery = this.CreateEndExecuteStatQuery( this.EndExecuteStatQueryCore, statFunction );
      Func<IAsyncResult, Object> endExecute = delegate( IAsyncResult iar )
        {
          return endExecuteStatQuery( iar );
        };

      return this.BeginExecute( ExecuteStatQueryCallId, beginExecuteNative, endExecute, callback, state );
    }


    /// <summary>
    /// The outer AsyncResult is started with the prerequisite-chain Begin method and a
    /// continuation. The continuation packs the chain's result or exception into the same Tuple
    /// shape that EndExecuteStatQueryInternal unpacks.
    /// </summary>
    private IAsyncResult StartPrerequisiteStatQuery( StatQueryParameters queryParameters, Stats.StatFunction statFunction, AsyncCallback callback, object state )
    {
      var result = new AsyncResult( ExecuteStatQueryCallId, callback, state );

      // null statResults here, so the begin wrapper only resets the target; the chain fills
      // prerequisites per step.
      var beginExecuteGetStatValue = this.CreateBeginExecuteStatQuery( this.BeginExecuteStatQueryPrerequisiteFunctions, queryParameters, statFunction, null );
      var endExecuteGetStatValue = this.CreateEndExecuteStatQuery( this.EndExecuteStatQueryPrerequisiteFunctions, statFunction );

      Func<AsyncResult, IAsyncResult, DependentCallResult> endGetStatValue =
        delegate( AsyncResult par, IAsyncResult iar )
        {
          StatQueryResult statQueryResult;
          Exception exception;

          try
          {
            statQueryResult = endExecuteGetStatValue( iar );
            exception = null;
          }
          catch( Exception ex )
          {
            statQueryResult = null;
            exception = ex;
          }

          return new DependentCallResult( new Tuple<object, Exception>( statQueryResult, exception ) );
        };

      result.Start( beginExecuteGetStatValue, endGetStatValue );

      return result;
    }

    /// <summary>
    /// Lists the queryable functions in dependency order, with the target last, and gives each its
    /// own parameters, copying Sort, Filter and FilterGroup. The functions then run one at a time:
    /// begin peeks the queue head, end dequeues it and stores its result. For example, target T
    /// with native prerequisites P1 and P2 gives [P1, P2, T]; P1 and P2 are queried, then T is
    /// computed from their results without a query.
    /// </summary>
    private IAsyncResult BeginExecuteStatQueryPrerequisiteFunctions( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = new AsyncResult( ExecuteStatQueryPrerequisiteFunctionsCallId, callback, state );

      var statFunction = queryParameters.Function.StatFunction;
      var queryableStatFunctions = new List<Stats.StatFunction>();

      if( this.GetQueryableStatFunctions( statFunction, queryableStatFunctions ) == false )
        // There is no way to compute all the prerequisite values via native calls.
        // Needed by the algorithms: Min with double, Min with string, Query done via cache.
        throw new DataInternalException( "The StatFunction isn't supported by the DataSourceProvider." );

      // Uses the equivalence comparer, so equivalent function instances share one stored result.
      var statResults = new Dictionary<Stats.StatFunction, Stats.StatResult>( new StatFunctionEqualityComparer() );
      var remainingQueries = new Queue<Tuple<Stats.StatFunction, StatQueryParameters>>();

      // Create the remaining queries.
      foreach( var item in queryableStatFunctions )
      {
        // Copy all the StatQuery except for the StatRequest.
        var statRequest = new StatRequest( item );
        var numericQueryParameters = new StatQueryParameters( statRequest, queryParameters.Sort, queryParameters.Filter, queryParameters.FilterGroup );

        // Enqueue the item.
        remainingQueries.Enqueue( new Tuple<Stats.StatFunction, StatQueryParameters>( item, numericQueryParameters ) );
      }

      Func<AsyncCallback, object, IAsyncResult> beginGetStatValue = delegate( AsyncCallback cb, object st )
        {
          var pair = remainingQueries.Peek();
          var currentStatFunction = pair.Item1;

          // The target was already marked in calculation by the begin wrapper, so only the other
          // functions are checked.
          if( currentStatFunction != statFunction )
            this.CheckIfStatFunctionIsInCalculation( currentStatFunction );

          this.InitializeStatFunction( currentStatFunction );

          var returnValue = this.BeginExecuteNativeStatQuery( pair.Item2, currentStatFunction, statResults, cb, st );

          return returnValue;
        };

      // Declared first as null so the delegate can refer to itself when chaining to the next step.
      Func<AsyncResult, IAsyncResult, DependentCallResult> endGetStatValue = null;
      endGetStatValue =
        delegate( AsyncResult par, IAsyncResult iar )
        {
          var statQueryResult = this.EndExecuteNativeStatQuery( iar );
          var statResult = statQueryResult.Result;

          // A null StatResult ends the chain early with that query result.
          if( statResult == null )
          {
            return new DependentCallResult( statQueryResult );
          }
          else
          {
            // When a step completed asynchronously, the results stored by earlier steps are
            // flagged IsEstimate.
            if( iar.CompletedSynchronously == false )
              foreach( var sr in statResults.Values )
                sr.IsEstimate = true;

            var currentStatFunction = remainingQueries.Dequeue().Item1;
            statResults.Add( currentStatFunction, statResult );

            // Reaching the target, compared by reference, ends the chain. Otherwise the same
            // begin/end pair runs again for the next queued function.
            if( currentStatFunction == statFunction )
            {
              return new DependentCallResult( statQueryResult );
            }
            else
            {
              return new DependentCallResult( null, beginGetStatValue, endGetStatValue );
            }
          }
        };

      result.Start( beginGetStatValue, endGetStatValue );

      return result;
    }

    /// <summary>
    /// Rejects any IAsyncResult not produced by the prerequisite chain.
    /// </summary>
    private StatQueryResult EndExecuteStatQueryPrerequisiteFunctions( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteStatQueryPrerequisiteFunctionsCallId );

      return asyncResult.GetCallResult<StatQueryResult>();
    }

    /// <summary>
    /// Three cases. A function with a stored result completes synchronously with it. A function
    /// that needs no accumulation and whose prerequisites all have results is computed locally with
    /// GetResult, any exception being captured in the StatResult. Anything else is sent as a real
    /// native query.
    /// </summary>
    private IAsyncResult BeginExecuteNativeStatQuery( StatQueryParameters queryParameters, Stats.StatFunction statFunction, IDictionary<Stats.StatFunction, Stats.StatResult> statResults, AsyncCallback callback, object state )
    {
      var result = new AsyncResult( ExecuteNativeStatQueryCallId, callback, state );

      Stats.StatResult statResult;

      if( !statResults.TryGetValue( statFunction, out statResult ) )
      {
        if( !statFunction.RequiresAccumulation )
        {
          var prerequisiteFunctions = statFunction.PrerequisiteFunctions;

          // A function without prerequisites cannot be computed locally, so it goes to a native
          // query.
          if( ( prerequisiteFunctions != null )
            && ( prerequisiteFunctions.Length > 0 )
            && prerequisiteFunctions.Select( pf => statResults.ContainsKey( pf ) ).All( found => found ) )
          {
            //
            // Calculate
            //
            try
            {
              PreparePrerequisiteFunctions( statFunction, statResults );
              statResult = statFunction.GetResult();
            }
            catch( Exception ex )
            {
              statResult = new Stats.StatResult( ex );
            }

            result.StartSync( new StatQueryResult( statResult ) );
          }
          else
          {
            Func<AsyncCallback, object, IAsyncResult> beginExecuteNative =
              delegate( AsyncCallback cb, object st )
              {
                return this.StartNativeStatQuery( queryParameters, statFunction, statResults, cb, st );
              };

            result.Start(
              beginExecuteNative,
              delegate( AsyncResult par, IAsyncResult iar )
              {
                return new DependentCallResult( this.EndExecuteStatQueryInternal( iar ) );
              } );
          }
        }
        else
        {
          // Use cached values and final value to recalculate, since result could've been impacted by data changes.
          // No caching.
          Func<AsyncCallback, object, IAsyncResult> beginExecuteNative =
            delegate( AsyncCallback cb, object st )
            {
              return this.StartNativeStatQuery( queryParameters, statFunction, statResults, cb, st );
            };

          result.Start(
            beginExecuteNative,
            delegate( AsyncResult par, IAsyncResult iar )
            {
              return new DependentCallResult( this.EndExecuteStatQueryInternal( iar ) );
            } );
        }
      }
      else
      {
        result.StartSync( new StatQueryResult( statResult ) );
      }

      return result;
    }

    /// <summary>
    /// Rejects any IAsyncResult not produced by BeginExecuteNativeStatQuery.
    /// </summary>
    private StatQueryResult EndExecuteNativeStatQuery( IAsyncResult asyncResult )
    {
      // Check if the result correspond to the method we expected.
      asyncResult.ValidateCallEnd( ExecuteNativeStatQueryCallId );

      return asyncResult.GetCallResult<StatQueryResult>();
    }

    /// <summary>
    /// Runs once per function, guarded by IsInitialized. It validates the function, then resolves
    /// each source property's member type in order, with Nullable unwrapped. For example, a source
    /// of type decimal? is passed as decimal. An unknown property name throws ArgumentException.
    /// </summary>
    private void InitializeStatFunction( Stats.StatFunction statFunction )
    {
      if( statFunction == null )
        return;

      // Make sure that the statFunction and his prerequisiteFunctions are in a proper state.
      if( statFunction.IsInitialized == false )
      {
        // Check the parameters of the statFunction.
        statFunction.Validate();

        var propertyNames = statFunction.GetSourcePropertyNames();

        Func<string, Tuple<string, Type>> getCorrespondingOutputSortingOrder =
          delegate( string spn )
          {
            return new Tuple<string, Type>( spn, this.GetElementMemberType( spn ) );
          };

        Func<Tuple<string, Type>, Type> sourcePropertyTypeToUnderlyingSourceType =
          delegate( Tuple<string, Type> a )
          {
            return ( DataUtils.IsNullableStruct( a.Item2 ) ) ? Nullable.GetUnderlyingType( a.Item2 ) : a.Item2;
          };

        // Set the value types used by the output columns of the statFunction to calculate.
        var dataTypes = propertyNames.Select( getCorrespondingOutputSortingOrder ).Select( sourcePropertyTypeToUnderlyingSourceType );
        statFunction.InitializeAccumulationTypes( dataTypes.ToArray() );
      }
    }

    /// <summary>
    /// Always resets the function. When results are given, a prerequisite whose Value is an
    /// Exception is thrown instead of being fed to the function, and a missing prerequisite result
    /// throws DataInternalException.
    /// </summary>
    private static void PreparePrerequisiteFunctions( Stats.StatFunction statFunction, IDictionary<Stats.StatFunction, Stats.StatResult> statResults )
    {
      // Reset any garbage in the prerequisiteFunctions of statFunction.
      statFunction.Reset();

      if( statResults != null )
      {
        var prerequisiteValues = GetPrerequisiteValues( statFunction, statResults );

        if( ( prerequisiteValues != null ) && ( prerequisiteValues.Length > 0 ) )
        {
          for( int index = 0; index < prerequisiteValues.Length; index++ )
          {
            if( prerequisiteValues[ index ].Value is Exception )
              throw ( Exception )prerequisiteValues[ index ].Value;
          }

          statFunction.InitializePrerequisites( prerequisiteValues );
        }
      }
    }

    /// <summary>
    /// Fills the list depth first, with prerequisites before the functions that need them. A
    /// natively supported function is added without looking at its prerequisites. Other functions
    /// need prerequisites, and a function needing accumulation must also pass
    /// IsStatFunctionSupported. A function already listed, by equivalence, is skipped, which stops
    /// repeats. On false the list may stay partly filled.
    /// </summary>
    private bool GetQueryableStatFunctions( Stats.StatFunction targetStatFunction, IList<Stats.StatFunction> queryableStatFunctions )
    {
      if( targetStatFunction == null )
        return false;

      IEqualityComparer<Stats.StatFunction> comparer = new StatFunctionEqualityComparer();

      // Don't check for the prerequisiteFunctions of the targetStatFunction
      // if it's already going to be queried, to avoid infinite recursion.
      if( queryableStatFunctions.Contains( targetStatFunction, comparer ) == false )
      {
        // Always try to use the native statFunction, in case it would be more performant.
        if( this.IsStatFunctionSupportedNatively( targetStatFunction ) )
        {
          // Add the query to the end list of queries tu run.
          queryableStatFunctions.Add( targetStatFunction );
        }
        else
        {
          // Get the prerequisiteFunctions of targetStatFunction to know if it would be queryable or not.
          var prerequisiteFunctions = targetStatFunction.PrerequisiteFunctions;

          // Check if the prerequisiteFunction is null.
          // Check if the StatFunction requires accumulation and is supported.
          if( ( prerequisiteFunctions == null )
            || ( prerequisiteFunctions.Length == 0 )
            || ( ( targetStatFunction.RequiresAccumulation ) && !this.IsStatFunctionSupported( targetStatFunction ) ) )
          {
            // Not queryable.
            return false;
          }

          foreach( Stats.StatFunction currentPrerequisiteFunction in prerequisiteFunctions )
          {
            if( this.GetQueryableStatFunctions( currentPrerequisiteFunction, queryableStatFunctions ) == false )
              // The result is false in each recursive step.
              return false;
          }

          // Add the query to the end list of queries tu run.
          queryableStatFunctions.Add( targetStatFunction );
        }
      }

      return true;
    }

    /// <summary>
    /// The array follows the order of PrerequisiteFunctions. The assertion runs only in debug
    /// builds. Returns null when there are no prerequisites.
    /// </summary>
    private static Stats.StatResult[] GetPrerequisiteValues( Stats.StatFunction targetStatFunction, IDictionary<Stats.StatFunction, Stats.StatResult> statResults )
    {
      var prerequisiteFunctions = targetStatFunction.PrerequisiteFunctions;

      if( ( prerequisiteFunctions != null ) && ( prerequisiteFunctions.Length > 0 ) )
      {
        var prerequisiteValues = new Stats.StatResult[ prerequisiteFunctions.Length ];

        for( int index = 0; index < prerequisiteFunctions.Length; index++ )
        {
          var prerequisite = prerequisiteFunctions[ index ];

          Stats.StatResult prerequisiteValue;

          if( !statResults.TryGetValue( prerequisite, out prerequisiteValue ) )
            throw new DataInternalException();

          Debug.Assert( targetStatFunction.AreSourcePropertyNamesEqual( prerequisite ) );
          prerequisiteValues[ index ] = prerequisiteValue;
        }

        return prerequisiteValues;
      }
      else
      {
        // No required prerequisites.
        return null;
      }
    }

    #endregion

    #region Change Notifcation Methods

    /// <summary>
    /// Raises a Reset through InvalidateData and OnInvalidateData.
    /// </summary>
    public void NotifyReset()
    {
      // User is emulating a "Refresh" operation.
      this.InvalidateData();
    }

    /// <summary>
    /// A single null item throws, while a null list passed to the other overload is ignored.
    /// </summary>
    public void NotifyItemsAdded( object itemAdded )
    {
      if( itemAdded == null )
        throw new ArgumentNullException( "itemAdded" );

      this.NotifyItemsAdded( new object[] { itemAdded } );
    }

    /// <summary>
    /// An empty list raises nothing; items not of ElementType are filtered out in
    /// OnDataObjectsAdded.
    /// </summary>
    public void NotifyItemsAdded( IEnumerable itemsAdded )
    {
      if( itemsAdded == null )
        return;

      var items = itemsAdded.Cast<object>();

      if( !items.Any() )
        return;

      this.OnDataObjectsAdded( items );
    }

    public void NotifyItemsRemoved( object itemRemoved )
    {
      if( itemRemoved == null )
        throw new ArgumentNullException( "itemRemoved" );

      this.NotifyItemsRemoved( new object[] { itemRemoved } );
    }

    /// <summary>
    /// Wrapping then unwrapping drops items not of ElementType and turns wrappers back into their
    /// underlying data. OnDataObjectsRemoved therefore gets bare elements, which
    /// RaiseDataSourceChanged wraps again.
    /// </summary>
    public void NotifyItemsRemoved( IEnumerable itemsRemoved )
    {
      // NOTE: It is ok to have a null itemsRemoved.
      if( itemsRemoved == null )
        return;

      var wrappedItemsRemoved = new List<RawDataItem>();

      foreach( var item in itemsRemoved )
      {
        RawDataItem dataItem;

        if( this.TryWrapDataObject( item, out dataItem ) )
          wrappedItemsRemoved.Add( dataItem );

        // NOTE: Not want to unwrap if we cannot wrap. This is because
        //       we want to keep this notify method safe and simple.
      }

      // Lazy sequence: Any enumerates it once here, and OnDataObjectsRemoved enumerates it again.
      var unwrappedItemsRemoved = this.UnwrapLayer( wrappedItemsRemoved );

      // Only notify if not empty.
      if( unwrappedItemsRemoved.Any() )
        this.OnDataObjectsRemoved( unwrappedItemsRemoved );
    }

    public void NotifyItemsChanged( ItemChangedDescription itemChanged )
    {
      if( itemChanged == null )
        return;

      this.NotifyItemsChanged( new[] { itemChanged } );
    }

    /// <summary>
    /// Items that cannot be wrapped are dropped. When none remain, InvalidateDataItem returns
    /// without raising anything.
    /// </summary>
    public void NotifyItemsChanged( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      if( ( itemsChanged == null ) || !itemsChanged.Any() )
        return;

      // Wrap and invalidate.
      var wrappedItemsChanged = this.WrapDataObjectItemsChangedDescription( itemsChanged );
      this.InvalidateDataItem( wrappedItemsChanged );
    }

    protected virtual void OnInvalidateData()
    {
      this.OnDataSourceChanged( new DataSourceChangedEventArgs( DataSourceChangedAction.Reset ) );
    }

    protected virtual void OnInvalidateDataObjects( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      this.OnDataSourceChanged( new DataSourceChangedEventArgs( itemsChanged ) );
    }

    /// <summary>
    /// Raises an Add with RawDataItem items of ElementType only, and no event when none qualify.
    /// Rewrapping in RaiseDataSourceChanged reuses these wrappers instead of nesting them.
    /// </summary>
    protected virtual void OnDataObjectsAdded( IEnumerable<object> itemsAdded )
    {
      var newItems = new List<object>();

      foreach( var item in itemsAdded )
      {
        RawDataItem rawDataItem;

        if( this.TryWrapDataObject( item, out rawDataItem ) )
          newItems.Add( rawDataItem );

        // NOTE: Not want to unwrap if we cannot wrap. This is because
        //       we want to keep this notify method safe and simple.
      }

      if( newItems.Count > 0 )
      {
        var eventArgs = new DataSourceChangedEventArgs(
          DataSourceChangedAction.Add,
          newItems,
          null );

        this.OnDataSourceChanged( eventArgs );
      }
    }

    /// <summary>
    /// Raises a Remove only when at least one item is present.
    /// </summary>
    protected virtual void OnDataObjectsRemoved( IEnumerable<object> itemsRemoved )
    {
      // Only notify if not empty.
      if( itemsRemoved.Any() )
      {
        var eventArgs = new DataSourceChangedEventArgs(
          DataSourceChangedAction.Remove,
          null,
          itemsRemoved );

        this.OnDataSourceChanged( eventArgs );
      }
    }

    internal virtual void InvalidateData()
    {
      this.OnInvalidateData();
    }

    internal void InvalidateDataItem( RawDataItem item )
    {
      var itemChanged = new ItemChangedDescription( item );
      this.InvalidateDataItem( itemChanged );
    }

    internal void InvalidateDataItem( ItemChangedDescription itemChanged )
    {
      if( itemChanged == null )
        throw new ArgumentNullException( "itemChanged" );

      this.InvalidateDataItem( new[] { itemChanged } );
    }

    /// <summary>
    /// Materialized once because the sequence may be lazy and is walked twice, once to check and
    /// once to unwrap. Every item must be a RawDataItem over an element, and one bad item throws
    /// before any notification is raised.
    /// </summary>
    internal virtual void InvalidateDataItem( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      if( itemsChanged == null )
        throw new ArgumentNullException( "itemsChanged" );

      // Create a list once and for all.
      var listItemsChanged = itemsChanged.ToList();

      if( listItemsChanged.Count <= 0 )
        return;

      var elementType = this.ElementType;

      foreach( var itemChanged in listItemsChanged )
      {
        //
        // Assert that items are correct to protect against misimplementations in accessors/mutators.
        //

        // NOTE: Unfortunetely, this asserting is too strict.  If any of the items are wrong
        //       then none of the items gets through.  This means during InvalidateDataObjects
        //       time, the current implementation will perform up to 2 passes through the list.
        //       The first pass unwraps to do a cast check.  The second pass unwraps to actually
        //       deephold the new (unwrapped) item.

        var rawDataItem = itemChanged.Item as RawDataItem;

        // RawDataItem item wrappings are mandatory.
        if( rawDataItem == null )
          throw new DataInternalException();

        // The underlying item must be of element type.
        if( !this.IsOfElementType( rawDataItem.Data ) )
          throw new DataInternalException();
      }

      var unwrappedItemsChanged = this.UnwrapLayer( listItemsChanged );

      this.OnInvalidateDataObjects( unwrappedItemsChanged );
    }

    #endregion

    #region Fields

    /// <summary>
    /// Each End method checks its call id, so an IAsyncResult from another kind of query is
    /// rejected. ExecuteExceptionCallId marks the failure results built on the Quit path.
    /// </summary>
    private static readonly Guid ExecuteCountQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteDataQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteGroupCountQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteStatQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteStatQueryPrerequisiteFunctionsCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteNativeStatQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteExceptionCallId = DataUtils.CreateCallId();

    /// <summary>
    /// Zero is the default; the PageSize setter keeps the value at or above zero.
    /// </summary>
    private int m_pageSize = 0;
    /// <summary>
    /// Null until PrimaryKeyInfo is first read.
    /// </summary>
    private List<SortDescription> m_primaryKeyInfo;

    private Dispatcher m_dispatcher;
    /// <summary>
    /// Backing delegate of the explicit INotifyDataSourceChanged event.
    /// </summary>
    private EventHandler<DataSourceChangedEventArgs> m_dataSourceChanged;

    private bool m_isInitialized = false;
    /// <summary>
    /// Created by Init. Queries and cancels go through it, so they require Init to have run.
    /// </summary>
    private TaskScheduler m_taskScheduler;
    /// <summary>
    /// Created by Init. Every event and exception dispatch uses it, so these also require Init.
    /// </summary>
    private DispatcherSynchronizationContext m_synchonizationContext;

    #endregion
  }
}
