/*
 * Wraps an ISyncDataSourceEnumerator and passes its events, position properties, moves, fetches,
 * group fetches and stat queries straight through to it. The event add and remove accessors store
 * handlers on the wrapped enumerator, so the wrapper keeps no handler list of its own. Cache
 * sizing works only when the wrapped object also implements ICachingEnumerator. The
 * JumpMoveAndFetch overloads cast it to ISyncEnumerator<DataPath> to reach the richer overload,
 * which also reports the actual move count, new position, relative offset and item count.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class DataSourceEnumeratorWrapper
  {
    /// <summary>
    /// The single target of every forwarded call, set once in the constructor and not null after
    /// it.
    /// </summary>
    private ISyncDataSourceEnumerator m_dataSourceEnumerator;

    /// <summary>
    /// Rejects null so that every member can dereference the enumerator without checking it first.
    /// </summary>
    internal DataSourceEnumeratorWrapper( ISyncDataSourceEnumerator dataSourceEnumerator )
    {
      if( dataSourceEnumerator == null )
        throw new ArgumentNullException( "dataSourceEnumerator" );

      m_dataSourceEnumerator = dataSourceEnumerator;
    }

    #region Events

    /// <summary>
    /// Subscribing here adds the handler to the wrapped enumerator's event. Removing passes the
    /// same delegate back to it, so add and remove must use the same handler instance.
    /// </summary>
    public event EventHandler<IndexChangedEventArgs> IndexChanged
    {
      add
      {
        m_dataSourceEnumerator.IndexChanged += value;
      }
      remove
      {
        m_dataSourceEnumerator.IndexChanged -= value;
      }
    }

    public event EventHandler ItemCountChanged
    {
      add
      {
        m_dataSourceEnumerator.ItemCountChanged += value;
      }
      remove
      {
        m_dataSourceEnumerator.ItemCountChanged -= value;
      }
    }

    public event EventHandler HasPendingRequestsChanged
    {
      add
      {
        m_dataSourceEnumerator.HasPendingRequestsChanged += value;
      }
      remove
      {
        m_dataSourceEnumerator.HasPendingRequestsChanged -= value;
      }
    }

    public event EventHandler<DataChangedEventArgs> DataChanged
    {
      add
      {
        m_dataSourceEnumerator.DataChanged += value;
      }
      remove
      {
        m_dataSourceEnumerator.DataChanged -= value;
      }
    }

    #endregion //Events

    /// <summary>
    /// Lets callers test for caching support before calling SetCacheSize, which throws when this is
    /// false.
    /// </summary>
    public bool IsCachingEnumerator
    {
      get
      {
        return ( m_dataSourceEnumerator is ICachingEnumerator );
      }
    }

    #region Index Property

    public Int64 Index
    {
      get
      {
        return m_dataSourceEnumerator.Index;
      }
    }

    #endregion

    #region ItemCount Property

    public Int64 ItemCount
    {
      get
      {
        return m_dataSourceEnumerator.ItemCount;
      }
    }

    #endregion

    #region HasPendingRequests Property

    public bool HasPendingRequests
    {
      get
      {
        return m_dataSourceEnumerator.HasPendingRequests;
      }
    }

    #endregion

    #region Current Property

    public DataPath Current
    {
      get
      {
        return m_dataSourceEnumerator.Current;
      }
    }

    #endregion

    #region IsFirst Method

    public bool IsFirst( DataPath path, int levelDepth )
    {
      return m_dataSourceEnumerator.IsFirst( path, levelDepth );
    }

    #endregion

    #region Move Methods

    public bool Move( bool approximateMove, Int64 expectedMoveCount )
    {
      return m_dataSourceEnumerator.Move( approximateMove, expectedMoveCount );
    }

    public bool Move( Int64 expectedMoveCount )
    {
      return m_dataSourceEnumerator.Move( expectedMoveCount );
    }

    #endregion

    #region MoveAndFetch Methods

    /// <summary>
    /// The out collection is the one the wrapped enumerator produced; this wrapper neither copies
    /// nor filters it.
    /// </summary>
    public bool MoveAndFetch( Int64 expectedMoveCount, Int32 expectedFetchCount, out ICollection<DataPath> fetchedItems )
    {
      return m_dataSourceEnumerator.MoveAndFetch( expectedMoveCount, expectedFetchCount, out fetchedItems );
    }

    public bool MoveAndFetch( bool approximateMove, Int64 expectedMoveCount, Int32 expectedFetchCount, out ICollection<DataPath> fetchedItems )
    {
      return m_dataSourceEnumerator.MoveAndFetch( approximateMove, expectedMoveCount, expectedFetchCount, out fetchedItems );
    }

    #endregion

    #region MoveNext Methods

    public bool MoveNext()
    {
      return m_dataSourceEnumerator.MoveNext();
    }

    #endregion

    #region MoveToHome Methods

    public bool MoveToHome()
    {
      return m_dataSourceEnumerator.MoveToHome();
    }

    #endregion

    #region MoveToEnd Methods

    public bool MoveToEnd()
    {
      return m_dataSourceEnumerator.MoveToEnd();
    }

    #endregion

    #region Cache resizing


    /// <summary>
    /// Throws InvalidOperationException when the wrapped enumerator is not an ICachingEnumerator.
    /// Otherwise it forwards the size unchanged.
    /// </summary>
    public void SetCacheSize( int size )
    {
      var cachingEnumerator = ( m_dataSourceEnumerator as ICachingEnumerator );

      if( cachingEnumerator == null )
        throw new InvalidOperationException( "An attempt was made to use an enumerator that does not support caching." );

      cachingEnumerator.SetCacheSize( size );
    }

    /// <summary>
    /// Makes the same caching check as the one-argument overload, then also passes topTrimRatio
    /// through unchanged.
    /// </summary>
    public void SetCacheSize( int size, double topTrimRatio )
    {
      var cachingEnumerator = ( m_dataSourceEnumerator as ICachingEnumerator );

      if( cachingEnumerator == null )
        throw new InvalidOperationException( "An attempt was made to use an enumerator that does not support caching." );

      cachingEnumerator.SetCacheSize( size, topTrimRatio );
    }

    #endregion

    public void Reset()
    {
      m_dataSourceEnumerator.Reset();
    }

    #region JumpMoveAndFetch Methods


    /// <summary>
    /// Packs the start position and counts into JumpMoveAndFetchParameters and calls the full
    /// overload, keeping only its bool result and the fetched items. The actual move count, new
    /// position, relative offset and item count are discarded. The explicit cast throws
    /// InvalidCastException if the wrapped object does not implement
    /// ISyncEnumerator&lt;DataPath&gt;.
    /// </summary>
    public bool JumpMoveAndFetch( SourcePosition startPosition, Int64 expectedMoveCount, Int32 expectedFetchCount, out ICollection<DataPath> fetchedItems )
    {
      var parameters = new JumpMoveAndFetchParameters( startPosition, expectedMoveCount, expectedFetchCount );
      Int64? actualMoveCount;
      SourcePosition newPosition;
      RelativeOffset relativeOffset;
      EstimateInt64 itemCount;

      return ( ( ISyncEnumerator<DataPath> )m_dataSourceEnumerator ).JumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out newPosition, out relativeOffset, out itemCount );
    }

    public bool JumpMoveAndFetch( DataPath startItem, Int64 expectedMoveCount, Int32 expectedFetchCount, out ICollection<DataPath> fetchedItems )
    {
      return ( ( ISyncEnumerator<DataPath> )m_dataSourceEnumerator ).JumpMoveAndFetch( startItem, expectedMoveCount, expectedFetchCount, out fetchedItems );
    }

    /// <summary>
    /// Builds an ItemPosition from startItem and runs the full jump-move-fetch. It packs the
    /// reported values, the expected counts and the moved flag into a MoveAndFetchResult. The new
    /// position is the only output that is not passed on.
    /// </summary>
    public MoveAndFetchResult<DataPath> JumpMoveAndFetch( DataPath startItem, Int64 expectedMoveCount, Int32 expectedFetchCount )
    {
      var parameters = new JumpMoveAndFetchParameters( new ItemPosition( startItem ), expectedMoveCount, expectedFetchCount );
      SourcePosition newPosition;
      Int64? actualMoveCount;
      ICollection<DataPath> fetchedItems;
      RelativeOffset relativeOffset;
      EstimateInt64 itemCount;

      var moved = ( ( ISyncEnumerator<DataPath> )m_dataSourceEnumerator ).JumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out newPosition, out relativeOffset, out itemCount );

      return new MoveAndFetchResult<DataPath>( actualMoveCount, fetchedItems, false, expectedMoveCount, expectedFetchCount, moved, relativeOffset, itemCount );
    }

    #endregion

    public GroupFetchResult FetchGroup( DataPath groupPath, GroupTarget groupTarget, Int32 expectedFetchCount )
    {
      return m_dataSourceEnumerator.FetchGroup( groupPath, groupTarget, expectedFetchCount );
    }

    /// <summary>
    /// Internal only: forwards the stat parameters and returns the wrapped enumerator's results as
    /// they are.
    /// </summary>
    internal StatResults GetStatValues( StatParameters statParameter )
    {
      return m_dataSourceEnumerator.GetStatValues( statParameter );
    }
  }
}
