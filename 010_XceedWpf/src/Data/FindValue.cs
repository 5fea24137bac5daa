/*
 * A find value held as a member value; only this assembly creates one.
 */
namespace Xceed.Wpf.Data
{
  public sealed class FindValue : MemberValue
  {
    internal FindValue( object value )
      : base( value )
    {
    }
  }
}
