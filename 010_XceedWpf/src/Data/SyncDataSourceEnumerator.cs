/*
 * Presents an asynchronous data source enumerator as a blocking one. Each member forwards to the
 * wrapped DataSourceEnumeratorBase, either to its synchronous helpers or by pairing a Begin call
 * with its End call. Events are forwarded by attaching handlers straight to the wrapped
 * enumerator. Current and MoveNext are both expressed as MoveAndFetch calls, and disposing this
 * wrapper also disposes the wrapped enumerator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class SyncDataSourceEnumerator : AsyncToSyncEnumerator<DataPath>, ISyncDataSourceEnumerator
  {
    // Members

    private bool m_disposed;

    // Constructors

    internal SyncDataSourceEnumerator( DataSourceEnumeratorBase asyncEnumerator )
      : base( asyncEnumerator )
    {
    }

    // Properties

    public long Index
    {
      get
      {
        return AsyncEnumerator.Index;
      }
    }

    public long ItemCount
    {
      get
      {
        return AsyncEnumerator.ItemCount;
      }
    }

    private DataSourceEnumeratorBase AsyncEnumerator
    {
      get
      {
        // The constructor only accepts a DataSourceEnumeratorBase as the child, which this cast
        // relies on.
        return ( DataSourceEnumeratorBase )ChildEnumerator;
      }
    }

    // Events

    public event EventHandler<IndexChangedEventArgs> IndexChanged
    {
      add
      {
        AsyncEnumerator.IndexChanged += value;
      }
      remove
      {
        AsyncEnumerator.IndexChanged -= value;
      }
    }

    public event EventHandler ItemCountChanged
    {
      add
      {
        AsyncEnumerator.ItemCountChanged += value;
      }
      remove
      {
        AsyncEnumerator.ItemCountChanged -= value;
      }
    }

    // Methods

    public bool MoveAndFetch( bool approximateMove, long expectedMoveCount, int expectedFetchCount, out long? actualMoveCount, out ICollection<DataPath> fetchedItems, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      return AsyncEnumerator.SyncMoveAndFetch( approximateMove, expectedMoveCount, expectedFetchCount, out actualMoveCount, out fetchedItems, out endPositionOffset, out totalCount );
    }

    public GroupFetchResult FetchGroup( DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount )
    {
      return AsyncEnumerator.SyncFetchGroup( groupPath, groupTarget, expectedFetchCount );
    }

    public void Reset()
    {
      // Waits for the reset because EndReset is called right after BeginReset on the same result.
      IAsyncResult result = AsyncEnumerator.BeginReset( null, null );
      AsyncEnumerator.EndReset( result );
    }

    public bool IsFirst( DataPath path, int levelDepth )
    {
      return AsyncEnumerator.IsFirst( path, levelDepth );
    }

    public bool HasPendingRequests
    {
      get
      {
        return AsyncEnumerator.HasPendingRequests;
      }
    }

    public event EventHandler HasPendingRequestsChanged
    {
      add
      {
        AsyncEnumerator.HasPendingRequestsChanged += value;
      }
      remove
      {
        AsyncEnumerator.HasPendingRequestsChanged -= value;
      }
    }

    protected override void Dispose( bool disposing )
    {
      if( !m_disposed )
      {
        try
        {
          // The wrapped enumerator is disposed only on an explicit dispose, and the finally still
          // disposes the base if that throws.
          if( disposing )
          {
            AsyncEnumerator.Dispose();
          }

          // If the child's Dispose throws, this flag stays false and a later call tries again.
          m_disposed = true;
        }
        finally
        {
          base.Dispose( disposing );
        }
      }
    }

    #region IEnumerator<DataPath> Members

    public DataPath Current
    {
      get
      {
        long? actualMoveCount;
        ICollection<DataPath> fetchedItems;
        RelativeOffset moveEndOffset;
        EstimateInt64 totalCount;

        // Moves by 0 and fetches 1, reading the item at the current position without moving; a
        // false return means there is no item there.
        if( !MoveAndFetch( false, 0, 1, out actualMoveCount, out fetchedItems, out moveEndOffset, out totalCount ) )
          throw new System.InvalidOperationException( "Current is before first or after last." );

        return fetchedItems.First();
      }
    }

    #endregion

    #region IEnumerator Members

    object System.Collections.IEnumerator.Current
    {
      get
      {
        return this.Current;
      }
    }

    public bool MoveNext()
    {
      long? actualMoveCount;
      ICollection<DataPath> fetchedItems;
      RelativeOffset moveEndOffset;
      EstimateInt64 totalCount;

      // Moves by 1 and fetches nothing, so the next Current call does its own fetch.
      return MoveAndFetch( false, 1, 0, out actualMoveCount, out fetchedItems, out moveEndOffset, out totalCount );
    }

    #endregion
  }
}
