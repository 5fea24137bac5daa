/*
 * Holds the inputs of one jump-move-and-fetch call as a read-only value. All four constructors end
 * in the five-argument one, which rejects a null source position, and each CreateWithNew method
 * copies every field but the one it replaces. Changing a value therefore always produces a new
 * struct, and the original is left as it was.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Immutable parameters for a jump-move-and-fetch: jump to a source position, move by a signed
  /// count, then fetch a signed count of items.
  /// </summary>
  [DebuggerDisplay( "ExpMove={ExpectedMoveCount}, ExpFetch={ExpectedFetchCount}, SourcePos={SourcePosition}" )]
  internal struct JumpMoveAndFetchParameters
  {
    private readonly SourcePosition m_sourcePosition;
    private readonly long m_expectedMoveCount;
    private readonly int m_expectedFetchCount;
    /// <summary>
    /// False unless the caller passes it; the three- and four-argument constructors without the
    /// flag set it to false.
    /// </summary>
    private readonly bool m_approximateMove;
    /// <summary>
    /// Holds default(DataSourceContext) when a constructor without a context is used, and
    /// CreateWithNewContext can replace it later.
    /// </summary>
    private readonly DataSourceContext m_context;

    internal JumpMoveAndFetchParameters( SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount )
      : this( sourcePosition, expectedMoveCount, expectedFetchCount, false, default( DataSourceContext ) )
    {
    }

    internal JumpMoveAndFetchParameters( SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount, bool approximateMove )
      : this( sourcePosition, expectedMoveCount, expectedFetchCount, approximateMove, default( DataSourceContext ) )
    {
    }

    internal JumpMoveAndFetchParameters( SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount, DataSourceContext context )
      : this( sourcePosition, expectedMoveCount, expectedFetchCount, false, context )
    {
    }

    internal JumpMoveAndFetchParameters( SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount, bool approximateMove, DataSourceContext context )
    {
      // Only constructor calls are checked; a default(JumpMoveAndFetchParameters) value skips
      // constructors, so SourcePosition is null there.
      if( sourcePosition == null )
        throw new ArgumentNullException( "sourcePosition" );

      m_sourcePosition = sourcePosition;
      m_expectedMoveCount = expectedMoveCount;
      m_expectedFetchCount = expectedFetchCount;
      m_approximateMove = approximateMove;
      m_context = context;
    }

    internal SourcePosition SourcePosition
    {
      get
      {
        return m_sourcePosition;
      }
    }

    internal long ExpectedMoveCount
    {
      get
      {
        return m_expectedMoveCount;
      }
    }

    internal int ExpectedFetchCount
    {
      get
      {
        return m_expectedFetchCount;
      }
    }

    internal bool ApproximateMove
    {
      get
      {
        return m_approximateMove;
      }
    }

    internal DataSourceContext Context
    {
      get
      {
        return m_context;
      }
    }

    /// <summary>
    /// Goes through the checking constructor, so passing null throws ArgumentNullException here as
    /// well.
    /// </summary>
    internal JumpMoveAndFetchParameters CreateWithNewSourcePosition( SourcePosition sourcePosition )
    {
      return new JumpMoveAndFetchParameters( sourcePosition, m_expectedMoveCount, m_expectedFetchCount, m_approximateMove, m_context );
    }

    internal JumpMoveAndFetchParameters CreateWithNewMoveCount( long expectedMoveCount )
    {
      // Example: on (pos, move 2, fetch 10, approximate, ctx), CreateWithNewMoveCount(5) gives
      // (pos, 5, 10, approximate, ctx).
      return new JumpMoveAndFetchParameters( m_sourcePosition, expectedMoveCount, m_expectedFetchCount, m_approximateMove, m_context );
    }

    internal JumpMoveAndFetchParameters CreateWithNewFetchCount( int expectedFetchCount )
    {
      return new JumpMoveAndFetchParameters( m_sourcePosition, m_expectedMoveCount, expectedFetchCount, m_approximateMove, m_context );
    }

    internal JumpMoveAndFetchParameters CreateWithNewContext( DataSourceContext context )
    {
      return new JumpMoveAndFetchParameters( m_sourcePosition, m_expectedMoveCount, m_expectedFetchCount, m_approximateMove, context );
    }
  }
}
