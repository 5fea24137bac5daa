namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Data helper of a layer whose data paths include groups; its compare members come with
  /// ICompareHelper.
  /// </summary>
  internal interface IGroupDataHelper : IDataHelper, ICompareHelper
  {
  }
}
