/*
 * Carries a sequence of RawDataItem together with two counts, InlineCount and TotalCount, and
 * enumerates the sequence unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Xceed.Wpf.Data
{
  internal class ListDataItemEnumerable : IEnumerable<RawDataItem>
  {
    IEnumerable<RawDataItem> m_dataItems;

    internal ListDataItemEnumerable( IEnumerable<RawDataItem> dataItems, int inlineCount, int totalCount )
    {
      // A null sequence is replaced by an empty one, so enumeration never meets null.
      m_dataItems = ( dataItems != null ) ? dataItems : Enumerable.Empty<RawDataItem>();
      InlineCount = inlineCount;
      TotalCount = totalCount;
    }

    internal int InlineCount { get; private set; }
    internal int TotalCount { get; private set; }

    internal static ListDataItemEnumerable Empty()
    {
      return ListDataItemEnumerable.Empty( 0 );
    }

    /// <summary>
    /// Yields no items while still reporting totalCount, with InlineCount set to zero.
    /// </summary>
    internal static ListDataItemEnumerable Empty( int totalCount )
    {
      var dataItems = Enumerable.Empty<RawDataItem>();
      return new ListDataItemEnumerable( dataItems, 0, totalCount );
    }

    #region IEnumerable<RawDataItem> Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    public IEnumerator<RawDataItem> GetEnumerator()
    {
      return m_dataItems.GetEnumerator();
    }

    #endregion
  }
}
