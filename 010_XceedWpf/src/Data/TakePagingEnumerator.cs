/*
 * A paging enumerator over raw data items that changes how a one-item page starting at an item
 * position is requested. Every other page is left to the base class.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class TakePagingEnumerator<T> : FetchPagingEnumerator<T> where T : RawDataItem
  {
    private readonly IContextualItemHelper<T> m_itemHelper;

    internal TakePagingEnumerator( IAsyncEnumerator childEnumerator, IContextualItemHelper<T> itemHelper, Func<int> pageSize )
      : base( childEnumerator, pageSize )
    {
      if( itemHelper == null )
        throw new ArgumentNullException( "itemHelper" );

      m_itemHelper = itemHelper;
    }

    protected override FetchPagingEnumerator<T>.Page GetNextPage
    (
      DataSourceContext context,
      SourcePosition sourcePosition,
      long moveCount,
      int moveUnit,
      int pageSize
    )
    {
      // Applies only when the page holds exactly one item, in either direction, and the position
      // is an item. The item becomes a sort position just after it when moving forward and just
      // before it otherwise. So with a page size of -1 and a negative moveUnit the fetch starts
      // before the current item, and the page is built with 0 in place of the requested move
      // count.
      if( ( Math.Abs( pageSize ) == 1 ) && ( sourcePosition is ItemPosition ) )
      {
        var moveType = ( moveUnit > 0 ) ? StartPosition.After : StartPosition.Before;
        var item = ( sourcePosition as ItemPosition ).Item as T;

        if( item == null )
          throw new DataInternalException( "The specified ItemPosition must be a RawDataItem instance." );

        // If there is only one item to fetch (the current position's item), ensure we perform the 
        // fetch after the item (or before, depending on the direction).
        sourcePosition = SortPosition.Create<T>( context, item, moveType, m_itemHelper );
        return new FetchPagingEnumerator<T>.Page( sourcePosition, 0, moveUnit );
      }

      return base.GetNextPage( context, sourcePosition, moveCount, moveUnit, pageSize );
    }
  }
}
