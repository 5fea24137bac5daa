/*
 * Lets a provider that computes its answers synchronously meet the asynchronous Begin/End contract
 * of DataSourceProvider. Each Begin method runs the matching abstract Execute*Query on the calling
 * thread, then hands the finished result to a new AsyncResult tagged with a per-operation call id.
 * The End method checks that id with ValidateCallEnd and reads the result back. Exceptions from
 * count, data and group-count queries escape from Begin itself, while a failing stat query becomes
 * a StatResult holding the exception. The provider reports itself as non-asynchronous, disallows
 * caching and buffering, and claims filter, skip and sort support.
 */
using System;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  public abstract class SyncDataSourceProvider : DataSourceProvider
  {
    protected abstract CountQueryResult ExecuteCountQuery( CountQueryParameters queryParameters );
    protected abstract DataQueryResult ExecuteDataQuery( DataQueryParameters queryParameters );
    protected abstract GroupCountQueryResult ExecuteGroupCountQuery( GroupCountQueryParameters queryParameters );
    protected abstract StatQueryResult ExecuteStatQuery( StatQueryParameters queryParameters );

    protected SyncDataSourceProvider()
      : base()
    {
    }

    public override bool CanFilter
    {
      get
      {
        return true;
      }
    }

    public override bool CanSkip
    {
      get
      {
        return true;
      }
    }

    internal sealed override bool CanSort
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Reported as false because each Begin call has already finished its work before returning.
    /// </summary>
    internal sealed override bool IsAsynchronous
    {
      get
      {
        return false;
      }
    }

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

    internal override IAsyncResult BeginExecuteCountQueryCore( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // The query runs before the AsyncResult exists, so a thrown exception reaches the Begin
      // caller and the callback is never handed to an AsyncResult.
      var result = this.ExecuteCountQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncDataSourceProvider.ExecuteCountQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal override CountQueryResult EndExecuteCountQueryCore( IAsyncResult asyncResult )
    {
      // Passing the count id lets ValidateCallEnd tell an IAsyncResult made by
      // BeginExecuteCountQueryCore from one made by another Begin method, since each kind uses its
      // own id.
      asyncResult.ValidateCallEnd( SyncDataSourceProvider.ExecuteCountQueryCallId );
      return asyncResult.GetCallResult<CountQueryResult>();
    }

    internal override IAsyncResult BeginExecuteDataQueryCore( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteDataQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncDataSourceProvider.ExecuteDataQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal override DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncDataSourceProvider.ExecuteDataQueryCallId );
      return asyncResult.GetCallResult<DataQueryResult>();
    }

    internal override IAsyncResult BeginExecuteGroupCountQueryCore( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      var result = this.ExecuteGroupCountQuery( queryParameters );

      var asyncResult = new AsyncResult( SyncDataSourceProvider.ExecuteGroupCountQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal override GroupCountQueryResult EndExecuteGroupCountQueryCore( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncDataSourceProvider.ExecuteGroupCountQueryCallId );
      return asyncResult.GetCallResult<GroupCountQueryResult>();
    }

    internal override IAsyncResult BeginExecuteStatQueryCore( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      StatQueryResult result;

      // Unlike the other queries, stat failures are caught, so the error travels inside the result
      // and is read back through EndExecuteStatQueryCore.
      try
      {
        result = this.ExecuteStatQuery( queryParameters );
      }
      catch( Exception ex )
      {
        result = new StatQueryResult( new StatResult( ex ) );
      }

      var asyncResult = new AsyncResult( SyncDataSourceProvider.ExecuteStatQueryCallId, callback, state );
      asyncResult.StartSync( result );
      return asyncResult;
    }

    internal override StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncDataSourceProvider.ExecuteStatQueryCallId );
      return asyncResult.GetCallResult<StatQueryResult>();
    }

    /// <summary>
    /// One id per query kind, created once per class; each ties an End call to its Begin
    /// counterpart.
    /// </summary>
    private static readonly Guid ExecuteCountQueryCallId = Xceed.Wpf.Data.DataUtils.CreateCallId();
    private static readonly Guid ExecuteDataQueryCallId = Xceed.Wpf.Data.DataUtils.CreateCallId();
    private static readonly Guid ExecuteGroupCountQueryCallId = Xceed.Wpf.Data.DataUtils.CreateCallId();
    private static readonly Guid ExecuteStatQueryCallId = Xceed.Wpf.Data.DataUtils.CreateCallId();
  }
}
