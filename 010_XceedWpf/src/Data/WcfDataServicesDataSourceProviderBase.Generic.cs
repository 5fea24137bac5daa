using System;
 using System.Collections.Generic;
using System.Linq;
 using System.Reflection;
using System.Data.Services.Client;
using System.Linq.Expressions;
using System.ComponentModel;
using Xceed.Wpf.Data.Internal;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Provider that turns grid count and data requests into OData queries on one base
  /// DataServiceQuery. Data requests follow server continuation links until the last page,
  /// gathering every page into one result.
  /// </summary>
  public abstract class WcfDataServicesDataSourceProviderBase<TElement> : WcfDataServicesDataSourceProviderBase
  {
    #region Internal Readonly Static Fields

    /// <summary>
    /// Each Begin/End pair has its own call id, so an IAsyncResult from one pair is rejected by the
    /// other pair's End method.
    /// </summary>
    private readonly static Guid ExecuteCountQueryCallId = DataUtils.CreateCallId();
    private readonly static Guid ExecuteDataQueryCallId = DataUtils.CreateCallId();

    #endregion Internal Readonly Static Fields

    #region Constructors
    protected WcfDataServicesDataSourceProviderBase( DataServiceQuery<TElement> dataServiceQuery, DataServiceContext dataServiceContext )
      : base( dataServiceContext )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      this.Initialize( dataServiceQuery );
    }

    /// <summary>
    /// Builds the provider with no DataServiceContext. Queries still run, but a response that
    /// carries a continuation link ends with an error instead of fetching the next page.
    /// </summary>
    internal WcfDataServicesDataSourceProviderBase( DataServiceQuery<TElement> dataServiceQuery )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      this.Initialize( dataServiceQuery );
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// True only when the base query's URI already asks for $inlinecount=allpages; it is worked out
    /// once, in Initialize.
    /// </summary>
    public override bool CanCount
    {
      get
      {
        return m_canCount;
      }
    }
    #endregion

    #region Protected Properties

    protected DataServiceQuery<TElement> DataServiceQuery
    {
      get;
      private set;
    }

    protected internal sealed override Type ElementType
    {
      get
      {
        return this.DataServiceQuery.ElementType;
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Builds the count query. Sort, skip and take are ignored unless a filter is given. The
    /// Take(0) at the end keeps the server from sending rows, so only the total count comes back.
    /// </summary>
    protected virtual DataServiceQuery<TElement> GetDataServiceQuery( CountQueryParameters queryParameters )
    {
      // The default implementation will create a query based on the queryParameters.
      DataServiceQuery<TElement> query = this.DataServiceQuery;

      // With no filter the base query is used unchanged apart from Take(0).
      if( queryParameters.Filter != null )
      {
        // If no sort order is defined, we impose one by ordering by primary keys.
        SortRequest sortRequest = queryParameters.Sort ?? new SortRequest( this.PrimaryKeyInfo );

        query = WcfDataServicesDataSourceProviderBase<TElement>.OrderBy( query, sortRequest );
        query = WcfDataServicesDataSourceProviderBase<TElement>.Where( query, queryParameters.Filter );
      }

      // Take(0) becomes $top=0. The response has no rows but its TotalCount is still filled in.
      query = ( DataServiceQuery<TElement> )QueryableExtensions.Take( query, 0 );

      return query;
    }

    /// <summary>
    /// Order of steps matters: order, then filter, then skip, then take. Skip and take only page
    /// predictably over a sorted sequence.
    /// </summary>
    protected virtual DataServiceQuery<TElement> GetDataServiceQuery( DataQueryParameters queryParameters )
    {
      // The default implementation will create a query based on the queryParameters.
      DataServiceQuery<TElement> query = this.DataServiceQuery;

      query = WcfDataServicesDataSourceProviderBase<TElement>.OrderBy( query, queryParameters.Sort );

      // A filtered query with no sort is ordered by primary key, so paging over the filtered rows
      // stays stable between requests.
      if( queryParameters.Filter != null )
      {
        // If no sort order is defined, we impose one by ordering by primary keys.
        if( queryParameters.Sort == null )
          query = WcfDataServicesDataSourceProviderBase<TElement>.OrderBy( query, new SortRequest( this.PrimaryKeyInfo ) );

        query = WcfDataServicesDataSourceProviderBase<TElement>.Where( query, queryParameters.Filter );
      }

      query = WcfDataServicesDataSourceProviderBase<TElement>.Skip( query, queryParameters.Skip );
      query = WcfDataServicesDataSourceProviderBase<TElement>.Take( query, queryParameters.Take );

      return query;
    }
    #endregion

    #region WcfDataServicesDataSourceProviderBase Members (for async support)
    #region ExecuteCountQuery Methods (used for async support)

    protected override IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // AsyncResult handles validating this is the correct call to BeginExecuteCountQuery and also stores a reference to the state
      AsyncResult dataAsyncResult = new AsyncResult( WcfDataServicesDataSourceProviderBase<TElement>.ExecuteCountQueryCallId, callback, state );

      // We want to execute the query with a $top of zero to only get the total count -- this is the lowest cost way to do it.
      var query = this.GetDataServiceQuery( queryParameters );

      // AsyncResult handles remembering the current SynchronizationContext and marshaling the return of asyncCallback to it
      // so the caller gets the callback on the desired thread or process (in the case of Silverlight).
      dataAsyncResult.Start( ( AsyncCallback cb, object st ) =>
      {
        // The query itself is passed as the request state so EndExecuteCountQuery can read it back
        // from AsyncState and call EndExecute on it.
        return query.BeginExecute( cb, query );
      }, null );

      return dataAsyncResult;
    }

    protected override CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult )
    {
      // AsyncResult handles validating this is the correct call to EndExecuteCountQuery
      asyncResult.ValidateCallEnd( WcfDataServicesDataSourceProviderBase<TElement>.ExecuteCountQueryCallId );

      // Get the innermost IAsyncResult we created in BeginExecuteCountQuery that was then passed to the asyncCallback and then returned to the caller.
      IAsyncResult requestAsyncResult = asyncResult.GetLastAsyncResult<IAsyncResult>();

      // TotalCount is only present when the request asked for an inline count; CanCount tells
      // callers whether that is so.
      QueryOperationResponse response = ( QueryOperationResponse )( ( DataServiceQuery<TElement> )requestAsyncResult.AsyncState ).EndExecute( requestAsyncResult );

      // Handle an error. The caller will call GetData, and AsyncResult will throw if an exception occured in async execution.
      if( response.Error != null )
        throw response.Error;

      return new CountQueryResult( response.TotalCount );
    }
    #endregion ExecuteCountQuery Methods (used for async support)

    #region ExecuteDataQuery Methods (used for async support)

    protected override IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // AsyncResult handles validating this is the correct call to BeginExecuteDataQuery and also stores a reference to the state
      AsyncResult dataAsyncResult = new AsyncResult( WcfDataServicesDataSourceProviderBase<TElement>.ExecuteDataQueryCallId, callback, state );

      // The second delegate given to Start runs after each response completes and decides whether
      // another page must be fetched.
      var query = this.GetDataServiceQuery( queryParameters );

      // The results of every page are accumulated in this object, which travels as the state of each request.
      var queryResult = new PartialDataResult( query );

      dataAsyncResult.Start( ( AsyncCallback cb, object st ) =>
      {
        return query.BeginExecute( cb, queryResult );
      }, ( AsyncResult par, IAsyncResult iar ) =>
      {
        return this.HandleContinuation( iar );
      } );

      return dataAsyncResult;
    }

    protected override DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult )
    {
      // AsyncResult handles validating this is the correct call to EndExecuteDataQuery
      asyncResult.ValidateCallEnd( WcfDataServicesDataSourceProviderBase<TElement>.ExecuteDataQueryCallId );

      var partialDataResult = asyncResult.GetCallResult<PartialDataResult>();

      // Handle an error. The caller will call GetData, and AsyncResult will throw if an exception occured in async execution.
      if( partialDataResult.Error != null )
        throw partialDataResult.Error;

      return new DataQueryResult( partialDataResult.Data, partialDataResult.InlineCount, null );
    }

    /// <summary>
    /// Holds the state shared across every page of one data query: the rows gathered so far, the
    /// inline count and the first error.
    /// </summary>
    private class PartialDataResult
    {
      internal PartialDataResult( DataServiceQuery<TElement> dataServiceQuery )
      {
        m_dataServiceQuery = dataServiceQuery;
      }

      internal Exception Error
      {
        get
        {
          return m_error;
        }
        // Only the first error is kept; later ones are ignored so the original cause reaches the
        // caller.
        set
        {
          if( m_error == null )
            m_error = value;
        }
      }

      internal List<TElement> Data
      {
        get
        {
          return m_data;
        }
      }

      internal long? InlineCount
      {
        get;
        set;
      }

      internal DataServiceQuery<TElement> DataServiceQuery
      {
        get
        {
          return m_dataServiceQuery;
        }
      }


      private Exception m_error;

      private DataServiceQuery<TElement> m_dataServiceQuery;

      private List<TElement> m_data = new List<TElement>();
    }

    /// <summary>
    /// Runs once the first page arrives. It records the inline count, which only the first response
    /// supplies here, then either finishes or chains a continuation request.
    /// </summary>
    private DependentCallResult HandleContinuation( IAsyncResult asyncResult )
    {
      // Get the single final IAsyncResult the caller got when executing a asynchronous request against the data service,
      // plus the object we created to accumulate results over multiple requests so far.
      var partialDataResult = ( PartialDataResult )asyncResult.AsyncState;

      // The query execution was completed asynchronously.
      var response = ( QueryOperationResponse<TElement> )partialDataResult.DataServiceQuery.EndExecute( asyncResult );

      // Handle an error.
      if( response.Error != null )
      {
        partialDataResult.Error = response.Error;
        return new DependentCallResult( partialDataResult );
      }

      // Set only from the first response; continuation pages append rows but leave the count
      // alone.
      partialDataResult.InlineCount = GetInlineCount( response );

      partialDataResult.Data.AddRange( response );

      DataServiceQueryContinuation<TElement> continuation = response.GetContinuation();
      if( continuation == null )
      {
        // No continuation, query complete, return the response. The call to the caller's asyncCallback will be wrapped in
        // the SynchronizationContext in which the query started, so it will get proessed on the right thread or process.
        return new DependentCallResult( partialDataResult );
      }
      else
      {
        // A next page exists but there is no context to request it. The query ends with a
        // DataInternalException as its error, and the rows gathered so far are not returned
        // because End throws.
        if( this.DataServiceContext == null )
        {
          // The context is required to request the next page of results.
          try
          {
            // Throw an exception (thereby setting the Error property on the partialResult and
            // creating quasi stack trace) to send back to caller via an IAsyncResult so end will throw.
            throw new DataInternalException();
          }
          catch( Exception ex )
          {
            partialDataResult.Error = ex;
          }

          // The query cannot continue, return the response. The call to the caller's asyncCallback will be wrapped in
          // the SynchronizationContext in which the query started, so it will get proessed on the right thread or process.
          return new DependentCallResult( partialDataResult );
        }

        // Send a request for the next page of results.
        return new DependentCallResult( partialDataResult, ( cb, st ) => this.BeginExecuteDataContinuation( continuation, cb, st ), ( par, iar ) => this.EndExecuteDataContinuation( iar ) );
      }
    }

    private IAsyncResult BeginExecuteDataContinuation( DataServiceQueryContinuation<TElement> continuation, AsyncCallback callback, object state )
    {
      return this.DataServiceContext.BeginExecute<TElement>( continuation, callback, state );
    }

    /// <summary>
    /// Handles each continuation page. It keeps chaining itself until the server stops sending a
    /// continuation link.
    /// </summary>
    private DependentCallResult EndExecuteDataContinuation( IAsyncResult asyncResult )
    {
      var partialDataResult = ( PartialDataResult )asyncResult.AsyncState;

      var response = ( QueryOperationResponse<TElement> )this.DataServiceContext.EndExecute<TElement>( asyncResult );

      if( response.Error != null )
      {
        partialDataResult.Error = response.Error;
        return new DependentCallResult( partialDataResult );
      }

      partialDataResult.Data.AddRange( response );

      DataServiceQueryContinuation<TElement> continuation = response.GetContinuation();
      if( continuation == null )
      {
        // No continuation, query complete, return the response. The call to the caller's asyncCallback will be wrapped in
        // the SynchronizationContext in which the query started, so it will get proessed on the right thread or process.
        return new DependentCallResult( partialDataResult );
      }

      return new DependentCallResult( partialDataResult, ( cb, st ) => this.BeginExecuteDataContinuation( continuation, cb, st ), ( par, iar ) => this.EndExecuteDataContinuation( iar ) );
    }
    #endregion ExecuteDataQuery Methods (used for async support)

    private void Initialize( DataServiceQuery<TElement> dataServiceQuery )
    {
      this.DataServiceQuery = dataServiceQuery;

      m_canCount = IsCountingEnabled( dataServiceQuery.RequestUri );
    }
    #endregion

    #region Private Methods

    private static long? GetInlineCount( QueryOperationResponse response )
    {
      if( WcfDataServicesDataSourceProviderBase<TElement>.IsCountingEnabled( response.Query.RequestUri ) )
        return response.TotalCount;
      else
        return null;
    }

    /// <summary>
    /// A plain substring test on the lowercased query string. For example
    /// "?$InlineCount=AllPages&amp;$top=10" matches, while a URI with no query string does not.
    /// </summary>
    private static bool IsCountingEnabled( Uri uri )
    {
      return ( ( uri != null ) && ( uri.Query.ToLowerInvariant().Contains( "$inlinecount=allpages" ) ) );
    }

    private static DataServiceQuery<TElement> Take( DataServiceQuery<TElement> dataServiceQuery, TakeRequest request )
    {
      if( request == null )
        return dataServiceQuery;

      return ( DataServiceQuery<TElement> )dataServiceQuery.Take( request.Count );
    }

    /// <summary>
    /// Queryable.Skip takes an int, so a long count is split into chained Skip calls. For example
    /// 5,000,000,000 becomes Skip(2147483647), Skip(2147483647), Skip(705032706).
    /// </summary>
    private static DataServiceQuery<TElement> Skip( DataServiceQuery<TElement> dataServiceQuery, SkipRequest request )
    {
      // A null request or a count of zero leaves the query unchanged; a negative count also adds
      // no Skip, because the loop never runs.
      if( ( request == null ) || ( request.Count == 0 ) )
        return dataServiceQuery;

      // The caller specified a skip count that is larger than we can support in a single request, so we will chaing Skip calls.
      IQueryable<TElement> t = dataServiceQuery;

      long skipCount = request.Count;

      while( skipCount > 0 )
      {
        // Here we unroll the Skip calls recursively
        if( skipCount > Int32.MaxValue )
        {
          t = t.Skip( Int32.MaxValue );
          skipCount -= Int32.MaxValue;
        }
        else
        {
          t = t.Skip( Convert.ToInt32( skipCount ) );
          skipCount = 0;
        }
      }

      return ( DataServiceQuery<TElement> )t;
    }

    private static DataServiceQuery<TElement> Where( DataServiceQuery<TElement> dataServiceQuery, FilterRequest request )
    {
      if( request == null )
        return dataServiceQuery;

      ExpressionBuilder expressionBuilder = new ExpressionBuilder( request.Expression );
      Expression<Func<TElement, bool>> predicateExpression = expressionBuilder.ToExpression<TElement>();
      // A null predicate means the filter always holds (see CreateTautology), so no $filter is
      // added.
      if( predicateExpression == null )
        return dataServiceQuery;

      return ( DataServiceQuery<TElement> )dataServiceQuery.Where( predicateExpression );
    }

    /// <summary>
    /// Applies each sort description in order: the first uses OrderBy or OrderByDescending and the
    /// rest use ThenBy or ThenByDescending. The method is found by reflection because the key type
    /// is only known at run time.
    /// </summary>
    private static DataServiceQuery<TElement> OrderBy( DataServiceQuery<TElement> dataServiceQuery, SortRequest request )
    {
      if( ( request == null ) || ( request.SortDescriptions.Count <= 0 ) )
        return dataServiceQuery;

      bool firstItem = true;
      IQueryable<TElement> newQuery = dataServiceQuery;
      foreach( SortDescription sortDescription in request.SortDescriptions )
      {
        ParameterExpression param = Expression.Parameter( typeof( TElement ), null );
        
        // PropertyName may be a property path; it is resolved against the element type to build
        // the key selector.
        var x = ComplexStringHelper.GetExpressionFromString( sortDescription.PropertyName, typeof( TElement ), param, false, out _);
        var selector = Expression.Lambda( typeof( Func<,> ).MakeGenericType(typeof(TElement), x.Type ), x, param );
        
        bool isAscending = sortDescription.Direction == ListSortDirection.Ascending;

        string method;
        if( firstItem )
        {
          method = isAscending ? "OrderBy" : "OrderByDescending";
        }
        else
        {
          method = isAscending ? "ThenBy" : "ThenByDescending";
        }

        MethodInfo orderByMethod = null;

        foreach( var mi in typeof( Queryable ).GetMethods( BindingFlags.Public | BindingFlags.Static ) )
        {
          // Picks the overload with one source and one key selector, skipping the overload that
          // also takes a comparer.
          if( mi.Name == method && mi.IsGenericMethod && mi.GetGenericArguments().Length == 2 && mi.GetParameters().Length == 2 )
          {
            orderByMethod = mi.MakeGenericMethod( typeof( TElement ), x.Type );
            break;
          }
        }

        newQuery = ( IQueryable<TElement> )orderByMethod.Invoke( null, new object[] { newQuery, selector } );

        firstItem = false;
      }

      return ( DataServiceQuery<TElement> )newQuery;
    }
    #endregion

    #region Private Classes

    private class ExpressionBuilder : PredicateExpressionBuilder
    {
      #region Constructors

      internal ExpressionBuilder( FilterExpressionBase expression )
        : base( expression )
      {
      }
      #endregion

      #region Private Methods

      /// <summary>
      /// Returns null so that an always-true filter adds no Where clause to the server query.
      /// </summary>
      protected override Expression<Func<T, bool>> CreateTautology<T>()
      {
        return null;
      }
      #endregion
    }
    #endregion

    #region Private Fields

    private bool m_canCount;
    #endregion
  }

}
