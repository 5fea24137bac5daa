namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The data helper of one enumerator layer: converts its child layer's items, orders and reads
  /// its own items, in a given data source context.
  /// </summary>
  internal interface IContextualDataHelper<TChildElement, TParentElement> :
    IContextualConvertHelper<TChildElement, TParentElement>,
    IContextualCompareHelper<TParentElement>,
    IContextualItemHelper<TParentElement>
  {
  }

  /// <summary>
  /// Data helper of a layer of data paths over a layer of data paths.
  /// </summary>
  internal interface IContextualDataHelper : IContextualDataHelper<DataPath, DataPath>, IContextualCompareHelper, IContextualItemHelper
  {
  }
}
