/*
 * Does for index-based providers what SyncDataSourceProvider does for plain ones. Each sealed
 * Begin*Indexed method runs the subclass's synchronous Execute*Query at once and stores the result
 * in an AsyncResult marked with that query's call id. The matching End*Indexed method validates
 * the id and returns the stored result. Find queries are added to the count, data, group-count and
 * stat set. Because the Begin/End overrides are sealed, subclasses take part only through the five
 * abstract Execute methods. Only stat queries have their exceptions captured into the result; the
 * others propagate out of the Begin call.
 */
using System;

namespace Xceed.Wpf.Data
{
  public abstract class SyncIndexDataSourceProvider : IndexDataSourceProvider
  {
    protected abstract CountQueryResult ExecuteCountQuery( CountQueryParameters queryParameters );
    protected abstract DataQueryResult ExecuteDataQuery( DataQueryParameters queryParameters );
    protected abstract FindQueryResult ExecuteFindQuery( FindQueryParameters queryParameters );
    protected abstract GroupCountQueryResult ExecuteGroupCountQuery( GroupCountQueryParameters queryParameters );
    protected abstract StatQueryResult ExecuteStatQuery( StatQueryParameters queryParameters );

    protected SyncIndexDataSourceProvider()
    {
    }

    /// <summary>
    /// Sealed to false, because every query finishes inside its Begin call.
    /// </summary>
    internal sealed override bool IsAsynchronous
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Not sealed, so a derived class in the same assembly may still turn caching or buffering on.
    /// </summary>
    internal override bool IsCachingAllowed
    {
      get
      {
        return false;
      }
    }

    internal override bool IsBufferingAllowed
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Sealed so that index providers built on this class cannot replace the synchronous wrapping;
    /// customization goes through ExecuteCountQuery.
    /// </summary>
    internal sealed override IAsyncResult BeginExecuteCountQueryIndexed( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteCountQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncIndexDataSourceProvider.ExecuteCountQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal sealed override CountQueryResult EndExecuteCountQueryIndexed( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncIndexDataSourceProvider.ExecuteCountQueryCallId );
      return asyncResult.GetCallResult<CountQueryResult>();
    }

    internal sealed override IAsyncResult BeginExecuteDataQueryIndexed( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteDataQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncIndexDataSourceProvider.ExecuteDataQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal sealed override DataQueryResult EndExecuteDataQueryIndexed( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncIndexDataSourceProvider.ExecuteDataQueryCallId );
      return asyncResult.GetCallResult<DataQueryResult>();
    }

    /// <summary>
    /// Find queries exist only in the indexed form. Their own call id lets ValidateCallEnd tell
    /// their IAsyncResult apart from other queries.
    /// </summary>
    internal sealed override IAsyncResult BeginExecuteFindQueryIndexed( FindQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteFindQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncIndexDataSourceProvider.ExecuteFindQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal sealed override FindQueryResult EndExecuteFindQueryIndexed( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncIndexDataSourceProvider.ExecuteFindQueryCallId );
      return asyncResult.GetCallResult<FindQueryResult>();
    }

    internal sealed override IAsyncResult BeginExecuteGroupCountQueryIndexed( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteGroupCountQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncIndexDataSourceProvider.ExecuteGroupCountQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal sealed override GroupCountQueryResult EndExecuteGroupCountQueryIndexed( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncIndexDataSourceProvider.ExecuteGroupCountQueryCallId );
      return asyncResult.GetCallResult<GroupCountQueryResult>();
    }

    internal sealed override IAsyncResult BeginExecuteStatQueryIndexed( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      StatQueryResult result;

      // Errors, including NotSupportedException from an unimplemented stat method in
      // SimpleSyncIndexDataSourceProvider, are stored in the StatResult rather than thrown, so
      // EndExecuteStatQueryIndexed still returns a result.
      try
      {
        result = this.ExecuteStatQuery( queryParameters );
      }
      catch( Exception ex )
      {
        result = new StatQueryResult( new Xceed.Wpf.Data.Stats.StatResult( ex ) );
      }

      var asyncResult = new AsyncResult( SyncIndexDataSourceProvider.ExecuteStatQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal sealed override StatQueryResult EndExecuteStatQueryIndexed( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncIndexDataSourceProvider.ExecuteStatQueryCallId );
      return asyncResult.GetCallResult<StatQueryResult>();
    }

    /// <summary>
    /// These ids are separate from those in SyncDataSourceProvider; each class creates its own set
    /// once, at type initialization.
    /// </summary>
    private static readonly Guid ExecuteCountQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteDataQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteFindQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteGroupCountQueryCallId = DataUtils.CreateCallId();
    private static readonly Guid ExecuteStatQueryCallId = DataUtils.CreateCallId();
  }
}
