/*
 * Carries a sequence of changed-item descriptions with an event; the sequence must be non-null and
 * is stored as given.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class ItemChangedEventArgs : EventArgs
  {
    internal ItemChangedEventArgs( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      if( itemsChanged == null )
        throw new ArgumentNullException( "itemsChanged" );

      ItemsChanged = itemsChanged;
    }

    internal IEnumerable<ItemChangedDescription> ItemsChanged
    {
      get;
      private set;
    }
  }
}
