namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A provider that cannot count its items up front and gives the item count to assume until it
  /// is known (null: none).
  /// </summary>
  internal interface ICountRestrictedProvider
  {
    long? InitialItemCount { get; }
  }
}
