using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Data helper that the controls use over a data source: converts the data source's objects to
  /// data paths and back, reads member values, orders paths and tells groups.
  /// </summary>
  internal interface IDataSourceWrapperHelper : ICompareHelper
  {
    DataPath Convert( object item );
    object ConvertBack( DataPath path );

    IEnumerable<SortDescription> GetCurrentCompleteSortOrder();

    object GetMemberValue( string propertyPath, DataPath path );
    bool TryGetMemberValue( string propertyPath, DataPath path, out object value );

    bool IsGroupPath( DataPath item );
    DataPath GetGroupPath( DataPath item );
    SortPosition CreateSortPosition( DataPath item, StartPosition startPosition );

    void Invalidate( DataPath item );
  }
}
