using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// An item of the source as the providers hand it out: the user object and access to its
  /// members by name (a dotted name follows a path of members).
  /// </summary>
  [DebuggerDisplay( "Data = {Data}" )]
  public class RawDataItem : DataItem
  {
    public RawDataItem( object data )
      : base( data )
    {
    }

    internal bool IsDeleted
    {
      get;
      private set;
    }

    public object GetDataMemberValue( string memberName )
    {
      object value;
      if( !this.FindDataMemberValue( memberName, out value ) )
        throw new DataException( "The member '" + memberName + "' cannot be found on the data item." );

      return value;
    }

    public bool TryGetDataMemberValue( string memberName, out object value )
    {
      return this.FindDataMemberValue( memberName, out value );
    }

    protected virtual bool FindDataMemberValue( string memberName, out object value )
    {
      value = this.Data;

      if( string.IsNullOrEmpty( memberName ) )
        return true;

      foreach( string name in memberName.Split( '.' ) )
      {
        if( value == null )
          return true;

        PropertyDescriptor property = TypeDescriptor.GetProperties( value ).Find( name, false );
        if( property == null )
        {
          value = null;
          return false;
        }

        value = property.GetValue( value );
      }

      return true;
    }

    internal virtual void Delete()
    {
      this.IsDeleted = true;
    }
  }
}
