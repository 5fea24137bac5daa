/*
 * Bundles a find query's sort, optional filter and find request. A null sort or find is rejected.
 */
using System;

namespace Xceed.Wpf.Data
{
  public struct FindQueryParameters
  {
    internal FindQueryParameters( SortRequest sort, FilterRequest filter, FindRequest find )
      : this()
    {
      if( sort == null )
        throw new ArgumentNullException( "sort" );

      if( find == null )
        throw new ArgumentNullException( "find" );

      // Each find value needs a sort level, so 2 sort descriptions with 3 values throws.
      if( sort.SortDescriptions.Count < find.Values.Count )
        throw new DataInternalException();

      this.Sort = sort;
      this.Filter = filter;
      this.Find = find;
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

    public FindRequest Find
    {
      get;
      private set;
    }
  }
}
