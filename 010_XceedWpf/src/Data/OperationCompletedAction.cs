namespace Xceed.Wpf.Data
{
  public enum OperationCompletedAction
  {
    Fetch,
    Items,
    StatResult
  }
}
