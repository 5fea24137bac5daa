// Stand-in for System.Data.Services.Client (WCF Data Services client, .NET Framework): the query types
// the ListBox data engine accepts as a source. There is no OData client here: a query keeps its LINQ
// expression and query options, and executing it completes with an error in the response.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Services.Client
{
  public abstract class DataServiceRequest
  {
    internal DataServiceRequest()
    {
    }

    public abstract Uri RequestUri { get; }

    public abstract Type ElementType { get; }
  }

  public abstract class DataServiceQuery : DataServiceRequest, IQueryable
  {
    internal DataServiceQuery()
    {
    }

    public abstract Expression Expression { get; }

    public abstract IQueryProvider Provider { get; }

    public IAsyncResult BeginExecute( AsyncCallback callback, object state )
    {
      return this.BeginExecuteCore( callback, state );
    }

    public IEnumerable EndExecute( IAsyncResult asyncResult )
    {
      return this.EndExecuteCore( asyncResult );
    }

    internal abstract IAsyncResult BeginExecuteCore( AsyncCallback callback, object state );
    internal abstract IEnumerable EndExecuteCore( IAsyncResult asyncResult );

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.EndExecuteCore( this.BeginExecuteCore( null, null ) ).GetEnumerator();
    }
  }

  public class DataServiceQuery<TElement> : DataServiceQuery, IOrderedQueryable<TElement>
  {
    private readonly Expression m_expression;
    private readonly DataServiceQueryProvider m_provider;
    private readonly Uri m_requestUri;

    internal DataServiceQuery( Expression expression, DataServiceQueryProvider provider, Uri requestUri )
    {
      m_expression = expression;
      m_provider = provider;
      m_requestUri = requestUri;
    }

    public override Uri RequestUri
    {
      get { return m_requestUri; }
    }

    public override Type ElementType
    {
      get { return typeof( TElement ); }
    }

    public override Expression Expression
    {
      get { return m_expression; }
    }

    public override IQueryProvider Provider
    {
      get { return m_provider; }
    }

    /// <summary>
    /// The same query asking the service for the total count ($inlinecount=allpages).
    /// </summary>
    public DataServiceQuery<TElement> IncludeTotalCount()
    {
      return new DataServiceQuery<TElement>( m_expression, m_provider, DataServiceQueryProvider.AddQueryOption( m_requestUri, "$inlinecount=allpages" ) );
    }

    public new IAsyncResult BeginExecute( AsyncCallback callback, object state )
    {
      return this.BeginExecuteCore( callback, state );
    }

    public new IEnumerable<TElement> EndExecute( IAsyncResult asyncResult )
    {
      return ( IEnumerable<TElement> )this.EndExecuteCore( asyncResult );
    }

    internal override IAsyncResult BeginExecuteCore( AsyncCallback callback, object state )
    {
      var response = new QueryOperationResponse<TElement>( this, new NotSupportedException( "No WCF Data Services client is available to send the request to " + m_requestUri + "." ) );
      var asyncResult = new CompletedAsyncResult( state, response );

      // The callback runs at once on the calling thread, before BeginExecute returns; the real
      // client calls it only when the service's response arrives.
      if( callback != null )
        callback( asyncResult );

      return asyncResult;
    }

    internal override IEnumerable EndExecuteCore( IAsyncResult asyncResult )
    {
      return ( IEnumerable )( ( CompletedAsyncResult )asyncResult ).Result;
    }

    public IEnumerator<TElement> GetEnumerator()
    {
      return this.EndExecute( this.BeginExecute( null, null ) ).GetEnumerator();
    }
  }

  /// <summary>
  /// Builds the queries of the LINQ operators applied to a DataServiceQuery.
  /// </summary>
  internal sealed class DataServiceQueryProvider : IQueryProvider
  {
    private readonly Uri m_requestUri;

    internal DataServiceQueryProvider( Uri requestUri )
    {
      m_requestUri = requestUri;
    }

    public IQueryable CreateQuery( Expression expression )
    {
      Type elementType = expression.Type.GetInterfaces()
        .Concat( new[] { expression.Type } )
        .Where( t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof( IEnumerable<> ) )
        .Select( t => t.GetGenericArguments()[ 0 ] )
        .First();

      return ( IQueryable )Activator.CreateInstance(
        typeof( DataServiceQuery<> ).MakeGenericType( elementType ),
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null,
        new object[] { expression, this, m_requestUri },
        null );
    }

    public IQueryable<TElement> CreateQuery<TElement>( Expression expression )
    {
      return new DataServiceQuery<TElement>( expression, this, m_requestUri );
    }

    public object Execute( Expression expression )
    {
      // Throws here, where the real provider runs single-result operators such as First against
      // the service.
      throw new NotSupportedException( "No WCF Data Services client is available to run the query." );
    }

    public TResult Execute<TResult>( Expression expression )
    {
      throw new NotSupportedException( "No WCF Data Services client is available to run the query." );
    }

    internal static Uri AddQueryOption( Uri uri, string option )
    {
      if( uri == null )
        return null;

      string text = uri.OriginalString;
      return new Uri( text + ( text.Contains( "?" ) ? "&" : "?" ) + option, uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative );
    }
  }
}
