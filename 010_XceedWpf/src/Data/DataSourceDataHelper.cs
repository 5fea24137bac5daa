/*
 * Passes its group helper to GroupParentDataHelper and adds no behavior of its own.
 */
namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceDataHelper : GroupParentDataHelper
  {
    internal DataSourceDataHelper( IGroupDataHelper childDataHelper )
      : base( childDataHelper )
    {
    }
  }
}
