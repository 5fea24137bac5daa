/*
 * Pairs one group value with the node that holds the items of that group, as produced when a level
 * is split into runs of equal values.
 */
using System.Diagnostics;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "Value = {Value}, Length = {Length}" )]
  internal class ListDataItemIndexGroup
  {
    internal ListDataItemIndexGroup( object groupValue, ListDataItemIndexNode container )
    {

      this.Value = groupValue;
      this.Container = container;
    }

    internal ListDataItemIndexNode Container
    {
      get;
      private set;
    }

    internal object Value
    {
      get;
      private set;
    }

    /// <summary>
    /// Read only by the debugger display; zero when no node is attached.
    /// </summary>
    private int Length
    {
      get
      {
        if( this.Container == null )
          return 0;

        return this.Container.Length;
      }
    }
  }
}
