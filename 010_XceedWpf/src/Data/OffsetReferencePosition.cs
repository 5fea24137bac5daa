namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The side an offset is counted from. Every start-side ReferencePoint has the value of
  /// ReferencePoint.BeforeFirst (see ReferencePoint), so comparing with StartSide tells the side.
  /// </summary>
  internal static class OffsetReferencePosition
  {
    internal const ReferencePoint StartSide = ReferencePoint.BeforeFirst;
    internal const ReferencePoint EndSide = ReferencePoint.AfterLast;
  }
}
