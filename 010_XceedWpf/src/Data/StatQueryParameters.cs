/*
 * Bundles a required stat function with optional sort, filter and filter-group requests for a stat
 * query.
 */
using System;

namespace Xceed.Wpf.Data
{
  public struct StatQueryParameters
  {
    internal StatQueryParameters( StatRequest function, SortRequest sort, FilterRequest filter, FilterGroupRequest filterGroup )
      : this()
    {
      if( function == null )
        throw new ArgumentNullException( "function" );

      // A filter group needs at least one sort description per group value. Two group values with
      // one sort description, or with no sort at all, throw DataInternalException.
      if( filterGroup != null )
      {
        var sortCount = ( sort != null ) ? sort.SortDescriptions.Count : 0;
        if( sortCount < filterGroup.Values.Count )
          throw new DataInternalException();
      }

      Function = function;
      Sort = sort;
      Filter = filter;
      FilterGroup = filterGroup;
    }

    public StatRequest Function
    {
      get;
      private set;
    }

    public SortRequest Sort
    {
      get;
      private set;
    }

    public FilterRequest Filter
    {
      get;
      private set;
    }

    public FilterGroupRequest FilterGroup
    {
      get;
      private set;
    }
  }
}
