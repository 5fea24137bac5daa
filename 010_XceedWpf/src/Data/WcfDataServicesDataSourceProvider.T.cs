/*
 * Typed provider for one DataServiceQuery element type. The base class does all the work, and the
 * internal constructor serves callers that have no DataServiceContext.
 */
using System.Data.Services.Client;

namespace Xceed.Wpf.Data
{
  public sealed class WcfDataServicesDataSourceProvider<TElement> : WcfDataServicesDataSourceProviderBase<TElement>
  {
    public WcfDataServicesDataSourceProvider( DataServiceQuery<TElement> dataServiceQuery, DataServiceContext dataServiceContext )
      : base( dataServiceQuery, dataServiceContext )
    {
    }

    internal WcfDataServicesDataSourceProvider( DataServiceQuery<TElement> dataServiceQuery )
      : base( dataServiceQuery )
    {
    }
  }
}
