namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Data helper of a layer whose data paths include groups.
  /// </summary>
  internal interface IContextualGroupDataHelper : IContextualDataHelper, IContextualGroupHelper
  {
  }
}
