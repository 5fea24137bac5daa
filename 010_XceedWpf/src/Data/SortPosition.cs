/*
 * Describes a place in sorted data by sort values instead of by an item, together with a
 * StartPosition of Before or After. The values may cover only a leading part of the sort
 * descriptions. Create builds one from a data item by reading the item's value for each property
 * in the context's complete sort order.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class SortPosition : SourcePosition
  {
    private StartPosition m_startingPosition;
    private ReadOnlyCollection<SortDescription> m_sorting;
    private ReadOnlyCollection<object> m_sortValues;

    internal SortPosition( IList<SortDescription> sorting, IList<object> sortValues, StartPosition startingPosition )
    {
      if( sorting == null )
        throw new ArgumentNullException( "sorting" );

      if( sortValues == null )
        throw new ArgumentNullException( "sortValues" );

      // There may be fewer values than sort descriptions, with the values matching the leading
      // descriptions, but never more.
      if( sorting.Count < sortValues.Count )
        throw new InvalidOperationException( "The specified sortValues are not consistent with sorting." );

      // ReadOnlyCollection wraps the given lists without copying them, so later changes to the
      // caller's lists show through here.
      m_sorting = new ReadOnlyCollection<SortDescription>( sorting );
      m_sortValues = new ReadOnlyCollection<object>( sortValues );
      m_startingPosition = startingPosition;
    }

    internal StartPosition StartPosition
    {
      get
      {
        return m_startingPosition;
      }
    }

    /// <summary>
    /// Returns the full sort order, which can be longer than SortValues; callers take only as many
    /// descriptions as there are values.
    /// </summary>
    internal IList<SortDescription> SortingReference
    {
      get
      {
        return m_sorting;
      }
    }

    internal IList<object> SortValues
    {
      get
      {
        return m_sortValues;
      }
    }

    internal static SortPosition Create<T>(
      DataSourceContext context,
      T dataItem,
      StartPosition startPosition,
      IContextualItemHelper<T> dataItemHelper )
      where T : RawDataItem
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( dataItem == null )
        throw new ArgumentNullException( "dataItem" );

      if( dataItemHelper == null )
        throw new ArgumentNullException( "dataItemHelper" );

      // The sort order is materialized once so that the value list built from it lines up with it
      // index for index.
      var sortDescriptions = context.GetCurrentCompleteSortOrder().ToList();

      var sortValues = sortDescriptions
        .Select( sort => dataItemHelper.GetMemberValue(
          context,
          sort.PropertyName,
          dataItem ) ).ToList();

      return new SortPosition( sortDescriptions, sortValues, startPosition );
    }
  }
}
