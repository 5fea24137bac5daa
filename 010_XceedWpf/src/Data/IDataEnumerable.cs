namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A source of asynchronous enumerators over its T items.
  /// </summary>
  internal interface IDataEnumerable<T>
  {
    IAsyncEnumerator<T> GetAsyncDataEnumerator();
  }
}
