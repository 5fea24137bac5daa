/*
 * Bundles the grouping, sorting and filtering handlers with the primary sort keys so that the
 * helper chain can hand them out as one DataSourceContext. The constructor rejects a null for any
 * of them, and GetContext builds a fresh context from the same four references on every call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal sealed class BufferDataHelper : ContextualGroupParentDataHelper, IContextHelper
  {
    private readonly GroupHandler m_groupHandler;
    private readonly SortingHandler m_sortHandler;
    private readonly FilteringHandler m_filterHandler;
    private readonly IEnumerable<SortDescription> m_primaryKeys;

    internal BufferDataHelper
    (
      IContextualGroupDataHelper childDataHelper,
      GroupHandler groupHandler,
      SortingHandler sortHandler,
      FilteringHandler filterHandler,
      IEnumerable<SortDescription> primaryKeys
    )
      : base( childDataHelper )
    {
      // All four arguments are required, and a null one throws before any field is set.
      if( groupHandler == null )
        throw new ArgumentNullException( "groupHandler" );

      if( sortHandler == null )
        throw new ArgumentNullException( "sortHandler" );

      if( filterHandler == null )
        throw new ArgumentNullException( "filterHandler" );

      if( primaryKeys == null )
        throw new ArgumentNullException( "primaryKeys" );

      m_groupHandler = groupHandler;
      m_sortHandler = sortHandler;
      m_filterHandler = filterHandler;
      m_primaryKeys = primaryKeys;
    }

    #region IContextHelper Members

    public DataSourceContext GetContext()
    {
      // Each call returns a new context, but every context shares the stored handler instances, so
      // later changes to those handlers show through all of them.
      return new DataSourceContext( m_groupHandler, m_sortHandler, m_filterHandler, m_primaryKeys );
    }

    #endregion
  }
}
