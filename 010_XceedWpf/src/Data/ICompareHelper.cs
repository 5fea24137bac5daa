using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Orders data paths and source positions in the current data source context.
  /// </summary>
  internal interface ICompareHelper
  {
    int Compare( DataPath firstItem, DataPath secondItem );
    int Compare( DataPath item, SourcePosition position );
    int Compare( SourcePosition position, DataPath item );
    int Compare( SourcePosition firstPosition, SourcePosition secondPosition );
    int Compare( IList<SortDescription> sortDescriptions, DataPath firstItem, DataPath secondItem );
    int Compare( string propertyPath, object firstValue, object secondValue );
  }
}
