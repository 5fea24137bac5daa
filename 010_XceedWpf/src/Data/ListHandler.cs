/*
 * Wraps a synchronous IList as a data source whose item count is read live from the list. If the
 * list also reports collection changes, the handler listens to them and raises ItemCountChanged.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Xceed.Wpf.Data
{
  internal class ListHandler : SourceHandlerBase, ISyncHandler
  {
    public ListHandler( IList data )
      : base()
    {
      if( data == null )
        throw new ArgumentNullException( "data" );

      m_source = data;

      INotifyCollectionChanged notifyCollectionChanged = data as INotifyCollectionChanged;

      if( notifyCollectionChanged != null )
        notifyCollectionChanged.CollectionChanged += new NotifyCollectionChangedEventHandler( this.SourceCollectionChanged );
    }

    public int ItemCount
    {
      get
      {
        return m_source.Count;
      }
    }

    internal IList OriginalList
    {
      get
      {
        return m_source;
      }
    }
    private IList m_source;

    private void SourceCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      // Only actions that can change Count are forwarded; Replace and Move leave the count as it
      // was and raise nothing.
      if( ( e.Action == NotifyCollectionChangedAction.Add )
        || ( e.Action == NotifyCollectionChangedAction.Remove )
        || ( e.Action == NotifyCollectionChangedAction.Reset ) )
      {
        this.RaiseItemCountChanged();
      }
    }
  }
}
