namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Tells whether an operation started on parentItem depends on the placeholder item dummy.
  /// </summary>
  internal delegate bool DummyDependenceChecker<T>( T parentItem, T dummy );
}
