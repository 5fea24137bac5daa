/*
 * Tracks a single jump-move-and-fetch request and its outcome. The request side (source position,
 * move count, fetch count, approximation flag, context) lives in one JumpMoveAndFetchParameters
 * object. Each request setter replaces that object with the one returned by the matching
 * CreateWithNew call, so GetParameters reflects whatever combination was set last. The public
 * fields collect the outcome: actual move, fetched items, success flag, end position and offset,
 * and total count. The debugger display string joins both sides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "{DebuggerDisplayString}" )]
  internal sealed class ReactiveOperationInfo<T>
  {
    /// <summary>
    /// Stays null until a move count is reported, so null means no move result yet rather than a
    /// move of zero.
    /// </summary>
    internal long? ActualMoveCount;
    internal ICollection<T> FetchedItems;
    /// <summary>
    /// Starts as true in the constructor, so the operation counts as successful until something
    /// sets it to false.
    /// </summary>
    internal bool Result;
    internal SourcePosition EndPosition;
    internal RelativeOffset EndPositionOffset;
    internal EstimateInt64 TotalCount;

    /// <summary>
    /// This is the only storage for the request values; the properties below read from it and
    /// replace it, and nothing is copied into fields.
    /// </summary>
    private JumpMoveAndFetchParameters m_parameters;

    internal ReactiveOperationInfo( SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount, bool approximateMove, DataSourceContext context )
    {
      // Only the context is checked here; the other arguments pass unchecked into the parameters
      // object.
      if( context == null )
        throw new ArgumentNullException( "context" );

      m_parameters = new JumpMoveAndFetchParameters( sourcePosition, expectedMoveCount, expectedFetchCount, approximateMove, context );

      this.ActualMoveCount = null;
      this.FetchedItems = null;
      this.Result = true;
    }

    internal SourcePosition SourcePosition
    {
      get
      {
        return m_parameters.SourcePosition;
      }
      set
      {
        // Every setter follows this pattern: it swaps in a new parameters object instead of
        // mutating the old one, so any reference obtained earlier from GetParameters keeps the
        // previous values.
        m_parameters = m_parameters.CreateWithNewSourcePosition( value );
      }
    }

    internal long ExpectedMoveCount
    {
      get
      {
        return m_parameters.ExpectedMoveCount;
      }
      set
      {
        m_parameters = m_parameters.CreateWithNewMoveCount( value );
      }
    }

    internal int ExpectedFetchCount
    {
      get
      {
        return m_parameters.ExpectedFetchCount;
      }
      set
      {
        m_parameters = m_parameters.CreateWithNewFetchCount( value );
      }
    }

    internal bool ApproximateMove
    {
      get
      {
        return m_parameters.ApproximateMove;
      }
      set
      {
        m_parameters = m_parameters.CreateWithNewApproximateMoving( value );
      }
    }

    internal DataSourceContext Context
    {
      get
      {
        return m_parameters.Context;
      }
    }

    private string DebuggerDisplayString
    {
      get
      {
        // Shows the approximation flag as a word, inserted right after the move count through
        // placeholder {5}.
        string approximate = (this.ApproximateMove) ? "approximative" : "precise";
        string fetchedItems;

        if( this.FetchedItems != null )
        {
          StringBuilder list = new StringBuilder();

          foreach( T item in FetchedItems )
          {
            if( list.Length > 0 )
              list.Append( "," );

            var dataPath = item as DataPath;

            // Each fetched item is shown by the text of its LastChild, separated by commas.
            list.Append( dataPath.LastChild.ToString() );
          }

          fetchedItems = list.ToString();
        }
        else
        {
          fetchedItems = "null";
        }

        // The source text is padded to 70 characters so that the remaining columns line up across
        // operations in a debugger list.
        return string.Format( "Operation: Source={0}, Move={1} {5}, Fetch={2}, EndPosition={3}, FetchedItems=({4})",
          this.SourcePosition.ToString().PadRight( 70 ), this.ExpectedMoveCount, this.ExpectedFetchCount, this.EndPosition, fetchedItems, approximate );
      }
    }

    internal JumpMoveAndFetchParameters GetParameters()
    {
      return m_parameters;
    }
  }
}
