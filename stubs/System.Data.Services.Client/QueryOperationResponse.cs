// Stand-in for System.Data.Services.Client (WCF Data Services client, .NET Framework): the response of
// an executed query; here it always carries the error that no client could send the request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Data.Services.Client
{
  public class QueryOperationResponse : IEnumerable
  {
    internal QueryOperationResponse( DataServiceRequest query, Exception error )
    {
      this.Query = query;
      this.Error = error;
    }

    public DataServiceRequest Query { get; private set; }

    public Exception Error { get; private set; }

    /// <summary>
    /// The total count the service sent ($inlinecount=allpages); none here.
    /// </summary>
    public virtual long TotalCount
    {
      get { throw new InvalidOperationException( "The response holds no total count." ); }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumeratorCore();
    }

    internal virtual IEnumerator GetEnumeratorCore()
    {
      return Enumerable.Empty<object>().GetEnumerator();
    }
  }

  public sealed class QueryOperationResponse<T> : QueryOperationResponse, IEnumerable<T>
  {
    internal QueryOperationResponse( DataServiceRequest query, Exception error )
      : base( query, error )
    {
    }

    /// <summary>
    /// The link to the next page of results; null when this is the last page.
    /// </summary>
    public DataServiceQueryContinuation<T> GetContinuation()
    {
      return null;
    }

    public IEnumerator<T> GetEnumerator()
    {
      return Enumerable.Empty<T>().GetEnumerator();
    }

    internal override IEnumerator GetEnumeratorCore()
    {
      return this.GetEnumerator();
    }
  }

  public sealed class DataServiceQueryContinuation<T>
  {
    internal DataServiceQueryContinuation( Uri nextLinkUri )
    {
      this.NextLinkUri = nextLinkUri;
    }

    public Uri NextLinkUri { get; private set; }
  }

  internal sealed class CompletedAsyncResult : IAsyncResult
  {
    private ManualResetEvent m_waitHandle;

    internal CompletedAsyncResult( object asyncState, object result )
    {
      this.AsyncState = asyncState;
      this.Result = result;
    }

    internal object Result { get; private set; }

    public object AsyncState { get; private set; }

    public WaitHandle AsyncWaitHandle
    {
      get
      {
        if( m_waitHandle == null )
          m_waitHandle = new ManualResetEvent( true );

        return m_waitHandle;
      }
    }

    public bool CompletedSynchronously
    {
      get { return true; }
    }

    public bool IsCompleted
    {
      get { return true; }
    }
  }
}
