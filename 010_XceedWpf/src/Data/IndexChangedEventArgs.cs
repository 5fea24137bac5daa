/*
 * Carries a 64-bit old and new index for an item that changed position.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class IndexChangedEventArgs : EventArgs
  {
    internal IndexChangedEventArgs( long oldIndex, long newIndex )
    {
      this.OldIndex = oldIndex;
      this.NewIndex = newIndex;
    }

    internal long OldIndex
    {
      get;
      private set;
    }

    internal long NewIndex
    {
      get;
      private set;
    }
  }
}
