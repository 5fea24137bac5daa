// Stand-in for Xceed.Utils (Xceed's shared utility library): the typed base of the weak event managers.
using System.Windows;

namespace Xceed.Wpf.Utils
{
  /// <summary>
  /// A WPF weak event manager whose sources are of type TSource.
  /// </summary>
  public abstract class WeakEventManager<TSource> : WeakEventManager where TSource : class
  {
    protected void AddListenerProtected( TSource source, IWeakEventListener listener )
    {
      this.ProtectedAddListener( source, listener );
    }

    protected void RemoveListenerProtected( TSource source, IWeakEventListener listener )
    {
      this.ProtectedRemoveListener( source, listener );
    }

    protected abstract void StartListening( TSource source );

    protected abstract void StopListening( TSource source );

    protected sealed override void StartListening( object source )
    {
      this.StartListening( ( TSource )source );
    }

    protected sealed override void StopListening( object source )
    {
      this.StopListening( ( TSource )source );
    }
  }
}
