/*
 * Non-generic DataPath layer over DataPathDataHelper<object>. Its identity conversions hand paths
 * unchanged to that child, which maps depth-1 paths to raw data items.
 */
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerStepThrough]
  internal sealed class DataPathDataHelper : ContextualParentDataHelper<DataPath, DataPath, RawDataItem>, IContextualDataHelper
  {
    internal DataPathDataHelper( DataPathDataHelper<object> childDataHelper )
      : base( childDataHelper )
    {
    }

    public override DataPath Convert( DataSourceContext context, DataPath value )
    {
      return value;
    }

    public override DataPath ConvertBack( DataSourceContext context, DataPath value )
    {
      return value;
    }
  }
}
