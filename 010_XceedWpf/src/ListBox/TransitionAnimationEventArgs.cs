/*
 * Event data that wraps an arbitrary state object, which internal code can replace later.
 */
using System;
using Xceed.Wpf.ListBox;

namespace Xceed.Wpf.ListBox
{
  internal class TransitionAnimationEventArgs : EventArgs
  {
    internal TransitionAnimationEventArgs( object state )
    {
      this.State = state;

    }
    internal object State
    {
      get;
      set;
    }
  }
}
