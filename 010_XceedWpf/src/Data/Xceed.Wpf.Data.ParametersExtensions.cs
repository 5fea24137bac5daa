/*
 * Copy-with helpers for the parameter types. Each CreateWith method returns source itself when the
 * new value already matches; otherwise it builds a new instance that changes only that value. A
 * final helper converts peek parameters into move-and-fetch parameters.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal static class ParametersExtensions
  {
    internal static JumpMoveAndFetchParameters CreateWithNewSourcePosition( this JumpMoveAndFetchParameters source, SourcePosition sourcePosition )
    {
      // Positions are compared by reference, so an equal but distinct position object still
      // produces a new instance.
      if( ReferenceEquals( source.SourcePosition, sourcePosition ) )
        return source;

      return new JumpMoveAndFetchParameters( sourcePosition, source.ExpectedMoveCount, source.ExpectedFetchCount,
        source.ApproximateMove, source.Context );
    }

    internal static JumpMoveAndFetchParameters CreateWithNewMoveCount( this JumpMoveAndFetchParameters source, Int64 expectedMoveCount )
    {
      // Counts and the approximate flag are compared by value.
      if( source.ExpectedMoveCount == expectedMoveCount )
        return source;

      return new JumpMoveAndFetchParameters( source.SourcePosition, expectedMoveCount, source.ExpectedFetchCount,
        source.ApproximateMove, source.Context );
    }

    internal static JumpMoveAndFetchParameters CreateWithNewFetchCount( this JumpMoveAndFetchParameters source, Int32 expectedFetchCount )
    {
      if( source.ExpectedFetchCount == expectedFetchCount )
        return source;

      return new JumpMoveAndFetchParameters( source.SourcePosition, source.ExpectedMoveCount, expectedFetchCount,
        source.ApproximateMove, source.Context );
    }

    internal static JumpMoveAndFetchParameters CreateWithNewApproximateMoving( this JumpMoveAndFetchParameters source, bool approximateMove )
    {
      if( source.ApproximateMove == approximateMove )
        return source;

      return new JumpMoveAndFetchParameters( source.SourcePosition, source.ExpectedMoveCount, source.ExpectedFetchCount,
        approximateMove, source.Context );
    }

    internal static JumpMoveAndFetchParameters CreateWithNewContext( this JumpMoveAndFetchParameters source, DataSourceContext context )
    {
      // Contexts are compared by reference, as positions are.
      if( ReferenceEquals( source.Context, context ) )
        return source;

      return new JumpMoveAndFetchParameters( source.SourcePosition, source.ExpectedMoveCount, source.ExpectedFetchCount,
        source.ApproximateMove, context );
    }

    internal static PeekParameters CreateWithNewContext( this PeekParameters source, DataSourceContext context )
    {
      if( ReferenceEquals( source.Context, context ) )
        return source;

      return new PeekParameters( source.SourcePosition, source.ExpectedSkipCount, source.ExpectedPeekCount,
        source.ApproximateSkip, context );
    }

    /// <summary>
    /// Maps the skip count to the move count, the peek count to the fetch count, and approximate
    /// skip to approximate move. PeekableCacheEnumerator uses this to serve peeks through its
    /// move-and-fetch cache.
    /// </summary>
    internal static JumpMoveAndFetchParameters ConvertToJumpMoveAndFetchParameters( this PeekParameters source )
    {
      return new JumpMoveAndFetchParameters( source.SourcePosition, source.ExpectedSkipCount, source.ExpectedPeekCount,
        source.ApproximateSkip, source.Context );
    }
  }
}
