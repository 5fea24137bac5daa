/*
 * Supplies the current data-source context to the group cache logic of GroupCacheEnumeratorBase by
 * asking an injected context helper.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupCacheEnumerator : GroupCacheEnumeratorBase
  {
    private readonly IContextHelper m_contextHelper;

    internal GroupCacheEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IContextualCompareHelper compareHelper, IContextualItemHelper itemHelper, IContextualGroupHelper groupHelper, IContextHelper contextHelper, int cacheSize )
      : base( childEnumerator, compareHelper, itemHelper, groupHelper, cacheSize )
    {
      // A null helper is rejected here, so GetCurrentContext always has one to call.
      if( contextHelper == null )
        throw new ArgumentNullException( "contextHelper" );

      m_contextHelper = contextHelper;
    }

    protected override DataSourceContext GetCurrentContext()
    {
      return m_contextHelper.GetContext();
    }
  }
}
