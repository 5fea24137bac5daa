/*
 * Singleton weak event manager for INotifyPropertyChanged sources. The static constructor creates
 * and registers the one instance, and the static methods add and remove listeners through it. The
 * single PropertyChanged handler the base attaches per source forwards every event to
 * DeliverEvent.
 */
using System.ComponentModel;

namespace Xceed.Wpf.Data.Utils
{
  internal sealed class SLPropertyChangedEventManager : SLWeakEventManager
  {
    private static SLPropertyChangedEventManager Instance;

    // Load a Singleton manager
    static SLPropertyChangedEventManager()
    {
      if( Instance == null )
      {
        Instance = new SLPropertyChangedEventManager();
        // Without this registration, AddListenerProtected and DeliverEvent would throw
        // InvalidOperationException for this manager.
        SetCurrentManager( typeof( SLPropertyChangedEventManager ), Instance );
      }
    }

    private SLPropertyChangedEventManager()
    {
    }

    public static void AddListener( INotifyPropertyChanged source, ISLWeakEventListener listener )
    {
      Instance.AddListenerProtected( source, listener );
    }

    public static void RemoveListener( INotifyPropertyChanged source, ISLWeakEventListener listener )
    {
      Instance.RemoveListenerProtected( source, listener );
    }

    protected override void StartListening( object source )
    {
      ( ( INotifyPropertyChanged )source ).PropertyChanged += OnPropertyChanged;
    }

    protected override void StopListening( object source )
    {
      ( ( INotifyPropertyChanged )source ).PropertyChanged -= OnPropertyChanged;
    }

    private void OnPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }
  }
}
