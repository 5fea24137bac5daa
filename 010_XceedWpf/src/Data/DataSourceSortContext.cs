/*
 * Holds a fixed snapshot of sort descriptions, compared by value. Each constructor with arguments
 * first runs the parameterless one to wrap the backing list in a read-only view, then copies the
 * descriptions in order. Clone goes through the copy constructor, so the clone has its own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceSortContext
  {
    // Read-only data
    private readonly ReadOnlyObservableCollection<SortDescription> m_readOnlySortDescriptions;
    private readonly ObservableCollection<SortDescription> m_sortDescriptions = new ObservableCollection<SortDescription>();

    internal DataSourceSortContext( SortingHandler handler )
      : this( handler.SortDescriptions )
    {
    }


    // Sorting info
    private DataSourceSortContext()
    {
      // internal read-only
      m_readOnlySortDescriptions = new ReadOnlyObservableCollection<SortDescription>( m_sortDescriptions );
    }

    private DataSourceSortContext( DataSourceSortContext copy )
      : this( copy.SortDescriptions )
    {
    }

    private DataSourceSortContext( IEnumerable<SortDescription> sortDescriptions )
      : this()
    {
      foreach( var sortDescription in sortDescriptions )
      {
        m_sortDescriptions.Add( sortDescription );
      }
    }

    /// <summary>
    /// Read-only view; modifying it through IList throws NotSupportedException.
    /// </summary>
    internal IList<SortDescription> SortDescriptions
    {
      get
      {
        return this.m_readOnlySortDescriptions;
      }
    }

    /// <summary>
    /// Only the count is hashed, so contexts with the same number of descriptions collide, and
    /// Equals then compares the sequences.
    /// </summary>
    public override int GetHashCode()
    {
      return SortDescriptions.Count;
    }

    public override bool Equals( object obj )
    {
      if( obj == this )
        return true;
      DataSourceSortContext o = obj as DataSourceSortContext;
      if( o == null )
        return false;
      if( o.GetHashCode() != this.GetHashCode() )
        return false;

      // Order matters: [A asc, B asc] does not equal [B asc, A asc].
      return o.SortDescriptions.SequenceEqual( this.SortDescriptions );
    }

    internal DataSourceSortContext Clone()
    {
      return new DataSourceSortContext( this );
    }

  }
}
