using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The position of a given item in the source.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay( "ItemPosition( {Item} )" )]
  internal class ItemPosition : SourcePosition
  {
    internal ItemPosition( object item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      m_item = item;
    }

    internal object Item
    {
      get
      {
        return m_item;
      }
    }

    private readonly object m_item;
  }
}
