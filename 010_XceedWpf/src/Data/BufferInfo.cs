/*
 * Holds the state a buffer configuration reads and writes when it sizes a buffer: current size and
 * capacity, recent request history, a center of gravity and its threshold, min/max ranges for
 * capacity and for active and passive prefetch sizes, and a free State slot. Reset first calls
 * CleanUp, which drops the history, configuration, state and initialized flag, and then restores
 * the defaults (center 0.5, threshold 0.05, history length 0, every range 0..int.MaxValue). Update
 * replaces size, capacity and the history reference. RequestsHistory lazily builds a read-only
 * view of the history and rebuilds it only after Update supplies a different collection. The range
 * getters return copies, so changes must go through the validating setters.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal sealed class BufferInfo
  {
    internal BufferInfo()
    {
      this.Reset();
    }

    public int Size
    {
      get
      {
        return m_size;
      }
    }

    public int Capacity
    {
      get
      {
        return m_capacity;
      }
    }

    /// <summary>
    /// The view is cached and reset to null whenever the underlying collection changes, so it is
    /// rebuilt at most once per new history.
    /// </summary>
    public ICollection<BufferRequestInfo> RequestsHistory
    {
      get
      {
        if( m_readOnlyRequestsHistory == null )
        {
          if( m_requestsHistoryContent == null )
          {
            // With no history yet, callers get an empty read-only list instead of null.
            m_requestsHistoryContent = new List<BufferRequestInfo>( 0 ).AsReadOnly();
          }

          // A collection that is already read-only is handed out as is; any other collection is
          // wrapped so callers cannot modify it through this property, although the wrapper still
          // reflects later changes to the collection.
          if( m_requestsHistoryContent.IsReadOnly )
          {
            m_readOnlyRequestsHistory = m_requestsHistoryContent;
          }
          else
          {
            m_readOnlyRequestsHistory = new ReadOnlyCollectionWrapper<BufferRequestInfo>( m_requestsHistoryContent );
          }
        }

        return m_readOnlyRequestsHistory;
      }
    }

    /// <summary>
    /// Always within [0, 1]; SetCenterOfGravity enforces this.
    /// </summary>
    public double CenterOfGravity
    {
      get
      {
        return m_centerOfGravity;
      }
    }

    public double CenterOfGravityThreshold
    {
      get
      {
        return m_centerOfGravityThreshold;
      }
    }

    public int[] CapacityRange
    {
      get
      {
        // Returns a copy, so changing the returned [min, max] array does not affect the stored
        // range.
        return ( int[] )m_capacityRange.Clone();
      }
    }

    public int[] ActivePreFetchingSizeRange
    {
      get
      {
        return ( int[] )m_activePreFetchingSizeRange.Clone();
      }
    }

    public int[] PassivePreFetchingSizeRange
    {
      get
      {
        return ( int[] )m_passivePreFetchingSizeRange.Clone();
      }
    }

    /// <summary>
    /// An opaque slot owned by the active configuration (DynamicBufferConfiguration keeps its
    /// Storage here); CleanUp clears it.
    /// </summary>
    public object State
    {
      get;
      set;
    }

    internal BufferConfiguration BufferConfiguration
    {
      get;
      set;
    }

    internal int RequestsHistoryLength
    {
      get
      {
        return m_requestsHistoryLength;
      }
    }

    internal bool IsInitialized
    {
      get;
      set;
    }

    /// <summary>
    /// Both bounds are inclusive: 0 and 1 are accepted, and -0.01 or 1.01 throw.
    /// </summary>
    public void SetCenterOfGravity( double value )
    {
      if( ( value < 0d ) || ( value > 1d ) )
      {
        throw new ArgumentOutOfRangeException( "value", "value must be greater than or equal to zero and less than or equal to one." );
      }

      m_centerOfGravity = value;
    }

    public void SetCenterOfGravityThreshold( double value )
    {
      if( ( value < 0d ) || ( value > 1d ) )
      {
        throw new ArgumentOutOfRangeException( "value", "value must be greater than or equal to zero and less than or equal to one." );
      }

      m_centerOfGravityThreshold = value;
    }

    public void SetCapacityRange( int[] values )
    {
      this.SetRange( m_capacityRange, values );
    }

    public void SetCapacityRange( int minimum, int maximum )
    {
      this.SetRange( m_capacityRange, minimum, maximum );
    }

    public void SetActivePreFetchingSizeRange( int[] values )
    {
      this.SetRange( m_activePreFetchingSizeRange, values );
    }

    public void SetActivePreFetchingSizeRange( int minimum, int maximum )
    {
      this.SetRange( m_activePreFetchingSizeRange, minimum, maximum );
    }

    public void SetPassivePreFetchingSizeRange( int[] values )
    {
      this.SetRange( m_passivePreFetchingSizeRange, values );
    }

    public void SetPassivePreFetchingSizeRange( int minimum, int maximum )
    {
      this.SetRange( m_passivePreFetchingSizeRange, minimum, maximum );
    }

    /// <summary>
    /// Zero is allowed and means no history is kept; only negative values throw.
    /// </summary>
    public void SetRequestsHistoryLength( int value )
    {
      if( value < 0 )
      {
        throw new ArgumentOutOfRangeException( "value", "value must be greater than or equal to zero." );
      }

      m_requestsHistoryLength = value;
    }

    /// <summary>
    /// The history is compared by reference, so passing the same collection again keeps the cached
    /// read-only view.
    /// </summary>
    internal void Update( int size, int capacity, ICollection<BufferRequestInfo> requestsHistory )
    {
      m_size = size;
      m_capacity = capacity;
      if( requestsHistory != m_requestsHistoryContent )
      {
        m_requestsHistoryContent = requestsHistory;
        m_readOnlyRequestsHistory = null;
      }
    }

    /// <summary>
    /// CleanUp runs first so that stale history and state never survive a reset.
    /// </summary>
    internal void Reset()
    {
      this.CleanUp();

      m_capacity = 0;
      m_centerOfGravity = 0.5d;
      m_centerOfGravityThreshold = 0.05d;
      m_requestsHistoryLength = 0;
      m_size = 0;

      this.SetCapacityRange( 0, int.MaxValue );
      this.SetActivePreFetchingSizeRange( 0, int.MaxValue );
      this.SetPassivePreFetchingSizeRange( 0, int.MaxValue );
    }

    internal void CleanUp()
    {
      m_readOnlyRequestsHistory = null;
      m_requestsHistoryContent = null;
      this.BufferConfiguration = null;
      this.IsInitialized = false;
      this.State = null;
    }

    /// <summary>
    /// The array must contain exactly [minimum, maximum]; any other length throws before any value
    /// is validated.
    /// </summary>
    private void SetRange( int[] range, int[] values )
    {
      if( values == null )
      {
        throw new ArgumentNullException( "values" );
      }

      if( values.Length != 2 )
      {
        throw new ArgumentException( "The specified range must contain a minimum and maximum value.", "values" );
      }

      this.SetRange( range, values[ 0 ], values[ 1 ] );
    }

    /// <summary>
    /// All checks run before the write, so a rejected call leaves the previous range intact; for
    /// example (5, 3) throws and the old range stays.
    /// </summary>
    private void SetRange( int[] range, int minimum, int maximum )
    {
      if( minimum < 0 )
      {
        throw new ArgumentException( "The value must be greater than or equal to zero.", "minimum" );
      }

      if( maximum < 0 )
      {
        throw new ArgumentException( "The value must be greater than or equal to zero.", "maximum" );
      }

      if( minimum > maximum )
      {
        throw new ArgumentOutOfRangeException( "minimum", "minimum must be less than or equal to maximum." );
      }

      range[ 0 ] = minimum;
      range[ 1 ] = maximum;
    }

    #region Private Fields

    private int m_size;
    private int m_capacity;
    private ICollection<BufferRequestInfo> m_readOnlyRequestsHistory;
    private ICollection<BufferRequestInfo> m_requestsHistoryContent;
    private double m_centerOfGravity;
    private double m_centerOfGravityThreshold;
    private int m_requestsHistoryLength;
    /// <summary>
    /// Each range is a two-element [minimum, maximum] array, filled by Reset through SetRange.
    /// </summary>
    private int[] m_capacityRange = new int[2];
    private int[] m_activePreFetchingSizeRange = new int[2];
    private int[] m_passivePreFetchingSizeRange = new int[2];

    #endregion

    #region ReadOnlyCollectionWrapper Private Class

    [System.Diagnostics.DebuggerDisplay( "Count = {Count}" )]
    private class ReadOnlyCollectionWrapper<T> : ICollection<T>
    {
      /// <summary>
      /// A pass-through view: reads go to the wrapped collection, and mutations throw
      /// NotSupportedException.
      /// </summary>
      internal ReadOnlyCollectionWrapper( ICollection<T> collection )
      {
        if( collection == null )
        {
          throw new ArgumentNullException( "collection" );
        }

        m_collection = collection;
      }

      public int Count
      {
        get
        {
          return m_collection.Count;
        }
      }

      /// <summary>
      /// Implemented explicitly, so IsReadOnly and the mutating methods are reachable only through
      /// the ICollection&lt;T&gt; interface.
      /// </summary>
      bool ICollection<T>.IsReadOnly
      {
        get
        {
          return true;
        }
      }

      void ICollection<T>.Add( T item )
      {
        throw new NotSupportedException();
      }

      void ICollection<T>.Clear()
      {
        throw new NotSupportedException();
      }

      public bool Contains( T item )
      {
        return m_collection.Contains( item );
      }

      public void CopyTo( T[] array, int arrayIndex )
      {
        m_collection.CopyTo( array, arrayIndex );
      }

      bool ICollection<T>.Remove( T item )
      {
        throw new NotSupportedException();
      }

      public System.Collections.Generic.IEnumerator<T> GetEnumerator()
      {
        return m_collection.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }

      #region Private Fields

      private ICollection<T> m_collection;

      #endregion
    }

    #endregion
  }
}
