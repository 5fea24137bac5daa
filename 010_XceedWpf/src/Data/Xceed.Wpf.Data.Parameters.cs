/*
 * Immutable arguments for a peek: a source position, how many items to skip and to peek, whether
 * the skip may be approximate, and a data source context. The shorter constructors chain to the
 * full one, with approximateSkip false and a default context.
 */
using System;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "ExpSkip={ExpectedSkipCount}, ExpPeek={ExpectedPeekCount}, SourcePos={SourcePosition}" )]
  internal struct PeekParameters
  {
    #region Private Members

    private readonly SourcePosition m_sourcePosition;
    /// <summary>
    /// Signed. ConvertToJumpMoveAndFetchParameters passes the skip count on as the move count and
    /// the peek count as the fetch count.
    /// </summary>
    private readonly long m_expectedSkipCount;
    private readonly int m_expectedPeekCount;
    private readonly bool m_approximateSkip;
    private readonly DataSourceContext m_context;

    #endregion Private Members

    #region Constructors

    internal PeekParameters( SourcePosition sourcePosition, long expectedSkipCount, int expectedPeekCount )
      : this( sourcePosition, expectedSkipCount, expectedPeekCount, default( DataSourceContext ) )
    {
    }

    internal PeekParameters( SourcePosition sourcePosition, long expectedSkipCount, int expectedPeekCount, bool approximateSkip )
      : this( sourcePosition, expectedSkipCount, expectedPeekCount, approximateSkip, default( DataSourceContext ) )
    {
    }

    internal PeekParameters( SourcePosition sourcePosition, long expectedSkipCount, int expectedPeekCount, DataSourceContext context )
      : this( sourcePosition, expectedSkipCount, expectedPeekCount, false, context )
    {
    }

    /// <summary>
    /// Only sourcePosition is validated; both counts are stored as given, of either sign. A
    /// default(PeekParameters) bypasses this constructor and has a null SourcePosition.
    /// </summary>
    internal PeekParameters( SourcePosition sourcePosition, long expectedSkipCount, int expectedPeekCount, bool approximateSkip, DataSourceContext context )
    {
      if( sourcePosition == null )
        throw new ArgumentNullException( "sourcePosition" );

      m_sourcePosition = sourcePosition;
      m_expectedSkipCount = expectedSkipCount;
      m_expectedPeekCount = expectedPeekCount;
      m_approximateSkip = approximateSkip;
      m_context = context;
    }

    #endregion Constructors

    #region Internal Properties

    internal SourcePosition SourcePosition
    {
      get
      {
        return m_sourcePosition;
      }
    }

    internal long ExpectedSkipCount
    {
      get
      {
        return m_expectedSkipCount;
      }
    }

    internal int ExpectedPeekCount
    {
      get
      {
        return m_expectedPeekCount;
      }
    }

    internal bool ApproximateSkip
    {
      get
      {
        return m_approximateSkip;
      }
    }

    internal DataSourceContext Context
    {
      get
      {
        return m_context;
      }
    }

    #endregion Internal Properties
  }
}
