using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Xceed.Wpf.Data.Collections;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Result of a peek: where it started, how far it skipped, what it peeked and where it ended. The
  /// constructor fills in whatever the counts can prove and throws DataInternalException when the
  /// pieces contradict each other.
  /// </summary>
  internal sealed class PeekResult<T> : DataEnumeratorResult
  {
    private readonly SourcePosition m_sourcePosition;
    private readonly SourcePosition m_endPosition;
    private readonly long? m_actualSkipCount;
    private readonly bool m_approximateSkip;
    private readonly long m_expectedSkipCount;
    private readonly ImmutableCollection<T> m_peekedItems;
    private readonly int m_expectedPeekCount;
    private RelativeOffset m_endPositionOffset;
    private EstimateInt64 m_totalCount;

    internal PeekResult( // peek success constructor
        SourcePosition sourcePosition
      , bool approximateSkip
      , long expectedSkipCount
      , int expectedPeekCount
      , long? actualSkipCount
      , ICollection<T> peekedItems
      , SourcePosition endPosition
      , RelativeOffset endPositionOffset
      , EstimateInt64 totalCount )
    {
      if( sourcePosition == null )
        throw new ArgumentNullException( "sourcePosition" );

      if( endPosition == null )
        throw new ArgumentNullException( "endPosition" );

      m_sourcePosition = sourcePosition;
      m_endPosition = endPosition;
      m_approximateSkip = approximateSkip;
      m_expectedSkipCount = expectedSkipCount;
      m_expectedPeekCount = expectedPeekCount;
      m_actualSkipCount = actualSkipCount;

      m_endPositionOffset = endPositionOffset;
      m_totalCount = totalCount;

      if( peekedItems != null )
      {
        // The caller's collection is wrapped as immutable so the peeked items cannot change after
        // the result has been checked.
        m_peekedItems = peekedItems.AsImmutable();
      }
      else
      {
        m_peekedItems = null;
      }

      // Coerce must run before Validate, because it can fill in the total count and the end offset
      // that Validate then checks.
      Coerce();
      Validate();
    }

    internal SourcePosition SourcePosition
    {
      get
      {
        return m_sourcePosition;
      }
    }

    internal SourcePosition EndPositionObject
    {
      get
      {
        return m_endPosition;
      }
    }

    internal long? ActualSkipCount
    {
      get
      {
        return m_actualSkipCount;
      }
    }

    internal bool ApproximateSkip
    {
      get
      {
        return m_approximateSkip;
      }
    }

    internal long ExpectedSkipCount
    {
      get
      {
        return m_expectedSkipCount;
      }
    }

    internal ICollection<T> PeekedItems
    {
      get
      {
        return m_peekedItems;
      }
    }

    internal int ExpectedPeekCount
    {
      get
      {
        return m_expectedPeekCount;
      }
    }

    /// <summary>
    /// True only for a full peek. A negative ExpectedPeekCount means a backward peek, so its
    /// absolute value is compared, and a partial peek counts as false.
    /// </summary>
    internal bool Result
    {
      get
      {
        return ( m_peekedItems != null ) && ( m_peekedItems.Count == Math.Abs( this.ExpectedPeekCount ) );
      }
    }

    internal RelativeOffset EndPositionOffset
    {
      get
      {
        return m_endPositionOffset;
      }
    }

    internal EstimateInt64 TotalCount
    {
      get
      {
        return m_totalCount;
      }
    }

    /// <summary>
    /// The end position equals the source position and the skip count is null, so Coerce derives
    /// nothing from a failed peek.
    /// </summary>
    internal static PeekResult<T> Failure( PeekParameters parameters )
    {
      // if nothing was peeked (failure), then the enumerator stays where it was before the peek.
      return new PeekResult<T>( parameters.SourcePosition, parameters.ApproximateSkip, parameters.ExpectedSkipCount, parameters.ExpectedPeekCount, null,
                  null, parameters.SourcePosition, null, null );
    }

    private void Validate()
    {
      // 1st chance validation.

      // The actual skip count provides a lower bound for the displacement.
      // If you know you can't move by this amount, you should fail right away.
      // If you can move of this amount, then you can continue.
      if( m_peekedItems != null )
      {
        // If successful, the actual move must always be the same as the exptected.

        if( m_actualSkipCount != m_expectedSkipCount )
        {
          throw new DataInternalException();
        }
      }

      // Precise offsets and precise totals can never be negative. Estimates are allowed to be
      // wrong, so they are not checked.
      if( ( ( m_endPositionOffset != null ) && ( ! m_endPositionOffset.IsEstimate ) && ( m_endPositionOffset.Value < 0 ) )
        || ( ( m_totalCount != null ) && ( ! m_totalCount.IsEstimate ) && ( m_totalCount.Value < 0 ) ) )
      {
        throw new DataInternalException();
      }

      if( ( m_totalCount != null ) && ( !m_totalCount.IsEstimate ) )
      {
        // Validate the reachability of big numbers.
        long? displacementSpan = this.GetDisplacementSpan();

        if( displacementSpan != null )
        {
          // If the total count is too small to allow either the jump or the peek, it's invalid.
          if( m_totalCount.Value < (displacementSpan - 1) )
          {
            throw new DataInternalException();
          }
        }

        if( ( m_endPositionOffset != null ) && ( !m_endPositionOffset.IsEstimate ) )
        {
          // The end position must fall in the range.
          if( m_endPositionOffset.Value > (m_totalCount.Value + 1) )
          {
            throw new DataInternalException();
          }
        }
      }
    }

    /// <summary>
    /// Derives how far the end lies from the BOF and EOF bounds whenever the skip can prove it.
    /// From that it fills in or checks the total count and the end offset.
    /// </summary>
    private void Coerce()
    {
      // A full peek with no known actual skip gives nothing to derive from.
      if( !m_actualSkipCount.HasValue && Result )
        return;

      // Ending on a bound makes the distance to that bound exactly 0.
      long? beforeFirstCount = ( ( m_endPosition != null ) && m_endPosition.IsBeforeFirst ) ? (long?)0 : null;
      long? afterLastCount = ( ( m_endPosition != null ) && m_endPosition.IsAfterLast ) ? (long?)0 : null;

      // if the actual skip was approximate (ex - moving by offset from after last), then the BOF/EOF
      // will be approximate as well - and probably wrong.

      if( ( !m_approximateSkip )
          && ( m_sourcePosition != null ) && m_sourcePosition.IsOutOfBound // If starting OOB (EOF/BOF is being checked)...
          && ( m_sourcePosition != m_endPosition ) // and moving from that index (EOF/BOF) ... 
          && ( m_actualSkipCount.HasValue ) ) // and the actual skip is available
      {
        //we are either at EOF if starting out of bound, or at BOF.

        // The only case we can get the exact count of item between actual covering the peeked items is when starting OOB.
        // When another position was the starting point, we might jump to the other side of the data (EOF if started at BOF)
        // and peek.

        // Ex: result is [Item 0, Item 1, Item 2, ....., Item 8, Item 9, End of Data]. If starting index=backward and Index=0, 
        // we can peek 10 elements. But the actual position will not allow to calculate for sure that the first Item is at index 0.
        // If we start at BOF (index=0) and peek only 5 items, we can validate the total count precisely, though.

        // Calculate the number of items that have been peeked and moved past.
        // The actual skip count tell us how we moved, and adding the peeked items tell us the remaining number of items from that move point.
        long itemsPeeked = 0;

        if( ( m_peekedItems != null ) && ( m_peekedItems.Count > 0 ) )
        {
          itemsPeeked = m_peekedItems.Count;

          if( ( m_endPosition != null ) && ( ! m_endPosition.IsOutOfBound ) )
          {
            // If we didn't move past the current index, we need to keep 1 item
            // less of the peeked results.
            itemsPeeked--;
          }

          // Gives the peek's sign, so a backward peek subtracts from the skip.
          itemsPeeked = itemsPeeked * DataUtils.GetUnit( m_expectedPeekCount );
        }

        // Example: starting from BOF, skipping 3 and peeking 4 forward to land on an item gives 3
        // + 3 = 6 items to BOF.
        long calculatedItemCount = Math.Abs( m_actualSkipCount.Value + itemsPeeked );

        // Add the out-of-bound-index to the item count to know the total count.
        if( m_sourcePosition.IsBeforeFirst )
        {
          beforeFirstCount = calculatedItemCount;
        }
        else if( m_sourcePosition.IsAfterLast )
        {
          afterLastCount = calculatedItemCount;
        }
      }

      if( beforeFirstCount.HasValue && afterLastCount.HasValue )
      {
        // BOF and EOF each count the end item once, so one is subtracted. Example: 6 from BOF and
        // 5 from EOF gives 10.
        long knownTotalCount = ( beforeFirstCount.Value + afterLastCount.Value ) - 1;

        if( ( m_totalCount != null ) && ( !m_totalCount.IsEstimate ) )
        {
          if( m_totalCount != knownTotalCount )
          {
            throw new DataInternalException();
          }
          // No change needed
        }
        else
        {
          m_totalCount = knownTotalCount;
        }
      }

      // Now that we know the total items in the result.
      if( ( beforeFirstCount != null ) || ( afterLastCount != null ) )
      {
        if( ( m_endPositionOffset != null ) && ( !m_endPositionOffset.IsEstimate ) )
        {
          // If you have a precise [end position offset], the it has to match the already known end position offset. 
          if( ( m_endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
              && ( beforeFirstCount != null ) ) // If the end position is known relatively to BOF (for sure)...
          {
            if( m_endPositionOffset.Value != beforeFirstCount.Value )
              throw new DataInternalException();
          }
          else if( ( m_endPositionOffset.ReferencePosition == ReferencePoint.AfterLast )
              && ( afterLastCount != null ) ) // If the end position is known relatively to EOF (for sure)...
          {
            if( m_endPositionOffset.Value != afterLastCount.Value )
              throw new DataInternalException();
          }
          else if( ( m_totalCount != null ) && ( !m_totalCount.IsEstimate ) )
          {
            // if none of the known cases above apply, compare with totalCount.
            long oppositeCount = ( m_endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
                ? afterLastCount.Value : // from the start, it's after the total.
                beforeFirstCount.Value; // from the end, it's before the total.

            // Example: a total of 10, counted 5 from EOF, puts the item at offset 6 from BOF.
            if( m_endPositionOffset.Value != ( ( m_totalCount.Value - oppositeCount ) + 1 ) )
            {
              throw new DataInternalException();
            }
          }
        }
        else
        {
          // set value if it wasn't there or was only an estimate.
          if( beforeFirstCount.HasValue ) // If the end position is known relatively to BOF (for sure)...
          {
            m_endPositionOffset = new RelativeOffset( beforeFirstCount.Value, ReferencePoint.BeforeFirst );
          }
          else
          {
            m_endPositionOffset = new RelativeOffset( afterLastCount.Value, ReferencePoint.AfterLast );
          }
        }
      }
    }

    /// <summary>
    /// Minimum span of items that the move and the peek must cover. It returns null when neither
    /// the peek nor the skip count is known.
    /// </summary>
    private long? GetDisplacementSpan()
    {
      long? displacementSpan = null;

      if( m_peekedItems != null )
      {
        displacementSpan = Math.Abs( m_expectedSkipCount );

        int itemCount = m_peekedItems.Count;

        // The beginning of the peeked item count is the reachable count plus the count of peeked items - 1.
        // The end of the peeked item is always +1.

        // Ex: [item 0, item 1, item 2, item 3] Peek of 4 result in     ^                 ^ ... 1 unreachable, reachable=3, peeked=4 => 3+4-1 = 6
        //     [item 0, item 1, item 2, item 3] Peek of 4 result in     ^                     ^ ... 1 unreachable, reachable=4, peeked=3 => 6 (!= 4+3)
        //     [item 0, item 1, item 2, item 3] Peek of 4 result in     ^           ^ ... 1 unreachable, reachable=3, peeked=1 => 3 + max(1,3)
        if( itemCount > 0 )
        {
          // If the peek direction was forward, then the last i-th displaced item position could have been overriden -
          // so we need to correct the displacement span to match the i-th last - 1.
          if( DataUtils.GetUnit( m_expectedSkipCount ) == DataUtils.GetUnit( m_expectedPeekCount ) )
          {
            // Both are the same direction - peeking will get to the skipped item in which case we have to remove the last item from the count.
            displacementSpan = displacementSpan + ( itemCount - 1 );
          }
          else
          {
            // A peek in the opposite direction walks back over skipped items, so the span is the
            // longer of the two.
            displacementSpan = Math.Max( displacementSpan.Value, itemCount );
          }
        }
      }
      else if( m_actualSkipCount != null )
      {
        // On failure only the actual skip count is known to have been reached.
        displacementSpan = Math.Abs( m_actualSkipCount.Value );
      }

      return displacementSpan;
    }
  }
}
