using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.Utils
{
  /// <summary>
  /// Weak event manager for ContainerStyleChanged on container configurations. Listeners stay
  /// collectable while the source lives.
  /// </summary>
  internal sealed class ItemContainerStyleChangedManager : WeakEventManager<ListBoxContainerConfigurationBase>
  {
    #region Constructors

    private ItemContainerStyleChangedManager()
    {
    }

    #endregion

    #region Singleton Lazy property

    private static ItemContainerStyleChangedManager Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Created on first use and registered with WeakEventManager so that all subscriptions share
    /// one manager.
    /// </summary>
    private static readonly Lazy<ItemContainerStyleChangedManager> LazyInstance = new Lazy<ItemContainerStyleChangedManager>( CreateSingleton );

    private static ItemContainerStyleChangedManager CreateSingleton()
    {
      ItemContainerStyleChangedManager manager = new ItemContainerStyleChangedManager();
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

      source.ContainerStyleChanged += OnEventRaised;
    }

    protected override void StopListening( ListBoxContainerConfigurationBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager does not stop listening until all registered listeners have been removed.
      // StopListening can therefore safely be called at this point without worrying about breaking the weak event functionality.

      source.ContainerStyleChanged -= OnEventRaised;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Static handler that forwards through DeliverEvent, so the source keeps no strong reference
    /// to any listener.
    /// </summary>
    private static void OnEventRaised( object sender, EventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }

    #endregion
  }
}
