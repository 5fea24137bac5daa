using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Synchronous enumerator over a list held in memory (the headers or footers of a group). A jump
  /// starts on an item or before the first or after the last; the move goes that many items, and
  /// the fetch takes items from the landing item on (from the next item in the fetch direction
  /// when the landing is outside the items). The list has no groups and no statistics.
  /// </summary>
  internal class LocalListEnumerator<T> : SyncEnumerator<T>
  {
    private readonly IList<T> m_items;

    internal LocalListEnumerator( IList<T> items )
    {
      if( items == null )
        throw new ArgumentNullException( "items" );

      m_items = items;
    }

    public override CountResult Count( CountParameters parameters )
    {
      return new CountResult( m_items.Count );
    }

    public override GroupCountResult GroupCount( CountParameters parameters )
    {
      return new GroupCountResult( new List<EstimateInt64>( 0 ) );
    }

    public override StatResults GetStatValues( StatParameters parameters )
    {
      return new StatResults( parameters.StatFunctions.Select( function => new StatResult( new NotSupportedStatFunctionException() ) ).ToList() );
    }

    public override bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      int count = m_items.Count;
      long start = this.GetIndex( parameters.SourcePosition );
      long moveCount = parameters.ExpectedMoveCount;
      int fetchCount = parameters.ExpectedFetchCount;

      endPositionOffset = null;
      totalCount = count;

      long landing = start + moveCount;

      // The move leaves the items: it ends on the bound it crossed, with nothing fetched.
      if( ( moveCount != 0 ) && ( ( landing < 0 ) || ( landing >= count ) ) )
      {
        long bound = ( landing < 0 ) ? -1 : count;

        actualMoveCount = bound - start;
        fetchedItems = null;
        endPosition = ( landing < 0 ) ? SourcePosition.BeforeFirst : SourcePosition.AfterLast;

        return false;
      }

      actualMoveCount = moveCount;

      if( fetchCount == 0 )
      {
        fetchedItems = new List<T>( 0 );
        endPosition = this.GetPosition( landing, parameters.SourcePosition );

        return true;
      }

      int unit = DataUtils.GetUnit( fetchCount );
      long index = ( ( landing < 0 ) || ( landing >= count ) ) ? landing + unit : landing;
      var items = new List<T>( Math.Abs( fetchCount ) );

      while( ( items.Count < Math.Abs( fetchCount ) ) && ( index >= 0 ) && ( index < count ) )
      {
        items.Add( m_items[ ( int )index ] );
        index += unit;
      }

      fetchedItems = items;

      if( items.Count == Math.Abs( fetchCount ) )
      {
        endPosition = new ItemPosition( items[ items.Count - 1 ] );
        return true;
      }

      // The fetch ran past the items.
      endPosition = ( unit > 0 ) ? SourcePosition.AfterLast : SourcePosition.BeforeFirst;
      return false;
    }

    public override bool ExpandGroups( DataSourceContext context )
    {
      return false;
    }

    public override T ExpandGroup( DataSourceContext context, T group )
    {
      return group;
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      return false;
    }

    public override T CollapseGroup( DataSourceContext context, T group )
    {
      return group;
    }

    /// <summary>
    /// -1 before the first item, Count after the last, else the item's index.
    /// </summary>
    private long GetIndex( SourcePosition position )
    {
      if( ( position == null ) || position.IsBeforeFirst )
        return -1;

      if( position.IsAfterLast )
        return m_items.Count;

      ItemPosition itemPosition = position as ItemPosition;
      if( ( itemPosition != null ) && ( itemPosition.Item is T ) )
      {
        int index = m_items.IndexOf( ( T )itemPosition.Item );
        if( index >= 0 )
          return index;
      }

      throw new ArgumentException( "The position is not on an item of the list.", "position" );
    }

    private SourcePosition GetPosition( long index, SourcePosition outsidePosition )
    {
      if( ( index < 0 ) || ( index >= m_items.Count ) )
        return outsidePosition;

      return new ItemPosition( m_items[ ( int )index ] );
    }
  }
}
