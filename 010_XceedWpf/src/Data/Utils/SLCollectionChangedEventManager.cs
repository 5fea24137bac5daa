/*
 * Singleton weak event manager for INotifyCollectionChanged sources. The static constructor
 * creates and registers the one instance, and AddListener and RemoveListener go through it. The
 * base calls StartListening or StopListening to attach or detach the single CollectionChanged
 * handler per source, which hands each event to DeliverEvent.
 */
using System.Collections.Specialized;

namespace Xceed.Wpf.Data.Utils
{
  internal sealed class SLCollectionChangedEventManager : SLWeakEventManager
  {
    private static SLCollectionChangedEventManager Instance;

    // Load a Singleton manager
    static SLCollectionChangedEventManager()
    {
      if( Instance == null )
      {
        // Registering under this type is what lets the base's current-manager checks accept this
        // instance.
        Instance = new SLCollectionChangedEventManager();
        SetCurrentManager( typeof( SLCollectionChangedEventManager ), Instance );
      }
    }

    private SLCollectionChangedEventManager()
    {
    }

    public static void AddListener( INotifyCollectionChanged source, ISLWeakEventListener listener )
    {
      Instance.AddListenerProtected( source, listener );
    }

    public static void RemoveListener( INotifyCollectionChanged source, ISLWeakEventListener listener )
    {
      Instance.RemoveListenerProtected( source, listener );
    }

    protected override void StartListening( object source )
    {
      ( ( INotifyCollectionChanged )source ).CollectionChanged += OnCollectionChanged;
    }

    protected override void StopListening( object source )
    {
      ( ( INotifyCollectionChanged )source ).CollectionChanged -= OnCollectionChanged;
    }

    private void OnCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }
  }
}
