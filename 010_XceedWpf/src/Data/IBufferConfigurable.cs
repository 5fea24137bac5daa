namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A data source provider whose items may be buffered ahead of the current position; the
  /// configuration says how (null: no buffering).
  /// </summary>
  internal interface IBufferConfigurable
  {
    BufferConfiguration BufferConfiguration { get; set; }
  }
}
