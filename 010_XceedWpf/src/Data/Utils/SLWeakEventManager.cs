/*
 * Base for weak event managers that hold both sources and ISLWeakEventListener objects only
 * through weak references, mapping each source to a list of its listeners. Subclasses register a
 * single instance per type with SetCurrentManager, and each protected entry point first checks
 * that it is called on that registered instance. The first listener for a source triggers
 * StartListening, the last removal triggers StopListening, and DeliverEvent forwards a source's
 * event to its live listeners. Dead references are pruned by a static Cleanup, queued at most once
 * at a time on the current thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Xceed.Wpf.Data.Utils
{
  internal abstract class SLWeakEventManager
  {
    // Use to cache event managers (SingletonPattern)
    private static Dictionary<Type, SLWeakEventManager> Managers = new Dictionary<Type, SLWeakEventManager>();

    // The dictionary container is Notify and it is a key/ListofWeakReferences
    // This dictionary must keep only one entry per source.
    private Dictionary<WeakReference, List<WeakReference>> m_dictionary = new Dictionary<WeakReference, List<WeakReference>>();

    // Use to clean up
    private static DispatcherOperation CleanupDispatcherOperation;

    protected SLWeakEventManager()
    {
    }

    protected abstract void StartListening( object source );

    protected abstract void StopListening( object source );

    protected static void SetCurrentManager( Type managerType, SLWeakEventManager manager )
    {
      if( managerType == null )
        throw ( new ArgumentNullException( "managerType" ) );

      if( manager == null )
        throw ( new ArgumentNullException( "manager" ) );

      // A later call for the same type replaces the earlier manager, which then fails the
      // current-manager checks.
      Managers[ managerType ] = manager;
    }

    protected void DeliverEvent( object sender, EventArgs args )
    {
      if( sender == null )
        throw ( new ArgumentNullException( "sender" ) );

      if( args == null )
        throw ( new ArgumentNullException( "args" ) );

      // Only the registered instance may deliver; a manager replaced through SetCurrentManager
      // throws here.
      if( GetCurrentManager( GetType() ) != this )
        throw ( new InvalidOperationException( "An attempt was made to deliver an event using a manager other than the current one." ) );

      lock( this )
      {
        List<WeakReference> listListener = null;

        // WeakReference keys compare by their own identity, so finding a source means scanning
        // every key and comparing its Target by reference, linear in the number of sources.
        foreach( WeakReference reference in m_dictionary.Keys )
        {
          if( reference.IsAlive && ( reference.Target != null ) && ( reference.Target == sender ) )
          {
            // Get the EventListener reference list for the notify object
            listListener = m_dictionary[ reference ];
            break;
          }
        }

        if( listListener != null )
        {
          Type currentType = this.GetType();

          // "Iterate" through the list of EventListeners of the Notify object calling the interface
          foreach( WeakReference currentListener in listListener.ToArray() )
          {
            // The list was copied with ToArray, so a listener that adds or removes listeners
            // inside ReceiveWeakEvent does not disturb this loop. Dead entries are left for
            // Cleanup rather than removed here.
            if( currentListener.IsAlive && ( currentListener.Target != null ) )
            {
              ( ( ISLWeakEventListener )currentListener.Target ).ReceiveWeakEvent( currentType, sender, args );
            }
            else
            {
              // trigger a cleanup for any 'dead' references.
              ScheduleCleanup();
            }
          }
        }
        else
        {
          // trigger a cleanup for any 'dead' references.
          ScheduleCleanup();
        }
      }
    }

    protected void AddListenerProtected( object source, ISLWeakEventListener listener )
    {
      if( source == null )
        throw ( new ArgumentNullException( "source" ) );

      if( listener == null )
        throw ( new ArgumentNullException( "listener" ) );

      if( GetCurrentManager( GetType() ) != this )
        throw ( new InvalidOperationException( "An attempt was made to add a listener using a manager other than the current one." ) );

      lock( this )
      {
        // Created before the lookup but stored only if the listener is new for this source.
        WeakReference objectReference = new WeakReference( listener );
        bool firstListenerType = false;
        List<WeakReference> listListener = null;

        foreach( WeakReference reference in m_dictionary.Keys )
        {
          if( reference.IsAlive && ( reference.Target != null ) && ( reference.Target == source ) )
          {
            // Get the EventListener reference list for the notify object
            listListener = m_dictionary[ reference ];
            break;
          }
        }

        // A source seen for the first time gets its entry, and StartListening runs only in this
        // case, so each source has one handler attached however many listeners it has.
        if( listListener == null )
        {
          listListener = new List<WeakReference>();
          m_dictionary.Add( new WeakReference( source ), listListener );
          listListener.Add( objectReference );
          firstListenerType = true;
        }
        else
        {
          bool found = false;

          foreach( WeakReference reference in listListener )
          {
            // Adding the same listener twice to one source is a no-op.
            if( reference.IsAlive && ( reference.Target != null ) && ( reference.Target == listener ) )
            {
              found = true;
              break;
            }
          }

          if( found == false )
          {
            listListener.Add( objectReference );
          }
        }

        if( firstListenerType )
        {
          StartListening( source );
        }

        // Each add schedules a cleanup, so dead entries are pruned even if no event is ever
        // delivered.
        ScheduleCleanup();
      }
    }

    protected void RemoveListenerProtected( object source, ISLWeakEventListener listener )
    {
      if( source == null )
        throw ( new ArgumentNullException( "source" ) );

      if( listener == null )
        throw ( new ArgumentNullException( "listener" ) );

      if( GetCurrentManager( GetType() ) != this )
        throw ( new InvalidOperationException( "An attempt was made to remove a listener using a manager other than the current one." ) );

      lock( this )
      {
        bool lastListenerType = false;
        List<WeakReference> listListener = null;
        WeakReference refSource = null;

        foreach( WeakReference reference in m_dictionary.Keys )
        {
          if( reference.IsAlive && ( reference.Target != null ) && ( reference.Target == source ) )
          {
            // Get the EventListener reference list for the notify object
            listListener = m_dictionary[ reference ];
            refSource = reference;
            break;
          }
        }

        if( listListener != null )
        {
          WeakReference objRef = null;

          foreach( WeakReference reference in listListener )
          {
            if( reference.IsAlive && ( reference.Target != null ) && ( reference.Target == listener ) )
            {
              objRef = reference;
              break;
            }
          }

          // An unknown listener or source is ignored without error.
          if( objRef != null )
          {
            listListener.Remove( objRef );
          }

          // When the last listener goes, the entry is dropped and StopListening detaches the
          // source's handler, mirroring StartListening in AddListenerProtected.
          if( listListener.Count == 0 )
          {
            m_dictionary.Remove( refSource );
            lastListenerType = true;
          }
        }

        if( lastListenerType )
        {
          StopListening( source );
        }

        ScheduleCleanup();
      }
    }

    private static void ScheduleCleanup()
    {
      lock( Managers )
      {
        // At most one cleanup is queued at a time; if BeginInvoke throws, the field stays null and
        // the next call tries again.
        if( CleanupDispatcherOperation == null )
        {
          try
          {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so the cleanup runs on
            // the dispatcher of whichever thread scheduled it.
            CleanupDispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke( new Action( Cleanup ) );
          }
          catch
          {
            // ignore it
          }
        }
      }
    }

    private static void Cleanup()
    {
      // Cleanup locks on each manager while it edits that manager's entries, as delivery does.
      List<SLWeakEventManager> managers;

      lock( Managers )
      {
        // Copying the managers lets each one be locked on its own without holding the Managers
        // lock meanwhile.
        managers = new List<SLWeakEventManager>( Managers.Values );
      }

      List<WeakReference> removeList = new List<WeakReference>();

      foreach( SLWeakEventManager manager in managers )
      {
        lock( manager )
        {
          removeList.Clear();

          foreach( KeyValuePair<WeakReference, List<WeakReference>> pair in manager.m_dictionary )
          {
            bool bQueue = false;

            // An entry is dropped when its source has been collected or no live listener remains;
            // for example, a source with listener A dead and B alive keeps only B.
            if( pair.Key.IsAlive == false )
            {
              bQueue = true;
            }

            // Remove all the listens those are not alive
            for( int i = pair.Value.Count - 1; i >= 0; i-- )
            {
              // Iterating backwards keeps the remaining indices valid while RemoveAt shifts later
              // items.
              if( pair.Value[ i ].IsAlive == false )
              {
                pair.Value.RemoveAt( i );
              }
            }

            if( pair.Value.Count == 0 )
            {
              // No listeners left for the notify object, 
              // we then queue the notify object to be removed.
              bQueue = true;
            }

            if( bQueue )
            {
              // Cleanup the container
              pair.Value.Clear();
              // Keys are collected here and removed after the loop, since the dictionary cannot
              // change while it is being enumerated.
              removeList.Add( pair.Key );
            }
          }

          // Remove all the items queued from the container.
          foreach( WeakReference reference in removeList )
          {
            manager.m_dictionary.Remove( reference );

            object target = reference.Target;
            // StopListening is skipped for a collected source, since there is nothing left to
            // detach from.
            if( target != null )
              manager.StopListening( target );
          }
        }
      }

      lock( Managers )
      {
        // Cleared only after every manager is processed, so a ScheduleCleanup during this pass
        // queues nothing, and later calls can queue again.
        CleanupDispatcherOperation = null;
      }
    }

    private static SLWeakEventManager GetCurrentManager( Type managerType )
    {
      SLWeakEventManager manager;

      // Returns null for an unregistered type, which makes the callers' identity checks throw.
      if( Managers.TryGetValue( managerType, out manager ) == false )
      {
        return null;
      }

      return manager;
    }
  }
}
