/*
 * Answers a peek by running it as a jump move-and-fetch on the cache. The skip count becomes the
 * move count and the peek count becomes the fetch count. The returned PeekResult echoes the
 * request's values next to the cache's outputs.
 */
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal abstract class PeekableCacheEnumerator : CacheEnumerator, IPeekableEnumerator<DataPath>
  {
    #region Constructors & Destructor

    protected PeekableCacheEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IContextualCompareHelper compareHelper, IContextualItemHelper itemHelper, int cacheSize )
      : base( childEnumerator, compareHelper, itemHelper, cacheSize )
    {
    }

    #endregion Constructors & Destructor

    #region IPeekableEnumerator<DataPath> Members

    public PeekResult<DataPath> Peek( PeekParameters parameters )
    {
      long actualSkipCount;
      IList<DataPath> peekedResults;
      SourcePosition endPositionObject;
      int? peekedCount;
      bool hasAfterLastItems;
      RelativeOffset endPositionOffset;
      EstimateInt64 totalCount;

      // The cache also fills peekedCount and hasAfterLastItems, but neither is passed into the
      // PeekResult.
      this.CacheJumpMoveAndFetch( parameters.ConvertToJumpMoveAndFetchParameters(), out actualSkipCount, out peekedResults, out endPositionObject, out peekedCount, out hasAfterLastItems, out endPositionOffset, out totalCount );

      return new PeekResult<DataPath>( parameters.SourcePosition, parameters.ApproximateSkip, parameters.ExpectedSkipCount, parameters.ExpectedPeekCount, actualSkipCount, peekedResults, endPositionObject, endPositionOffset, totalCount );
    }

    #endregion
  }
}
