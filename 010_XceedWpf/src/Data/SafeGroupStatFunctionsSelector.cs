/*
 * Wraps a group stat functions selector so that GetStatFunctions goes through InvokeFunc on a
 * DispatcherSynchronizationContext built from the given dispatcher, and returns what InvokeFunc
 * yields. A null selector or dispatcher is rejected at construction. UnsafeSelector exposes the
 * wrapped selector without the context.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal sealed class SafeGroupStatFunctionsSelector : IGroupStatFunctionsSelector
  {
    // Members

    private IGroupStatFunctionsSelector m_selector;
    private DispatcherSynchronizationContext m_synchronizationContext;

    // Constructor

    internal SafeGroupStatFunctionsSelector( IGroupStatFunctionsSelector selector, Dispatcher dispatcher )
    {
      if( selector == null )
        throw new ArgumentNullException( "selector" );

      if( dispatcher == null )
        throw new ArgumentNullException( "dispatcher" );

      m_selector = selector;
      m_synchronizationContext = new DispatcherSynchronizationContext( dispatcher );
    }

    // Properties

    internal IGroupStatFunctionsSelector UnsafeSelector
    {
      get
      {
        // Calls made on this reference bypass the synchronization context.
        return m_selector;
      }
    }

    // methods

    IEnumerable<StatFunction> IGroupStatFunctionsSelector.GetStatFunctions( DataPath groupPath )
    {
      return m_synchronizationContext.InvokeFunc( m_selector.GetStatFunctions, groupPath );
    }
  }
}
