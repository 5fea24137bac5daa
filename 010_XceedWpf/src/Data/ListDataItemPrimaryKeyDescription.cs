/*
 * Pairs a sort description with a type; the type must not be null, and the sort description is
 * stored as given.
 */
using System;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal struct ListDataItemPrimaryKeyDescription
  {
    internal ListDataItemPrimaryKeyDescription( SortDescription field, Type type )
      : this()
    {
      if( type == null )
        throw new ArgumentNullException( "type" );

      this.Field = field;
      this.Type = type;
    }

    internal SortDescription Field
    {
      get;
      private set;
    }

    internal Type Type
    {
      get;
      private set;
    }
  }
}
