/*
 * Tracks a current position, a data path plus an index, over a data source enumerator wrapper. The
 * position is moved by relative counts or made to jump to a given path, and MoveCompleted is
 * raised with the new index when a move lands. Assigning a different wrapper immediately calls
 * Move(1) on it. The recovery methods EnsurePositionFromSourcePosition,
 * EnsureDataSourceEnumeratorPosition and RefreshCurrentDataPath all go through Move to put the
 * cached path and index back on a real item after the source changed.
 */
using System;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  internal class EnumeratorHelper : DependencyObject
  {
    internal DataSourceEnumeratorWrapper DataEnumerator
    {
      get
      {
        return m_dataSourceEnumerator;
      }
      set
      {
        // Re-initializing only on a real change keeps a reassignment of the same wrapper from
        // moving the position a second time.
        if( m_dataSourceEnumerator != value )
        {
          m_dataSourceEnumerator = value;
          this.Initialize();
        }
      }
    }

    internal DataPath CurrentDataPath
    {
      get
      {
        return m_currentDataPath;
      }
      set
      {
        if( m_currentDataPath != value )
          m_currentDataPath = value;
      }
    }

    internal long CurrentIndex
    {
      get
      {
        return m_currentIndex;
      }
    }

    internal void Initialize()
    {
      this.Move( 1 );
    }

    internal bool JumpMoveAndFetch( DataPath targetPath, long moveCount, int fetchCount )
    {
      if( m_dataSourceEnumerator == null )
        return false;

      System.Collections.Generic.ICollection<DataPath> fetchedDataPaths;
      // The wrapper reports whether a cell was written. Only then are the cached path and index
      // updated and MoveCompleted raised, so a failed jump leaves the previous position as it was.
      bool cellWritten = m_dataSourceEnumerator.JumpMoveAndFetch( targetPath, moveCount, fetchCount, out fetchedDataPaths );

      if( cellWritten )
      {
        m_currentDataPath = fetchedDataPaths.First(); // Contains the resulting data path
        m_currentIndex = m_dataSourceEnumerator.Index;

        this.OnMoveCompleted();
      }

      return cellWritten;
    }

    /// <summary>
    /// Convenience overload that fetches one item; the overload below jumps to the target path
    /// itself with no extra move.
    /// </summary>
    internal bool JumpMoveAndFetch( DataPath targetPath, long moveCount )
    {
      return this.JumpMoveAndFetch( targetPath, moveCount, 1 );
    }

    internal bool JumpMoveAndFetch( DataPath targetPath )
    {
      return this.JumpMoveAndFetch( targetPath, 0 );
    }

    internal bool Move( long moveCount )
    {
      return this.Move( moveCount, false );
    }

    internal bool Move( long moveCount, bool areSkippedItemsLayouted )
    {
      if( m_dataSourceEnumerator == null )
        return false;

      // Index expected if the move goes through; it is compared afterwards to decide whether
      // MoveCompleted fires. Example: from index 2 with moveCount -5 the sum is -3, which is then
      // clamped to -1.
      long originalIndex = m_currentIndex + moveCount;

      // The expected resulting index is never lower than -1.
      originalIndex = ( originalIndex < -1 ) ? -1 : originalIndex;

      // The DataSourceEnumerator needs to know if we want to move at least 1 item, so set it here.
      // In the case where we want to move by moveCount > 1 and that we need to resolve the container properties of intermediate items,
      // the direction needs to be the same as the moveCount value.
      int direction = ( Math.Sign( moveCount ) >= 0 ) ? 1 : -1;

      // When skipped items must be laid out, the full count travels in direction and the wrapper
      // is asked to move one step. For example, moveCount 5 becomes direction 5 and moveCount 1.
      // This path needs the count to fit in an int, hence the range check.
      if( areSkippedItemsLayouted && ( Math.Abs( moveCount ) > 1 ) )
      {
        if( ( moveCount < int.MinValue ) || ( moveCount > int.MaxValue ) )
          throw new ArgumentOutOfRangeException( "moveCount", "moveCount must be greater than or equal to Int32.MinValue and less than or equal to Int32.MaxValue." );

        direction = ( int )moveCount;
        moveCount = Math.Sign( moveCount );
      }

      System.Collections.Generic.ICollection<DataPath> returnCollection;
      bool hasMoved = m_dataSourceEnumerator.MoveAndFetch( moveCount, direction, out returnCollection );

      // The path is refreshed only when the wrapper returns paths, while the index is always read
      // back from the wrapper.
      if( ( returnCollection != null ) && ( returnCollection.Count > 0 ) )
        m_currentDataPath = returnCollection.Last(); // Contains the resulting data path

      m_currentIndex = m_dataSourceEnumerator.Index;

      // MoveCompleted is raised only when the wrapper's index differs from the expected index
      // computed above. For example, Move(0) that leaves index 3 unchanged raises nothing.
      if( m_currentIndex != originalIndex )
        this.OnMoveCompleted();

      return hasMoved;
    }

    internal void InvalidateCurrentDataPath()
    {
      m_currentDataPath = null;
    }

    internal void EnsurePositionFromSourcePosition( SourcePosition sourcePosition )
    {
      // Does nothing on an empty source. A position past the end steps back one item and a
      // position before the start steps forward one; failing either move throws.
      if( m_dataSourceEnumerator.ItemCount == 0 )
        return;

      if( sourcePosition.IsAfterLast )
      {
        if( !this.Move( -1 ) )
        {
          throw new ListBoxInternalException( "Cannot move back." );
        }
      }
      else if( sourcePosition.IsBeforeFirst )
      {
        if( !this.Move( 1 ) )
        {
          throw new ListBoxInternalException( "Cannot move forward." );
        }
      }
    }

    internal void EnsureDataSourceEnumeratorPosition()
    {
      long currentIndex = m_dataSourceEnumerator.Index;

      // An index equal to ItemCount is past the last item, so the position steps back. An index of
      // -1 is before the first item, so the cached state is cleared and the position steps
      // forward. Otherwise Move(0) refetches the current position.
      if( m_dataSourceEnumerator.ItemCount == currentIndex )
      {
        this.Move( -1 );
      }
      else if( currentIndex == -1 )
      {
        m_currentDataPath = null;
        m_currentIndex = -1;
        this.Move( 1 );
      }
      else
      {
        this.Move( 0 );
      }
    }

    internal void RefreshCurrentDataPath()
    {
      // If we have not dataDataPath yet, try to get the next or the previous one.
      if( this.CurrentDataPath != null )
        return;

      // If we could not move in the current direction, try in the opposite one.
      if( ( !this.Move( 1 ) ) && ( !this.Move( -1 ) ) )
      {
        if( m_dataSourceEnumerator.ItemCount != 0 )
          throw new ListBoxInternalException( "Unable to position the DataSourceEnumerator to obtain current in a source where the ItemCount is greater than 0." );
      }
    }

    internal event EventHandler<MoveCompletedEventArgs> MoveCompleted;

    private void OnMoveCompleted()
    {
      if( this.MoveCompleted != null )
        this.MoveCompleted( this, new MoveCompletedEventArgs( m_currentIndex ) );
    }

    private DataPath m_currentDataPath = null;
    /// <summary>
    /// -1 means before the first item, the same floor that Move clamps its expected index to.
    /// </summary>
    private long m_currentIndex = -1;
    private DataSourceEnumeratorWrapper m_dataSourceEnumerator;
  }
}
