/*
 * One sort-level value of a jump request, kept as given.
 */
namespace Xceed.Wpf.Data
{
  public sealed class JumpValue : MemberValue
  {
    internal JumpValue( object value )
      : base( value )
    {
    }
  }
}
