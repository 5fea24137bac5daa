/*
 * A group-filter value held as a member value; only this assembly creates one.
 */
namespace Xceed.Wpf.Data
{
  public sealed class FilterGroupValue : MemberValue
  {
    internal FilterGroupValue( object value )
      : base( value )
    {
    }
  }
}
