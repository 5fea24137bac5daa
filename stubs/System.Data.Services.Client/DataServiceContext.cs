// Stand-in for System.Data.Services.Client (WCF Data Services client, .NET Framework): the context
// that requests the next pages of a query; with no client here, a request completes with an error.
using System;
using System.Collections.Generic;

namespace System.Data.Services.Client
{
  public class DataServiceContext
  {
    public DataServiceContext( Uri serviceRoot )
    {
      this.BaseUri = serviceRoot;
    }

    public Uri BaseUri { get; private set; }

    public IAsyncResult BeginExecute<T>( DataServiceQueryContinuation<T> continuation, AsyncCallback callback, object state )
    {
      if( continuation == null )
        throw new ArgumentNullException( "continuation" );

      var query = new DataServiceQuery<T>( null, new DataServiceQueryProvider( continuation.NextLinkUri ), continuation.NextLinkUri );
      var response = new QueryOperationResponse<T>( query, new NotSupportedException( "No WCF Data Services client is available to send the request to " + continuation.NextLinkUri + "." ) );
      var asyncResult = new CompletedAsyncResult( state, response );

      if( callback != null )
        callback( asyncResult );

      return asyncResult;
    }

    public IEnumerable<T> EndExecute<T>( IAsyncResult asyncResult )
    {
      return ( QueryOperationResponse<T> )( ( CompletedAsyncResult )asyncResult ).Result;
    }
  }
}
