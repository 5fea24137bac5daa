namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Orders items and source positions in a given data source context (its sort and grouping).
  /// </summary>
  internal interface IContextualCompareHelper<T>
  {
    int Compare( DataSourceContext context, T firstItem, T secondItem );
    int Compare( DataSourceContext context, T item, SourcePosition position );
    int Compare( DataSourceContext context, SourcePosition position, T item );
    int Compare( DataSourceContext context, SourcePosition firstPosition, SourcePosition secondPosition );
    int Compare( DataSourceContext context, string propertyPath, object firstValue, object secondValue );
  }

  /// <summary>
  /// Compare helper for data paths.
  /// </summary>
  internal interface IContextualCompareHelper : IContextualCompareHelper<DataPath>
  {
  }
}
