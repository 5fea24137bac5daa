/*
 * Wraps a group headers/footers selector so that each call on it goes through InvokeFunc on a
 * DispatcherSynchronizationContext built from the given dispatcher. The constructor rejects a null
 * selector or dispatcher. Each interface member then passes the wrapped selector's method of the
 * same name to InvokeFunc and returns what InvokeFunc returns. UnsafeSelector hands out the
 * wrapped selector itself, so calls made on that reference skip the context.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Xceed.Wpf.Data
{
  internal sealed class SafeGroupHeadersFootersSelector : IGroupHeadersFootersSelector
  {
    // Members

    private IGroupHeadersFootersSelector m_selector;
    /// <summary>
    /// Created once per wrapper and shared by all six forwarding members.
    /// </summary>
    private DispatcherSynchronizationContext m_synchronizationContext;

    // Constructor

    internal SafeGroupHeadersFootersSelector( IGroupHeadersFootersSelector selector, Dispatcher dispatcher )
    {
      if( selector == null )
        throw new ArgumentNullException( "selector" );

      if( dispatcher == null )
        throw new ArgumentNullException( "dispatcher" );

      m_selector = selector;
      m_synchronizationContext = new DispatcherSynchronizationContext( dispatcher );
    }

    // Properties

    internal IGroupHeadersFootersSelector UnsafeSelector
    {
      get
      {
        // Callers using this reference call the selector directly, not through the synchronization
        // context.
        return m_selector;
      }
    }

    // Methods

    bool IGroupHeadersFootersSelector.HasHeaders( DataPath dataPath )
    {
      return m_synchronizationContext.InvokeFunc( m_selector.HasHeaders, dataPath );
    }

    bool IGroupHeadersFootersSelector.HasFooters( DataPath dataPath )
    {
      return m_synchronizationContext.InvokeFunc( m_selector.HasFooters, dataPath );
    }

    IEnumerable<object> IGroupHeadersFootersSelector.GetHeaders( DataPath dataPath )
    {
      return m_synchronizationContext.InvokeFunc( m_selector.GetHeaders, dataPath );
    }

    IEnumerable<object> IGroupHeadersFootersSelector.GetFooters( DataPath dataPath )
    {
      return m_synchronizationContext.InvokeFunc( m_selector.GetFooters, dataPath );
    }

    IEnumerable<DataPath> IGroupHeadersFootersSelector.GetExceptionHeaders()
    {
      return m_synchronizationContext.InvokeFunc( m_selector.GetExceptionHeaders );
    }

    IEnumerable<DataPath> IGroupHeadersFootersSelector.GetExceptionFooters()
    {
      return m_synchronizationContext.InvokeFunc( m_selector.GetExceptionFooters );
    }
  }
}
