/*
 * Names six policies that decide how group counts are obtained.
 */
namespace Xceed.Wpf.Data
{
  public enum GroupCountPolicy
  {
    None,
    All,
    Cache,
    CacheAsEstimates,
    Query,
    DoNotHandleCounts
  }
}
