/*
 * Hands out, one per request, the data paths that fall inside an ordered list of DataRange values.
 * For each range in turn, a child enumerator is built through the factory with that range's sort,
 * filter and filter expression. It is positioned at the range start and then asked for one item at
 * a time. Items that are outside the range, filtered out, or already given by an earlier range are
 * skipped. When a fetch leaves the range, the child is disposed and the next range begins, until
 * no range is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal class DataRangeEnumerator : DataRangeEnumeratorBase
  {
    #region CONSTRUCTORS

    internal DataRangeEnumerator( IEnumerable<DataRange> ranges, Func<GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> enumeratorCreator )
      : base()
    {
      if( enumeratorCreator == null )
        throw new ArgumentNullException( "enumeratorCreator" );

      // The ranges are copied into a linked list so that IsNewDataPath can walk back through
      // Previous nodes; a null ranges argument gives an empty list, and HasMore is then false at
      // once.
      m_ranges = ( ranges != null ) ? new LinkedList<DataRange>( ranges ) : new LinkedList<DataRange>();
      m_enumeratorCreator = enumeratorCreator;
    }

    #endregion

    #region PROTECTED PROPERTIES

    protected override bool HasMore
    {
      get
      {
        return ( !m_disposed && !m_isAfterLast && ( m_ranges != null ) && ( m_ranges.Count > 0 ) );
      }
    }

    #endregion

    #region METHODS

    public override void Reset()
    {
      this.CheckState();

      // CheckState throws if the enumerator is disposed or a request is in flight; clearing the
      // current range and child makes the next request restart from the first range, with the
      // ranges kept.
      m_isAfterLast = false;
      m_currentRange = null;
      m_currentPosition = null;

      if( m_currentEnumerator != null )
      {
        m_currentEnumerator.Dispose();
        m_currentEnumerator = null;
      }
    }

    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );

      m_currentRange = null;

      if( m_currentEnumerator != null )
      {
        m_currentEnumerator.Dispose();
        m_currentEnumerator = null;
      }

      if( m_ranges != null )
        m_ranges.Clear();

      m_ranges = null;
      m_currentPosition = null;

      // The base class keeps its disposed flag private, so HasMore reads this one.
      m_disposed = true;
    }

    protected override IAsyncResult BeginGetNextCore( AsyncCallback callback, object state )
    {
      AsyncResult call = new AsyncResult( DataRangeEnumerator.GetNextCallId, callback, state );

      if( !this.HasMore )
      {
        call.StartSync( new GetNextResult() );
      }
      else
      {
        if( m_currentRange == null )
        {
          m_currentRange = m_ranges.First;
        }

        DataRange range = m_currentRange.Value;

        long moveCount = 1;

        if( m_currentEnumerator == null )
        {
          DataRangeContext rangeContext = range.Context;

          GroupHandler groupHandler = new GroupHandler();
          groupHandler.GroupCountPolicy = GroupCountPolicy.DoNotHandleCounts;

          SortingHandler sh = new SortingHandler();
          foreach( SortDescription sd in rangeContext.SortDescriptions )
          {
            sh.SortDescriptions.Add( sd );
          }

          FilteringHandler filterHandler = new FilteringHandler();
          filterHandler.Filter = rangeContext.Filter;
          filterHandler.FilterExpression = rangeContext.FilterExpression;

          m_currentEnumerator = m_enumeratorCreator( groupHandler, sh, filterHandler );

          m_currentPosition = range.StartPosition;

          // A start inside the data is fetched in place with a move of 0; an out-of-bound start
          // keeps the move of 1 to reach an item, as later fetches do from the last end position.
          if( !m_currentPosition.IsOutOfBound )
            moveCount = 0;
        }

        JumpMoveAndFetchParameters jumpMoveAndFetchParameters = new JumpMoveAndFetchParameters( m_currentPosition, moveCount, 1 );
        call.Start( this.BeginGetNextItem( jumpMoveAndFetchParameters ), this.EndGetNextItem );
      }

      return call;
    }

    protected override GetNextResult EndGetNextCore( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( DataRangeEnumerator.GetNextCallId );
      return asyncResult.GetCallResult<GetNextResult>();
    }

    private Func<AsyncCallback, object, IAsyncResult> BeginGetNextItem( JumpMoveAndFetchParameters parameters )
    {
      return ( cb, st ) => m_currentEnumerator.BeginJumpMoveAndFetch( parameters, cb, st );
    }

    private DependentCallResult EndGetNextItem( AsyncResult parentAsyncResult, IAsyncResult asyncResult )
    {
      // The enumerator may have been disposed while the child call ran; an empty result is then
      // returned and the child result is not read.
      if( !this.HasMore )
      {
        return new DependentCallResult( new GetNextResult() );
      }

      JumpMoveAndFetchResult<DataPath> result = m_currentEnumerator.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )asyncResult );

      DataPath dataPath = GetFirst( result.FetchedItems );
      bool isDataPathRangeInclusive = false;
      m_currentPosition = result.EndPositionObject;
      DataRange range = m_currentRange.Value;

      if( dataPath != null )
      {
        bool isStartingPosition = range.StartPosition == result.SourcePosition;
        bool isDataPathInRange = !range.IsOutside( dataPath );
        // The range continues if the item lies inside it or was fetched at the start position.
        isDataPathRangeInclusive = isDataPathInRange || isStartingPosition;

        // Even then, the item is returned only if it is inside, not filtered out, and new: an item
        // already covered by an earlier inclusive range is skipped when this range is inclusive
        // too.
        if( !isDataPathInRange || range.IsFilteredOut( dataPath ) || !IsNewDataPath( dataPath, range.IsSelectionRangeInclusive, m_currentRange.Previous ) )
        {
          dataPath = null;
        }

        // A range whose start equals its end covers one position, so the next jump begins from
        // AfterLast.
        if( range.StartPosition == range.EndPosition )
        {
          m_currentPosition = SourcePosition.AfterLast;
        }
      }

      // No item, or an item outside the range that is not at its start, ends this range: the child
      // is released and the next node is taken, which may be null.
      if( isDataPathRangeInclusive == false )
      {
        m_currentEnumerator.Dispose();
        m_currentEnumerator = null;
        m_currentRange = m_currentRange.Next;
      }

      if( ( dataPath != null ) || ( m_currentRange == null ) )
      {
        m_isAfterLast = m_currentRange == null;
        return new DependentCallResult( new GetNextResult( isDataPathRangeInclusive, dataPath, range.IsSelectionRangeInclusive ) );
      }

      // Nothing was kept but ranges remain, so the request continues with another BeginGetNextCore
      // and EndGetNextCore pass.
      return new DependentCallResult( null, BeginGetNextCore, ( par, iar ) => new DependentCallResult( EndGetNextCore( iar ) ) );
    }

    /// <summary>
    /// Walks back from the node before the current range. The first earlier range that contains the
    /// path decides: the path is new only if that range's inclusiveness differs from the current
    /// one. A path found in no earlier range is new.
    /// </summary>
    private static bool IsNewDataPath( DataPath dataPath, bool isDataPathRangeInclusive, LinkedListNode<DataRange> range )
    {
      if( dataPath == null )
      {
        return false; // otherwise, empty range will always be valid
      }

      while( range != null )
      {
        if( range.Value.Contains( dataPath ) )
        {
          // could be there are more items in this chunk normally
          // in case of new range is exlusive it should not contain item to left, and vice versa
          // if data path is not new, return false
          return isDataPathRangeInclusive != range.Value.IsSelectionRangeInclusive;
        }
        range = range.Previous;
      }

      return true;
    }

    /// <summary>
    /// A null sequence gives default(T), just as an empty one does.
    /// </summary>
    private static T GetFirst<T>( IEnumerable<T> enumerable )
    {
      if( enumerable == null )
      {
        return default( T );
      }

      return enumerable.FirstOrDefault();
    }

    #endregion

    #region PRIVATE FIELDS

    private static readonly Guid GetNextCallId = DataUtils.CreateCallId();

    private LinkedList<DataRange> m_ranges;
    private LinkedListNode<DataRange> m_currentRange;
    private IAsyncEnumerator<DataPath> m_currentEnumerator;
    private SourcePosition m_currentPosition;
    private bool m_isAfterLast;
    private bool m_disposed;
    private Func<GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> m_enumeratorCreator;

    #endregion
  }
}
