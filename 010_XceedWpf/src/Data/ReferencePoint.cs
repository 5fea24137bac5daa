namespace Xceed.Wpf.Data
{
  /// <summary>
  /// What an offset is counted from: the start side (before the first item) or the end side
  /// (after the last item). The other names are aliases of these two sides.
  /// </summary>
  public enum ReferencePoint
  {
    BeforeFirst = 0,
    AfterLast = 1,
    Beginning = BeforeFirst,
    End = AfterLast,
    BeginningOfSource = BeforeFirst,
    EndOfSource = AfterLast
  }
}
