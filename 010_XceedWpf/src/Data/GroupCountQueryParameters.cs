/*
 * Holds a group-count query's required sort plus optional filter, jump, group filter, skip and
 * take. The constructor rejects a null sort. It also rejects jump or group-filter values that
 * outnumber the sort descriptions, because each value stands for one leading sort level.
 */
using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Counts the groups at each sort level of the items a query would return.
  /// </summary>
  public struct GroupCountQueryParameters
  {
    internal GroupCountQueryParameters( SortRequest sort, FilterRequest filter, JumpRequest jump, FilterGroupRequest filterGroup, SkipRequest skip, TakeRequest take )
      : this()
    {
      if( sort == null )
        throw new ArgumentNullException( "sort" );

      // A null jump skips this check. Two sort descriptions with three jump values throws
      // DataInternalException.
      if( ( jump != null ) && ( sort.SortDescriptions.Count < jump.Values.Count ) )
        throw new DataInternalException();

      if( ( filterGroup != null ) && ( sort.SortDescriptions.Count < filterGroup.Values.Count ) )
        throw new DataInternalException();

      this.Sort = sort;
      this.Filter = filter;
      this.Jump = jump;
      this.FilterGroup = filterGroup;
      this.Skip = skip;
      this.Take = take;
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

    public JumpRequest Jump
    {
      get;
      private set;
    }

    public FilterGroupRequest FilterGroup
    {
      get;
      private set;
    }

    public SkipRequest Skip
    {
      get;
      private set;
    }

    public TakeRequest Take
    {
      get;
      private set;
    }
  }
}
