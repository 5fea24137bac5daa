namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Marks the source handlers whose items are read synchronously.
  /// </summary>
  internal interface ISyncHandler : ISourceHandler
  {
  }
}
