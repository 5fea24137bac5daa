/*
 * Three outcomes named TargetAll, TargetNone and TargetSome.
 */
namespace Xceed.Wpf.Data
{
  public enum PreProcessResult
  {
    TargetAll,
    TargetNone,
    TargetSome
  }
}
