/*
 * Turns an arbitrary items source into a DataSourceProvider, or returns null when the source has
 * no recognized shape. Create tries the shapes in a fixed order. An existing provider is returned
 * as is, and a DataServiceQuery gets a WCF Data Services provider with no context. A sequence
 * whose first two items are a query and a context, in either order, gets a provider bound to that
 * context. Any other IEnumerable gets a ListDataSourceProvider. The WCF provider is built through
 * reflection, so a query typed as DataServiceQuery<T> reaches the generic factory with its real
 * element type.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data.Services.Client;

namespace Xceed.Wpf.Data
{
  internal class DataSourceProviderFactory
  {
    internal virtual DataSourceProvider Create( object itemsSource )
    {
			if( itemsSource == null )
				return null;

			if( itemsSource is DataSourceProvider )
				return ( DataSourceProvider )itemsSource;

			// A DataServiceQuery is also enumerable, so this test must come before the IEnumerable
			// fallback, or the query would be wrapped as a plain list.
			if( itemsSource is DataServiceQuery )
			{
				return CreateWcfDataServicesDataSourceProvider(
          ( DataServiceQuery )itemsSource, ( DataServiceContext )null );
			}

			// Tested before the IEnumerable fallback so that a pair such as new object[] { query,
			// context } is read as parameters rather than listed as two items.
			DataSourceProvider dataSourceProvider;
			if( HandleWcfDataServicesMultiParameters( itemsSource, out dataSourceProvider ) )
        return dataSourceProvider;

			if( itemsSource is IEnumerable )
        return new ListDataSourceProvider( ( IEnumerable )itemsSource );

			return null;
    }

    private static WcfDataServicesDataSourceProviderBase<TElement>
      CreateWcfDataServicesDataSourceProvider<TElement>(
      DataServiceQuery<TElement> dataServiceQuery,	DataServiceContext dataServiceContext )
    {
			if( dataServiceContext == null )
        return new WcfDataServicesDataSourceProvider<TElement>( dataServiceQuery );
			else
        return new WcfDataServicesDataSourceProvider<TElement>(
          dataServiceQuery, dataServiceContext );
    }

    private static WcfDataServicesDataSourceProviderBase
      CreateWcfDataServicesDataSourceProvider( DataServiceQuery dataServiceQuery,
      DataServiceContext dataServiceContext )
    {
			if( dataServiceQuery == null )
				throw new ArgumentNullException( "dataServiceQuery" );
			
			// Example: a query whose ElementType is Customer yields DataServiceQuery<Customer>. If
			// the instance is of that type, the generic overload is bound to Customer and invoked;
			// otherwise control falls through to the non-generic provider.
			Type t = typeof( DataServiceQuery<> )
				.MakeGenericType( dataServiceQuery.ElementType );
			if( t.IsAssignableFrom( dataServiceQuery.GetType() ) )
			{
				// GetCurrentMethod is this non-generic method, so ReflectedType is this factory,
				// and the loop picks the static non-public generic method that shares its name.
				MethodInfo m = ( MethodInfo )MethodInfo.GetCurrentMethod();
				foreach( MethodInfo method in m.ReflectedType.GetMethods( 
					BindingFlags.Static|BindingFlags.NonPublic ) )
				{
					if( method.IsGenericMethod && method.Name == m.Name )
					{
						MethodInfo genericMethod = method
							.MakeGenericMethod( dataServiceQuery.ElementType );
						return genericMethod.Invoke( null, 
							new object[] { dataServiceQuery, dataServiceContext }
							) as WcfDataServicesDataSourceProviderBase;
					}
				}
			}
			
			if( dataServiceContext == null )
        return new WcfDataServicesDataSourceProvider( dataServiceQuery );
			else
        return new WcfDataServicesDataSourceProvider(
          dataServiceQuery, dataServiceContext );
    }

		private static bool HandleWcfDataServicesMultiParameters( object itemsSource,
			out DataSourceProvider dataSourceProvider )
		{
      dataSourceProvider = null;
      Type itemsSourceType = itemsSource.GetType();

      IEnumerable<object> genericItemsSource = null;
      // Only sequences typed as object qualify: an object[] array, a non-generic IEnumerable, or a
      // generic type whose first type argument is object. For example, string[] or List<string>
      // leave genericItemsSource null, and the method returns false.
      if( itemsSourceType.IsArray )
      {
        if( typeof (object ) == itemsSourceType.GetElementType() )
          genericItemsSource = (itemsSource as object[]);
      }
      else if( typeof( IEnumerable ).IsAssignableFrom( itemsSourceType ) )
      {
        if( !itemsSourceType.IsGenericType )
          genericItemsSource = ( ( IEnumerable )itemsSource ).Cast<object>();
        else if( itemsSourceType.GetGenericArguments().Length > 0
            && typeof( object ) == itemsSourceType.GetGenericArguments()[0] )
        {
          genericItemsSource = itemsSource as IEnumerable<object>;
          if( genericItemsSource == null )
            genericItemsSource = ( ( IEnumerable )itemsSource ).Cast<object>();
        }
      }
      
      return genericItemsSource != null &&
        HandleWcfDataServicesMultiParameters( genericItemsSource, out dataSourceProvider );
    }

    private static bool HandleWcfDataServicesMultiParameters(
      IEnumerable<object> itemsSource, out DataSourceProvider dataSourceProvider )
    {
      dataSourceProvider = null;

      if( itemsSource == null )
        return false;

      // Only the first two items are read and any further items are ignored; with a single item,
      // item2 stays null.
      object item1 = null;
      object item2 = null;
      IEnumerator<object> enumerator = itemsSource.GetEnumerator();
      if( enumerator.MoveNext() )
        item1 = enumerator.Current;
      if( enumerator.MoveNext() )
        item2 = enumerator.Current;

      DataServiceQuery dataServiceQuery = item1 as DataServiceQuery;
      DataServiceContext dataServiceContext = item2 as DataServiceContext;

      // Example: { context, query } fails the first pairing, so the roles are swapped. A lone
      // query keeps a null context and gets a context-less provider.
      if( dataServiceQuery == null )
      {
        dataServiceQuery = item2 as DataServiceQuery;
        dataServiceContext = item1 as DataServiceContext;
      }

      if( dataServiceQuery != null )
        dataSourceProvider =
          CreateWcfDataServicesDataSourceProvider( dataServiceQuery, dataServiceContext );

			return ( dataSourceProvider != null );
    }
	}
}
