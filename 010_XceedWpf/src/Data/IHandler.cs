namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Marks the handlers of a data source (grouping, sorting, filtering, throttling, source).
  /// </summary>
  internal interface IHandler
  {
  }
}
