/*
 * Describes an expansion change in one of two forms: ExpandAll or CollapseAll down to a given
 * depth, or Expand or Collapse of a single path.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class ExpansionChangedEventArgs : EventArgs
  {
    internal ExpansionChangedEventArgs( ExpansionAction action, int expansionDepth )
    {
      if( ( action != ExpansionAction.CollapseAll ) && ( action != ExpansionAction.ExpandAll ) )
        throw new ArgumentException( "Only the CollapseAll and ExpandAll actions are supported by this constructor.", "action" );

      if( expansionDepth < 0 )
        throw new ArgumentOutOfRangeException( "expansionDepth", "expansionDepth must be greater than or equal to zero." );

      this.Action = action;
      // The all-levels form carries no path. Its depth must be zero or more.
      this.Path = null;
      this.ExpansionDepth = expansionDepth;
    }

    internal ExpansionChangedEventArgs( ExpansionAction action, DataPath path )
    {
      if( ( action != ExpansionAction.Collapse ) && ( action != ExpansionAction.Expand ) )
        throw new ArgumentException( "Only the Collapse and Expand actions are supported by this constructor.", "action" );

      this.Action = action;
      this.Path = path;
      // A depth of -1 marks the single-path form, so the two forms can be told apart by
      // ExpansionDepth.
      this.ExpansionDepth = -1;
    }

    public ExpansionAction Action { get; private set; }

    public DataPath Path { get; private set; }

    public int ExpansionDepth { get; private set; }
  }
}
