/*
 * Routes the ExpansionChanging event of GroupHandler objects to weakly held listeners through one
 * shared manager instance. The static constructor creates that instance and registers it with
 * SLWeakEventManager for this type. AddListener and RemoveListener pass through it, StartListening
 * and StopListening attach and detach its handler on a source, and OnExpansionChanging hands each
 * raised event to DeliverEvent.
 */
using System;
using Xceed.Wpf.Data.Utils;

namespace Xceed.Wpf.Data
{
  internal sealed class ExpansionChangingEventManager : SLWeakEventManager
  {
    private static readonly ExpansionChangingEventManager Instance;

    static ExpansionChangingEventManager()
    {
      if (ExpansionChangingEventManager.Instance == null)
      {
        ExpansionChangingEventManager.Instance = new ExpansionChangingEventManager();
        SLWeakEventManager.SetCurrentManager(typeof(ExpansionChangingEventManager), ExpansionChangingEventManager.Instance);
      }
    }

    private ExpansionChangingEventManager()
    {
    }

    internal static void AddListener(GroupHandler source, ISLWeakEventListener listener)
    {
      ExpansionChangingEventManager.Instance.AddListenerProtected(source, listener);
    }

    internal static void RemoveListener(GroupHandler source, ISLWeakEventListener listener)
    {
      ExpansionChangingEventManager.Instance.RemoveListenerProtected(source, listener);
    }

    /// <summary>
    /// The source is cast to GroupHandler, so any other object type throws InvalidCastException.
    /// </summary>
    protected override void StartListening(object source)
    {
      ((GroupHandler)source).ExpansionChanging += new EventHandler<ExpansionChangedEventArgs>(this.OnExpansionChanging);
    }

    protected override void StopListening(object source)
    {
      ((GroupHandler)source).ExpansionChanging -= new EventHandler<ExpansionChangedEventArgs>(this.OnExpansionChanging);
    }

    private void OnExpansionChanging(object sender, ExpansionChangedEventArgs e)
    {
      ExpansionChangingEventManager.Instance.DeliverEvent(sender, e);
    }
  }
}
