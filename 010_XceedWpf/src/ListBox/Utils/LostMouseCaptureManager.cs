using System;
using System.Windows;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox.Utils
{
  /// <summary>
  /// Weak event manager for UIElement.LostMouseCapture, so an element does not keep its listeners
  /// alive.
  /// </summary>
  internal sealed class LostMouseCaptureManager : WeakEventManager<UIElement>
  {
    #region Constructors

    private LostMouseCaptureManager()
    {
    }

    #endregion

    #region Singleton Lazy property

    private static LostMouseCaptureManager Instance
    {
      get
      {
        return LazyInstance.Value;
      }
    }

    /// <summary>
    /// Created on first use and registered as the current manager for its type.
    /// </summary>
    private static readonly Lazy<LostMouseCaptureManager> LazyInstance = new Lazy<LostMouseCaptureManager>( CreateSingleton );

    private static LostMouseCaptureManager CreateSingleton()
    {
      LostMouseCaptureManager manager = new LostMouseCaptureManager();
      WeakEventManager.SetCurrentManager( manager.GetType(), manager );
      return manager;
    }

    #endregion

    public static void AddListener( UIElement source, IWeakEventListener listener )
    {
      Instance.AddListenerProtected( source, listener );
    }

    public static void RemoveListener( UIElement source, IWeakEventListener listener )
    {
      Instance.RemoveListenerProtected( source, listener );
    }

    #region Base class overload

    protected override void StartListening( UIElement source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager only registers for the event one time.

      source.LostMouseCapture += OnEventRaised;
    }

    protected override void StopListening( UIElement source )
    {
      // If the caller calls this method more than once, 
      // WeakEventManager ensures that WeakEventManager does not stop listening until all registered listeners have been removed.
      // StopListening can therefore safely be called at this point without worrying about breaking the weak event functionality.

      source.LostMouseCapture -= OnEventRaised;
    }

    #endregion

    #region Event Handling

    private static void OnEventRaised( object sender, EventArgs e )
    {
      Instance.DeliverEvent( sender, e );
    }

    #endregion
  }
}
