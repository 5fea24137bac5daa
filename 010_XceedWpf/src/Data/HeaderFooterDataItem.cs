/*
 * A data item marked as a header or a footer, compared by type and data once loaded and by
 * reference otherwise.
 */
using System;

namespace Xceed.Wpf.Data
{
  public class HeaderFooterDataItem : DataItem
  {
    private bool m_isHeader;

    public HeaderFooterDataItem( object data, HeaderFooterType type )
      : base( data )
    {
      this.Type = type;
      m_isHeader = ( type == HeaderFooterType.Header );
    }


    public HeaderFooterType Type
    {
      get;
      private set;
    }

    internal bool IsHeader
    {
      get
      {
        return m_isHeader;
      }
    }

    /// <summary>
    /// Falls back to the Type's hash when Data is null, so two loaded items that Equals matches
    /// still hash alike.
    /// </summary>
    public override int GetHashCode()
    {
      object data = this.Data;
      return ( data == null ) ? this.Type.GetHashCode() : data.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      HeaderFooterDataItem target = obj as HeaderFooterDataItem;
      if( target == null )
        return false;

      // If either item is not loaded, only the same instance counts as equal.
      if( !target.IsLoaded || !this.IsLoaded )
        return ( object.ReferenceEquals( target, this ) );

      object targetData = this.Data;
      object otherData = target.Data;

      return ( this.Type == target.Type ) && object.Equals( targetData, otherData );
    }
  }
}
