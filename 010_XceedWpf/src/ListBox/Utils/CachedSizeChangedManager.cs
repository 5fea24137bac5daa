using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.Utils
{
  /// <summary>
  /// Weak event manager for CachedSizeChanged. Listeners subscribe through it so that the
  /// configuration source does not keep them alive.
  /// </summary>
  internal sealed class CachedSizeChangedManager : WeakEventManager<ListBoxContainerConfigurationBase>
  {
    #region Constructors

    private CachedSizeChangedManager()
    {
    }

    #endregion

    #region Singleton Lazy property

    private static CachedSizeChangedManager Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Created on first use and registered with WeakEventManager so that the framework reuses this
    /// single instance for the type.
    /// </summary>
    private static readonly Lazy<CachedSizeChangedManager> LazyInstance = new Lazy<CachedSizeChangedManager>( CreateSingleton );

    private static CachedSizeChangedManager CreateSingleton()
    {
      CachedSizeChangedManager manager = new CachedSizeChangedManager();
      WeakEventManager.SetCurrentManager( manager.GetType(), manager );
      return manager;
    }

    #endregion

    public static void AddListener(
      ListBoxContainerConfigurationBase source,
      IWeakEventListener listener )
    {
      Instance.AddListenerProtected( source, listener );
    }

    public static void RemoveListener(
      ListBoxContainerConfigurationBase source,
      IWeakEventListener listener )
    {
      Instance.RemoveListenerProtected( source, listener );
    }

    #region Base class overload

    protected override void StartListening( ListBoxContainerConfigurationBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager only registers for the event one time.

      source.CachedSizeChanged += OnEventRaised;
    }

    protected override void StopListening( ListBoxContainerConfigurationBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager does not stop listening until all registered listeners have been removed.
      // StopListening can therefore safely be called at this point without worrying about breaking the weak event functionality.

      source.CachedSizeChanged -= OnEventRaised;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Static handler so that the source's subscription references no listener. DeliverEvent routes
    /// the event to the live weak listeners.
    /// </summary>
    private static void OnEventRaised( object sender, CachedSizeChangedEventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }

    #endregion
  }
}
