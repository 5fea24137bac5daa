namespace Xceed.Wpf.Data
{
  /// <summary>
  /// What an operation that completed in the background brought: the items of a fetch, or
  /// statistics results.
  /// </summary>
  public enum OperationCompletedAction
  {
    Items,
    Fetch = Items,
    StatResult
  }
}
