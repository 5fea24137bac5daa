/*
 * Describes one change to a GroupCollection: an action plus, for single-group actions, the path it
 * targets.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupCollectionChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Used for CollapseAll and ExpandAll, which have no target; any other action throws
    /// ArgumentException.
    /// </summary>
    internal GroupCollectionChangedEventArgs( GroupCollectionChangedAction action )
      : this( action, null )
    {
      if( ( action != GroupCollectionChangedAction.CollapseAll )
       && ( action != GroupCollectionChangedAction.ExpandAll ) )
      {
        throw new ArgumentException( "Only the CollapseAll and ExpandAll actions are supported by this constructor.", "action" );
      }

      this.Action = action;
    }

    /// <summary>
    /// A null target allows only CollapseAll and ExpandAll, and a non-null target allows only
    /// Collapse and Expand, so Target is non-null exactly for single-group changes.
    /// </summary>
    internal GroupCollectionChangedEventArgs( GroupCollectionChangedAction action, object target )
    {
      if( target == null )
      {
        if( ( action != GroupCollectionChangedAction.CollapseAll )
         && ( action != GroupCollectionChangedAction.ExpandAll ) )
        {
          throw new ArgumentException( "Only the CollapseAll and ExpandAll actions are supported by this constructor.", "action" );
        }
      }
      else
      {
        if( ( action != GroupCollectionChangedAction.Collapse )
         && ( action != GroupCollectionChangedAction.Expand ) )
        {
          throw new ArgumentException( "Only the Collapse and Expand actions are supported by this constructor.", "action" );
        }
      }

      this.Action = action;
      this.Target = target;
    }

    public GroupCollectionChangedAction Action
    {
      get;
    }

    public object Target
    {
      get;
    }
  }
}
