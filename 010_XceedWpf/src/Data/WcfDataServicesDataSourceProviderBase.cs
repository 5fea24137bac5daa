/*
 * Common ground for providers that read from WCF Data Services: it declares which query features
 * the service allows and implements the one statistic it can offer on top of counting. Filtering
 * and skipping are supported, while filter groups, jumps and group counts are sealed off. Counting
 * is off unless a subclass enables it, and stat support follows CanCount. Sort keys come from
 * DataServiceKeyAttribute on the element type, and property names containing '[' are refused for
 * sorting and filtering. A CountFunction stat runs as a count query with an added null clause, and
 * the count is read back in EndExecuteStatQuery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.Linq;
using Xceed.Wpf.Data.Internal;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  public abstract class WcfDataServicesDataSourceProviderBase : AsyncDataSourceProvider, ICountRestrictedProvider
  {
    /// <summary>
    /// Requires a context; the internal parameterless constructor leaves DataServiceContext null
    /// for subclasses in this assembly.
    /// </summary>
    protected WcfDataServicesDataSourceProviderBase( DataServiceContext dataServiceContext )
      : base()
    {
      if( dataServiceContext == null )
        throw new ArgumentNullException( "dataServiceContext" );

      this.DataServiceContext = dataServiceContext;
    }

    internal WcfDataServicesDataSourceProviderBase()
      : base()
    {
    }


    public override bool CanSkip
    {
      get
      {
        return true;
      }
    }

    public override bool CanFilter
    {
      get
      {
        return true;
      }
    }

    public sealed override bool CanFilterGroup
    {
      get
      {
        return false;
      }
    }

    public sealed override bool CanJump
    {
      get
      {
        return false;
      }
    }

    public sealed override bool CanJumpToItem
    {
      get
      {
        return false;
      }
    }

    public override bool CanCount
    {
      get
      {
        return false;
      }
    }

    public sealed override bool CanGroupCount
    {
      get
      {
        return false;
      }
    }

    public override bool CanCalculateStats
    {
      get
      {
        // Stats are offered only when counting is, because the single supported statistic runs as
        // a count query.
        return this.CanCount;
      }
    }

    public Nullable<long> InitialItemCount
    {
      get;
      set;
    }

    protected DataServiceContext DataServiceContext
    {
      get;
      private set;
    }

    internal override bool IsQueryLengthLimited
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Keys are collected from every DataServiceKeyAttribute on ElementType, inherited ones
    /// included, each sorted ascending; for example, [DataServiceKey("OrderId", "LineNo")] yields
    /// OrderId, then LineNo.
    /// </summary>
    protected override IEnumerable<SortDescription> GetPrimaryKeyInfo()
    {
      foreach( var attributeObject in this.ElementType.GetCustomAttributes( typeof( DataServiceKeyAttribute ), true ) )
      {
        var attribute = (DataServiceKeyAttribute)attributeObject;

        foreach( var propertyName in attribute.KeyNames )
        {
          //  Intern key names
          var internedKeyName = string.Intern( propertyName );

          yield return new SortDescription( internedKeyName, ListSortDirection.Ascending );
        }
      }
    }

    protected override bool CanSortBy( IEnumerable<SortDescription> sortOrder )
    {
      //Sorting by indexed properties is not allowed by WCF data services
      if( sortOrder.Any<SortDescription>( sort => ( sort.PropertyName.Contains( '[' ) ) ) )
        return false;

      return base.CanSortBy( sortOrder );
    }

    protected override IEnumerable<Type> GetSupportedStatFunctions( Type dataType )
    {
      // The local named nullableType starts as true for non-nullable types, which can always be
      // counted. A nullable type qualifies only when Equal and NotEqual filters are available,
      // since the count query adds a "== null" or "!= null" clause.
      if( this.CanCount )
      {
        var nullableType = !DataUtils.IsNullableType( dataType );

        if( !nullableType && this.CanFilter )
        {
          var supportedFilterOperators = this.GetSupportedFilterOperators( dataType ).ToList();
          nullableType = ( supportedFilterOperators.Contains( FilterOperator.Equal ) && supportedFilterOperators.Contains( FilterOperator.NotEqual ) );
        }

        if( nullableType )
        {
          yield return typeof( CountFunction );
        }
      }
    }


    protected override IAsyncResult BeginExecuteGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      throw new NotSupportedException(); // This should be handled by the base implementation
    }

    protected override GroupCountQueryResult EndExecuteGroupCountQuery( IAsyncResult asyncResult )
    {
      throw new NotSupportedException(); // This should be handled by the base implementation
    }

    protected override IAsyncResult BeginExecuteStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      // CountFunction is the only statistic handled; any other function throws here.
      var countFunction = queryParameters.Function.StatFunction as CountFunction;
      if( countFunction == null )
        throw new NotSupportedException();

      //  Build the new filter for the count query
      var filterRequest = queryParameters.Filter;
      var filter = ( filterRequest != null ) ? filterRequest.Expression : null;

      //  Add the null value clause(s)
      var propertyName = countFunction.GetSourcePropertyNames().Single(); //  There can be only one
      // Single throws if the function has zero or several source properties.
      var sourcePropertyType = this.GetElementMemberType( propertyName );

      // Non-nullable properties get no clause, since none of their values can be null.
      if( DataUtils.IsNullableType( sourcePropertyType ) )
      {
        if( countFunction.IncludeNullValues )
        {
          // Including nulls keeps an existing filter as it is, so only the filtered rows are
          // counted; without one, "property == null" is used.
          var filterExpression = new FilterExpression( propertyName, FilterOperator.Equal, null );
          if( filter == null )
            filter = filterExpression;
        }
        else
        {
          // Excluding nulls narrows any existing filter; for example, counting Price without nulls
          // under Category == "A" sends (Price != null) AND (Category == "A").
          var filterExpression = new FilterExpression( propertyName, FilterOperator.NotEqual, null );
          if( filter != null )
            filter = new AndFilterExpression( filterExpression, filter );
          else
            filter = filterExpression;
        }
      }

      //  Rebuild the filter request
      if( filterRequest != null )
        filterRequest = new FilterRequest( filterRequest.Filter, filter );
      else if( filter != null )
        filterRequest = new FilterRequest( filter );
      else
        filterRequest = null;

      //  Build the new count query
      var queryParametersT = new CountQueryParameters( queryParameters.Sort, filterRequest, null, queryParameters.FilterGroup );
      // Starts an ordinary count query with the rebuilt filter, keeping the original sort and
      // filter group; EndExecuteStatQuery ends it through EndExecuteCountQuery.
      return this.BeginExecuteCountQuery( queryParametersT, callback, state );
    }

    protected override StatQueryResult EndExecuteStatQuery( IAsyncResult asyncResult )
    {
      var count = this.EndExecuteCountQuery( asyncResult );
      // The count becomes the statistic's value.
      return new StatQueryResult( new StatResult( count.Count ) );
    }

    /// <summary>
    /// Property paths containing '[' get null instead of an operator list; all others use the base
    /// list.
    /// </summary>
    internal override IEnumerable<FilterOperator> SupportedFilterOperators( string dataString )
    {
      //Filtering by indexed properties is not allowed by WCF data services
      if( dataString.Contains( '[' ) )
        return null;

      return base.SupportedFilterOperators( dataString );
    }

  }
}
