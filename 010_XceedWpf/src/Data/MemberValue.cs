using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A value taken from an item member (one per sort level in group, jump and find requests).
  /// </summary>
  [DebuggerDisplay( "Value = {Value}" )]
  public abstract class MemberValue
  {
    internal MemberValue( object value )
    {
      this.Value = value;
    }

    public object Value
    {
      get;
      private set;
    }
  }
}
