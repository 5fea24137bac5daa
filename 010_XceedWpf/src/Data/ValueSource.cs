namespace Xceed.Wpf.Data
{
  /// <summary>
  /// How a value (such as the item count) is obtained.
  /// </summary>
  internal enum ValueSource
  {
    ApproximateCalculation
  }
}
