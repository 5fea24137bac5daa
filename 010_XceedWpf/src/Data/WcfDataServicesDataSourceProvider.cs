/*
 * Accepts an untyped DataServiceQuery and forwards everything to a typed
 * WcfDataServicesDataSourceProvider<TElement> built for the query's element type. Each constructor
 * rejects a null query, then the private Initialize builds the inner provider through reflection:
 * the untyped CreateDataSourceProvider finds its generic namesake and invokes it with the query's
 * ElementType. The typed factory can add a total-count request to the query when counting is asked
 * for and not already present. CanCount, ElementType and the count and data queries are all read
 * from or passed to the inner provider. That provider receives this one's Dispatcher when
 * Initialize runs.
 */
using System;
using System.Data.Services.Client;
using System.Reflection;

namespace Xceed.Wpf.Data
{
  public sealed class WcfDataServicesDataSourceProvider : WcfDataServicesDataSourceProviderBase
  {
    public WcfDataServicesDataSourceProvider( DataServiceQuery dataServiceQuery )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      // Counting is requested by default; the overloads taking canCount let callers turn it off.
      this.Initialize( dataServiceQuery, null, true );
    }

    public WcfDataServicesDataSourceProvider( DataServiceQuery dataServiceQuery, bool canCount )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      this.Initialize( dataServiceQuery, null, canCount );
    }

    public WcfDataServicesDataSourceProvider( DataServiceQuery dataServiceQuery, DataServiceContext dataServiceContext )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      this.Initialize( dataServiceQuery, dataServiceContext, true );
    }

    public WcfDataServicesDataSourceProvider( DataServiceQuery dataServiceQuery, DataServiceContext dataServiceContext, bool canCount )
    {
      if( dataServiceQuery == null )
        throw new ArgumentNullException( "dataServiceQuery" );

      this.Initialize( dataServiceQuery, dataServiceContext, canCount );
    }

    public override bool CanCount
    {
      get
      {
        // Answered by the inner typed provider rather than by this class's base.
        return m_dataSourceProvider.CanCount;
      }
    }

    protected internal override Type ElementType
    {
      get
      {
        return m_dataSourceProvider.ElementType;
      }
    }

    protected override void Initialize()
    {
      // The inner provider gets this provider's Dispatcher before base initialization runs.
      m_dataSourceProvider.Init( this.Dispatcher );
      base.Initialize();
    }

    protected override IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return m_dataSourceProvider.BeginExecuteCountQueryCore( queryParameters, callback, state );
    }

    protected override CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult )
    {
      return m_dataSourceProvider.EndExecuteCountQueryCore( asyncResult );
    }

    protected override IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      return m_dataSourceProvider.BeginExecuteDataQueryCore( queryParameters, callback, state );
    }

    protected override DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult )
    {
      return m_dataSourceProvider.EndExecuteDataQueryCore( asyncResult );
    }

    private void Initialize( DataServiceQuery dataServiceQuery, DataServiceContext dataServiceContext, bool forceCount )
    {
      m_dataSourceProvider = CreateDataSourceProvider( dataServiceQuery, dataServiceContext, forceCount );
    }

    private static WcfDataServicesDataSourceProviderBase<TElement> CreateDataSourceProvider<TElement>( DataServiceQuery<TElement> dataServiceQuery, DataServiceContext dataServiceContext, bool forceCount )
    {
      // IncludeTotalCount is added only when counting is wanted and the URI does not already ask
      // for it. If it throws, the exception is ignored and the original query is used unchanged.
      if( forceCount && !IsCountingEnabled( dataServiceQuery ) )
      {
        try
        {
          dataServiceQuery = dataServiceQuery.IncludeTotalCount();
        }
        catch( Exception )
        {
        }
      }

      // A null context selects the internal constructor that takes only the query.
      if( dataServiceContext == null )
        return new WcfDataServicesDataSourceProvider<TElement>( dataServiceQuery );

      return new WcfDataServicesDataSourceProvider<TElement>( dataServiceQuery, dataServiceContext );
    }

    private static WcfDataServicesDataSourceProviderBase CreateDataSourceProvider( DataServiceQuery dataServiceQuery, DataServiceContext dataServiceContext, bool forceCount )
    {
      // Only queries whose runtime type is, or derives from, DataServiceQuery<ElementType>
      // continue; for example, a query over Customer must be a DataServiceQuery<Customer>.
      if( typeof( DataServiceQuery<> ).MakeGenericType( dataServiceQuery.ElementType ).IsAssignableFrom( dataServiceQuery.GetType() ) )
      {
        var currentMethodInfo = (MethodInfo)MethodBase.GetCurrentMethod();

        // Scans this class's static non-public methods for the generic method sharing this
        // method's name, closes it over the element type and invokes it. Exceptions thrown inside
        // arrive wrapped in TargetInvocationException, as with any MethodInfo.Invoke call.
        foreach( var methodInfo in currentMethodInfo.ReflectedType.GetMethods( BindingFlags.Static | BindingFlags.NonPublic ) )
        {
          if( methodInfo.IsGenericMethod && methodInfo.Name == currentMethodInfo.Name )
            return (WcfDataServicesDataSourceProviderBase)methodInfo.MakeGenericMethod( dataServiceQuery.ElementType ).Invoke( null, new object[] { dataServiceQuery, dataServiceContext, forceCount } );
        }
      }

      //  This should never happen
      throw new NotSupportedException();
    }

    private static bool IsCountingEnabled<TElement>( DataServiceQuery<TElement> dataServiceQuery )
    {
      if( dataServiceQuery == null )
        return false;

      var uri = dataServiceQuery.RequestUri;
      // A case-insensitive substring test on the query string: "?$inlinecount=AllPages" matches,
      // while a URI with no query string does not. A null query counts as not enabled.
      return ( uri != null ) && uri.Query.ToLowerInvariant().Contains( "$inlinecount=allpages" );
    }

    private WcfDataServicesDataSourceProviderBase m_dataSourceProvider;
  }
}
