using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Data helper over data paths in the current data source context: member values, conversions
  /// to and from the data source's objects, groups and the complete sort order.
  /// </summary>
  internal interface IDataHelper
  {
    object GetMemberValue( string propertyPath, DataPath item );
    bool TryGetMemberValue( string propertyPath, DataPath item, out object value );

    DataPath Convert( DataPath value );
    DataPath ConvertBack( DataPath value );
    DataPath DeepConvert( object value );
    object DeepConvertBack( DataPath value );

    bool IsGroupPath( DataPath item );
    DataPath GetGroupPath( DataPath item );
    SortPosition CreateSortPosition( DataPath item, StartPosition startPosition );

    void Invalidate( DataPath item );

    IEnumerable<SortDescription> GetCurrentCompleteSortOrder();
  }
}
