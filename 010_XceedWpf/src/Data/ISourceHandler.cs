namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Marks the handlers that hold the data source's items.
  /// </summary>
  internal interface ISourceHandler : IHandler
  {
  }
}
