/*
 * Exposes a sort description collection in which every change raises a SortingChanged source
 * change. The private subclass exists to attach that callback when the collection is created.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal class SortingHandler : HandlerBase
  {
    private class HandlerSortDescriptionCollection : SortDescriptionCollection
    {
      public HandlerSortDescriptionCollection( NotifyCollectionChangedEventHandler collectionChangeCallback )
        : base()
      {
        this.CollectionChanged += collectionChangeCallback;
      }
    }

    public SortingHandler()
      : base()
    {
      m_sortDescriptions = new HandlerSortDescriptionCollection(
        ( sender, args ) => this.OnSortDescriptionsChanged(args)
        );
    }

    /// <summary>
    /// Chains to the default constructor first so the callback is wired, then adds each
    /// description. Those adds raise SortingChanged on the new instance before any outside code can
    /// subscribe.
    /// </summary>
    internal SortingHandler( SortingHandler copy )
      : this()
    {
      foreach( var description in copy.m_sortDescriptions )
      {
        m_sortDescriptions.Add( description );
      }
    }

    public SortDescriptionCollection SortDescriptions
    {
      get
      {
        return m_sortDescriptions;
      }
    }

    protected virtual void OnSortDescriptionsChanged( NotifyCollectionChangedEventArgs e )
    {
      RaiseSourceChanged( new SourceChangedEventArgs( SourceChangedType.SortingChanged ) );
    }

    private SortDescriptionCollection m_sortDescriptions;
  }
}
