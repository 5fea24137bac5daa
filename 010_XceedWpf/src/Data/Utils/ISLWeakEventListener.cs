using System;

namespace Xceed.Wpf.Data.Utils
{
  /// <summary>
  /// Receives the events that an SLWeakEventManager delivers without holding the listener alive;
  /// returns whether the event was handled.
  /// </summary>
  internal interface ISLWeakEventListener
  {
    bool ReceiveWeakEvent( Type managerType, object sender, EventArgs e );
  }
}
