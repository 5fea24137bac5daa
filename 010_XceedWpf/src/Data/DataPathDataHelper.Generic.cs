/*
 * Bridges raw data items and DataPath. Convert wraps a RawDataItem in a new one-element DataPath,
 * and ConvertBack accepts only a path of depth 1, returning its single element cast to
 * RawDataItem. Null arguments throw ArgumentNullException, and any other depth throws
 * DataInternalException.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class DataPathDataHelper<TChildElement> : ContextualParentDataHelper<DataPath, RawDataItem, TChildElement>
  {
    internal DataPathDataHelper( IContextualDataHelper<TChildElement, RawDataItem> childDataHelper )
      : base( childDataHelper )
    {
    }

    public override DataPath Convert( DataSourceContext context, RawDataItem value )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      return new DataPath( value );
    }

    public override RawDataItem ConvertBack( DataSourceContext context, DataPath value )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      if( value.Depth != 1 )
        throw new DataInternalException( "Invalid DataPath." );

      return ( RawDataItem )value[ 0 ];
    }
  }
}
