namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Tells group paths from item paths and places items among the groups, in a given data source
  /// context.
  /// </summary>
  internal interface IContextualGroupHelper
  {
    bool IsGroupPath( DataSourceContext context, DataPath item );
    DataPath GetGroupPath( DataSourceContext context, DataPath item );
    SortPosition CreateSortPosition( DataSourceContext context, DataPath item, StartPosition startPosition );
  }
}
