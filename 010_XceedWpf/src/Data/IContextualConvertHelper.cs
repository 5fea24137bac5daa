namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Converts a child layer's items into this layer's items and back, in a given data source
  /// context. The deep forms go all the way from and to the data source's own objects.
  /// </summary>
  internal interface IContextualConvertHelper<TSource, TTarget>
  {
    TTarget Convert( DataSourceContext context, TSource value );
    TSource ConvertBack( DataSourceContext context, TTarget value );
    TTarget DeepConvert( DataSourceContext context, object value );
    object DeepConvertBack( DataSourceContext context, TTarget value );
  }
}
