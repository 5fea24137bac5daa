using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.Utils
{
  /// <summary>
  /// Weak event manager for ContentTemplateChanged on container configurations. It keeps listeners
  /// collectable while the configuration lives on.
  /// </summary>
  internal sealed class ContentTemplateChangedManager : WeakEventManager<ListBoxContainerConfigurationBase>
  {
    #region Constructors

    private ContentTemplateChangedManager()
    {
    }

    #endregion

    #region Singleton Lazy property

    private static ContentTemplateChangedManager Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Created on first use and registered with WeakEventManager as the single current manager for
    /// this type.
    /// </summary>
    private static readonly Lazy<ContentTemplateChangedManager> LazyInstance = new Lazy<ContentTemplateChangedManager>( CreateSingleton );

    private static ContentTemplateChangedManager CreateSingleton()
    {
      ContentTemplateChangedManager manager = new ContentTemplateChangedManager();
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

      source.ContentTemplateChanged += OnEventRaised;
    }

    protected override void StopListening( ListBoxContainerConfigurationBase source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager does not stop listening until all registered listeners have been removed.
      // StopListening can therefore safely be called at this point without worrying about breaking the weak event functionality.

      source.ContentTemplateChanged -= OnEventRaised;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Static so that the source never holds a reference to a listener. DeliverEvent forwards only
    /// to listeners still alive.
    /// </summary>
    private static void OnEventRaised( object sender, EventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }

    #endregion
  }
}
