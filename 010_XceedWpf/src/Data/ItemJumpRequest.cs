using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Starts a query at a given item.
  /// </summary>
  public sealed class ItemJumpRequest
  {
    internal ItemJumpRequest( object item )
    {
      this.Item = item;
    }

    public object Item
    {
      get;
      private set;
    }
  }
}
