/*
 * Specializes the generic parent helper to DataPath at every level with identity conversions. Each
 * forwarded call therefore reaches the child with the same path object unless a subclass overrides
 * Convert or ConvertBack.
 */
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerStepThrough]
  internal abstract class ContextualParentDataHelper : ContextualParentDataHelper<DataPath, DataPath, DataPath>, IContextualDataHelper
  {
    protected ContextualParentDataHelper( IContextualDataHelper childDataHelper )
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
