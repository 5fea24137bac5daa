/*
 * Derives positional facts from move-and-fetch results: the units of the requested move and fetch,
 * how far the fetch and the whole operation moved, the largest fetch that could succeed from the
 * end position, and whether the move and the fetch succeeded. A non-null FetchedObjects collection
 * marks a successful move. A collection holding exactly as many items as requested marks a
 * successful fetch. The displacement helpers build on these rules.
 */
using System;
using System.Collections;

namespace Xceed.Wpf.Data
{
  internal static class ResultsExtensions
  {
    internal static int GetMoveUnit( this MoveAndFetchResult moveResult )
    {
      return DataUtils.GetUnit( moveResult.ExpectedMoveCount );
    }

    internal static int GetFetchUnit( this MoveAndFetchResult fetchResult )
    {
      return DataUtils.GetUnit( fetchResult.ExpectedFetchCount );
    }

    internal static long? GetMoveDisplacement( this MoveAndFetchResult moveResult )
    {
      return moveResult.ActualMoveCount;
    }

    internal static int GetFetchDisplacement( this MoveAndFetchResult moveAndFetchResult )
    {
      return GetFetchDisplacement( moveAndFetchResult.FetchedObjects, moveAndFetchResult.ExpectedFetchCount );
    }

    internal static int GetFetchDisplacement( this GroupFetchResult groupFetchResult, int expectedFetchCount )
    {
      return GetFetchDisplacement( DataUtils.ConvertToNonGeneric<DataPath>( groupFetchResult.FetchedItems ), expectedFetchCount );
    }

    internal static int GetFetchDisplacement( ICollection fetchedObjects, int expectedFetchCount )
    {
      int displacement = 0;

      if( fetchedObjects != null )
      {
        int unit = DataUtils.GetUnit( expectedFetchCount );

        // Each fetched item after the first adds one unit, and a short fetch adds one more for
        // stepping past the last item. With unit u and 5 expected, 5 fetched gives 4u, 3 fetched
        // gives 3u and none fetched gives u; a null collection gives 0.
        displacement = Math.Max( 0, fetchedObjects.Count - 1 ) * unit;

        // A partial fetch moved one step past the last fetched item.
        if( fetchedObjects.Count != Math.Abs( expectedFetchCount ) )
        {
          displacement += unit;
        }
      }

      return displacement;
    }

    internal static EstimateInt64 GetMaximumFetchCount( this JumpMoveAndFetchResult jumpResult )
    {
      if( jumpResult.FetchedObjects == null )
        return null;

      if( jumpResult.ExpectedFetchCount == 0 )
        return null;

      // A short fetch already reached the end of the data, so the number reachable is exactly what
      // was fetched, and it is not an estimate.
      if( jumpResult.FetchedObjects.Count < Math.Abs( jumpResult.ExpectedFetchCount ) )
        return new EstimateInt64( jumpResult.FetchedObjects.Count * jumpResult.GetFetchUnit(), false );

      EstimateInt64 remainingCount = null;

      if( jumpResult.EndPositionOffset != null )
      {
        // The remaining count must be measured from the end the fetch heads toward: AfterLast when
        // the unit is 1, BeforeFirst otherwise.
        ReferencePoint fetchEnd = ( jumpResult.GetFetchUnit() == 1 ) ? ReferencePoint.AfterLast : ReferencePoint.BeforeFirst;

        if( jumpResult.EndPositionOffset.ReferencePosition == fetchEnd )
        {
          remainingCount = jumpResult.EndPositionOffset.Value;
        }
        else if( jumpResult.TotalCount != null )
        {
          // Converts an offset from the other end. With TotalCount 10 and an offset of 4 from
          // BeforeFirst, 10 - 4 + 1 = 7 positions remain toward AfterLast.
          remainingCount = jumpResult.TotalCount - jumpResult.EndPositionOffset.Value;
          remainingCount += 1;
        }

        if( remainingCount == null )
          return null;

        // Continuing that example with 3 expected and a unit of 1, (3 + 6) * 1 = 9 items could be
        // fetched. The estimate flag comes from the remaining count.
        return new EstimateInt64( ( Math.Abs( jumpResult.ExpectedFetchCount ) + ( remainingCount.Value - 1 ) ) * jumpResult.GetFetchUnit(), remainingCount.IsEstimate );
      }

      return null;
    }

    internal static EstimateInt64 GetTotalDisplacement( this MoveAndFetchResult moveAndFetchResult )
    {
      long? moveDisplacement = moveAndFetchResult.GetMoveDisplacement();
      int fetchDisplacement = moveAndFetchResult.GetFetchDisplacement();

      // When the actual move is unknown, the expected move count stands in for it and the result
      // is marked as an estimate.
      if( !moveDisplacement.HasValue )
        return new EstimateInt64( moveAndFetchResult.ExpectedMoveCount + fetchDisplacement, true );

      return new EstimateInt64( moveDisplacement.Value + fetchDisplacement, moveAndFetchResult.ApproximateMove );
    }

    internal static JumpMoveAndFetchParameters GetParameters( this JumpMoveAndFetchResult result )
    {
      return new JumpMoveAndFetchParameters( result.SourcePosition, result.ExpectedMoveCount, result.ExpectedFetchCount, result.ApproximateMove );
    }

    internal static bool IsMovingForward( this MoveAndFetchResult fetchResult )
    {
      if( fetchResult.ExpectedMoveCount == 0 )
        throw new InvalidOperationException( "No moves were made with this operation." );

      return fetchResult.ExpectedMoveCount > 0;
    }

    internal static bool IsFetchingForward( this MoveAndFetchResult fetchResult )
    {
      if( fetchResult.ExpectedFetchCount == 0 )
        throw new InvalidOperationException( "No fetches were made with this operation." );

      return fetchResult.ExpectedFetchCount > 0;
    }

    internal static bool IsMoveSuccess( this MoveAndFetchResult moveAndFetchResult )
    {
      return moveAndFetchResult.FetchedObjects != null;
    }

    internal static bool IsFetchSuccess( this MoveAndFetchResult moveAndFetchResult )
    {
      return ( moveAndFetchResult.FetchedObjects != null )
          && ( moveAndFetchResult.FetchedObjects.Count == Math.Abs( moveAndFetchResult.ExpectedFetchCount ) );
    }
  }
}
