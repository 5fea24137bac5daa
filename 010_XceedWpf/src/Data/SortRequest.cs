/*
 * Holds a non-empty sort order built from SortDescription values, exposes it read-only, and gives
 * the debugger a one-line summary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Xceed.Wpf.Data
{
  [ DebuggerDisplay( "OrderBy = {DebuggingSortOrder}" ) ]
  public sealed class SortRequest
  {
    private List<SortDescription> m_sortDescriptions = new List<SortDescription>();
    private IList<SortDescription> m_readOnlySortDescriptions;

    internal SortRequest( IEnumerable<SortDescription> sortOrder )
    {
      if( sortOrder == null )
        throw new ArgumentNullException( "sortOrder" );

      if( !sortOrder.Any() )
        throw new ArgumentException( "At least one SortDescription must be specified.", "sortOrder" );

      // Distinct drops repeats that have the same property and direction; the same property with
      // opposite directions is kept twice.
      m_sortDescriptions.AddRange( sortOrder.Distinct() );
      // Callers get a read-only view over the private list, so the sort order cannot be changed
      // after construction.
      m_readOnlySortDescriptions = new System.Collections.ObjectModel.ReadOnlyCollection<SortDescription>( m_sortDescriptions );
    }

    public IList<SortDescription> SortDescriptions
    {
      get
      {
        return m_readOnlySortDescriptions;
      }
    }

    /// <summary>
    /// Feeds DebuggerDisplay: Name ascending followed by Age descending is shown as {Name} asc,
    /// {Age} desc.
    /// </summary>
    private string DebuggingSortOrder
    {
      get
      {
        var all = new StringBuilder();

        var first = true;

        foreach( var sortDescription in m_sortDescriptions )
        {
          if( !first )
            all.Append( ", " );
          else
            first = false;

          all.Append( "{" );
          all.Append( sortDescription.PropertyName );
          all.Append( "}" );

          if( sortDescription.Direction == ListSortDirection.Ascending )
            all.Append( " asc" );
          else
            all.Append( " desc" );
        }

        return all.ToString();
      }
    }
  }
}
