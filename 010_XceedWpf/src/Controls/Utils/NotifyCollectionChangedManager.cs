/*
 * Every call to AddListener or RemoveListener goes through one manager instance registered with
 * WeakEventManager under this type, and that instance is created on first use. StartListening and
 * StopListening attach or detach a single handler on a collection, and that handler passes each
 * CollectionChanged event to DeliverEvent.
 */
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Xceed.Wpf.Controls.Utils
{
  /// <summary>
  /// Weak event manager for INotifyCollectionChanged.CollectionChanged: listeners receive the
  /// event through IWeakEventListener, so the collection does not keep them alive.
  /// </summary>
  internal sealed class NotifyCollectionChangedManager : Xceed.Wpf.Utils.WeakEventManager<INotifyCollectionChanged>
  {
    /// <summary>
    /// The constructor is private, so the only instance is the one CurrentManager creates.
    /// </summary>
    private NotifyCollectionChangedManager()
    {
    }

    /// <summary>
    /// Looks up the manager registered for this type and, when there is none, creates one and
    /// registers it, so later calls get the same instance.
    /// </summary>
    private static NotifyCollectionChangedManager CurrentManager
    {
      get
      {
        Type managerType = typeof( NotifyCollectionChangedManager );
        NotifyCollectionChangedManager manager = ( NotifyCollectionChangedManager )WeakEventManager.GetCurrentManager( managerType );

        if( manager == null )
        {
          manager = new NotifyCollectionChangedManager();
          WeakEventManager.SetCurrentManager( managerType, manager );
        }

        return manager;
      }
    }

    public static void AddListener( INotifyCollectionChanged source, IWeakEventListener listener )
    {
      NotifyCollectionChangedManager.CurrentManager.AddListenerProtected( source, listener );
    }

    public static void RemoveListener( INotifyCollectionChanged source, IWeakEventListener listener )
    {
      NotifyCollectionChangedManager.CurrentManager.RemoveListenerProtected( source, listener );
    }

    protected override void StartListening( INotifyCollectionChanged source )
    {
      // The handler is an instance method of the manager, so the collection holds a reference to
      // the manager and not to the listeners.
      source.CollectionChanged += this.OnCollectionChanged;
    }

    protected override void StopListening( INotifyCollectionChanged source )
    {
      source.CollectionChanged -= this.OnCollectionChanged;
    }

    private void OnCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      this.DeliverEvent( sender, e );
    }
  }
}
