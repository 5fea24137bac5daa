namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Reads member values of items and drops what was cached for an item, in a given data source
  /// context.
  /// </summary>
  internal interface IContextualItemHelper<T>
  {
    object GetMemberValue( DataSourceContext context, string propertyPath, T item );
    bool TryGetMemberValue( DataSourceContext context, string propertyPath, T item, out object value );
    void Invalidate( DataSourceContext context, T item );
  }

  /// <summary>
  /// Item helper for data paths.
  /// </summary>
  internal interface IContextualItemHelper : IContextualItemHelper<DataPath>
  {
  }
}
