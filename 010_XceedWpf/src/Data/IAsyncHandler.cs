namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Marks the source handlers whose items are read asynchronously.
  /// </summary>
  internal interface IAsyncHandler : ISourceHandler
  {
  }
}
