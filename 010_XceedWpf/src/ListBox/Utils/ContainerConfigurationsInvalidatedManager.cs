using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.Utils
{
  /// <summary>
  /// Weak event manager for ContainerConfigurationsInvalidated. Listeners are held weakly so that
  /// the configurations source does not keep them alive.
  /// </summary>
  internal sealed class ContainerConfigurationsInvalidatedManager : WeakEventManager<ContainerConfigurationsBase>
  {
    #region Constructors

    private ContainerConfigurationsInvalidatedManager()
    {
    }

    #endregion

    #region Singleton Lazy property

    private static ContainerConfigurationsInvalidatedManager Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Created on first use and registered as the current manager for its type, so every caller
    /// shares one instance.
    /// </summary>
    private static readonly Lazy<ContainerConfigurationsInvalidatedManager> LazyInstance = new Lazy<ContainerConfigurationsInvalidatedManager>( CreateSingleton );

    private static ContainerConfigurationsInvalidatedManager CreateSingleton()
    {
      ContainerConfigurationsInvalidatedManager manager = new ContainerConfigurationsInvalidatedManager();
      WeakEventManager.SetCurrentManager( manager.GetType(), manager );
      return manager;
    }

    #endregion

    public static void AddListener(
      ContainerConfigurationsBase source,
      IWeakEventListener listener )
    {
      Instance.AddListenerProtected( source, listener );
    }

    public static void RemoveListener(
      ContainerConfigurationsBase source,
      IWeakEventListener listener )
    {
      Instance.RemoveListenerProtected( source, listener );
    }

    #region Base class overload

    protected override void StartListening( ContainerConfigurationsBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager only registers for the event one time.

      source.ContainerConfigurationsInvalidated += OnEventRaised;
    }

    protected override void StopListening( ContainerConfigurationsBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager does not stop listening until all registered listeners have been removed.
      // StopListening can therefore safely be called at this point without worrying about breaking the weak event functionality.

      source.ContainerConfigurationsInvalidated -= OnEventRaised;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Static handler so that the source's delegate list points only at this type. Delivery goes
    /// through the weak listener table.
    /// </summary>
    private static void OnEventRaised( object sender, ConfigurationChangedEventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }

    #endregion
  }
}
