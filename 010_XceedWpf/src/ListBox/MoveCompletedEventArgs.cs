/*
 * Carries the enumerator index reached after a move, for EnumeratorHelper's MoveCompleted event.
 */
using System;

namespace Xceed.Wpf.ListBox
{
  internal class MoveCompletedEventArgs : EventArgs
  {
    internal MoveCompletedEventArgs( long index )
    {
      this.Index = index;
    }

    internal long Index
    {
      get;
      private set;
    }
  }
}
