/*
 * Describes one data change notification. Each specialised constructor accepts exactly one
 * DataChangedAction and throws ArgumentException for any other action. It fills only the
 * properties that matter for that action, and the rest keep their defaults. All setters are
 * private, so the values are fixed once the object is built. For StatLoaded, NewItem and OldItem
 * hold StatResults, so readers must look at Action before they cast. The last constructor stores
 * every field without checking anything.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal class DataChangedEventArgs : EventArgs
  {
    internal DataChangedEventArgs()
    {
    }

    public DataChangedAction Action
    {
      get;
      private set;
    }

    public object NewItem
    {
      get;
      private set;
    }

    public IEnumerable<DataPath> NewItems
    {
      get;
      private set;
    }

    public object OldItem
    {
      get;
      private set;
    }

    public SourcePosition RemovePosition
    {
      get;
      private set;
    }

    public SourcePosition NewCurrentPosition
    {
      get;
      private set;
    }

    public IEnumerable<Tuple<object, object>> LoadedItems
    {
      get;
      private set;
    }

    public bool UpdateItems
    {
      get;
      private set;
    }

    public ItemChangedInfo ItemChangedInfo
    {
      get;
      private set;
    }

    public StatParameters StatParameters
    {
      get;
      private set;
    }

    /// <summary>
    /// Reset carries no payload, so every property except Action stays null or default.
    /// </summary>
    internal DataChangedEventArgs( DataChangedAction action )
    {
      if( action != DataChangedAction.Reset )
        throw new ArgumentException( "Only the Reset action is supported by this constructor.", "action" );

      this.Action = action;
    }

    internal DataChangedEventArgs( DataChangedAction action, object item )
    {
      if( action != DataChangedAction.Add )
        throw new ArgumentException( "Only the Add action is supported by this constructor.", "action" );

      this.Action = action;
      this.NewItem = item;
      this.OldItem = null;
    }

    /// <summary>
    /// This is the bulk form of Add: NewItems holds the paths and NewItem stays null. A consumer
    /// handling Add therefore has to check both properties.
    /// </summary>
    internal DataChangedEventArgs( DataChangedAction action, IEnumerable<DataPath> items )
    {
      if( action != DataChangedAction.Add )
        throw new ArgumentException( "Only the Add action is supported by this constructor.", "action" );

      this.Action = action;
      this.NewItem = null;
      this.NewItems = items;
      this.OldItem = null;
    }

    /// <summary>
    /// For Remove, the removed item goes to OldItem. RemovePosition and NewCurrentPosition are
    /// stored as given, with no null check.
    /// </summary>
    internal DataChangedEventArgs( DataChangedAction action, object item, SourcePosition removePosition, SourcePosition newCurrentPosition )
    {
      if( action != DataChangedAction.Remove )
        throw new ArgumentException( "Only the Remove action is supported by this constructor.", "action" );

      this.Action = action;
      this.NewItem = null;
      this.OldItem = item;
      this.RemovePosition = removePosition;
      this.NewCurrentPosition = newCurrentPosition;
    }

    internal DataChangedEventArgs( DataChangedAction action, object newItem, object oldItem )
    {
      if( action != DataChangedAction.Replace )
        throw new ArgumentException( "Only the Replace action is supported by this constructor.", "action" );

      this.Action = action;
      this.NewItem = newItem;
      this.OldItem = oldItem;
    }

    /// <summary>
    /// The list is stored through its IEnumerable view, with no copy and no null check. UpdateItems
    /// is passed through untouched.
    /// </summary>
    public DataChangedEventArgs( DataChangedAction action, IList<Tuple<object, object>> loadedItems, bool updateItems )
    {
      if( action != DataChangedAction.ItemsLoaded )
        throw new ArgumentException( "Only the ItemsLoaded action is supported by this constructor.", "action" );

      this.Action = action;
      this.LoadedItems = loadedItems;
      this.UpdateItems = updateItems;
    }

    /// <summary>
    /// Both stat results must be non-null, but statParameters is not checked. The results are
    /// stored in NewItem and OldItem as objects.
    /// </summary>
    internal DataChangedEventArgs( DataChangedAction action, StatParameters statParameters, StatResults newStatResult, StatResults oldStatResult )
    {
      if( action != DataChangedAction.StatLoaded )
        throw new ArgumentException( "Only the StatLoaded action is supported by this constructor.", "action" );

      if( newStatResult == null )
        throw new ArgumentNullException( "newStatResult" );

      if( oldStatResult == null )
        throw new ArgumentNullException( "oldStatResult" );

      this.Action = action;
      this.StatParameters = statParameters;
      this.NewItem = newStatResult;
      this.OldItem = oldStatResult;
    }

    /// <summary>
    /// The action is fixed to ItemChanged, so no action argument is taken or checked.
    /// </summary>
    public DataChangedEventArgs( ItemChangedInfo itemChangedInfo )
    {
      if( itemChangedInfo == null )
        throw new ArgumentNullException( "itemChangedInfo" );

      this.Action = DataChangedAction.ItemChanged;
      this.ItemChangedInfo = itemChangedInfo;
    }

    /// <summary>
    /// Unlike the other constructors, this one accepts any action with any mix of values.
    /// </summary>
    internal DataChangedEventArgs( DataChangedAction action, object newItem, object oldItem, SourcePosition removePosition, SourcePosition newCurrentPosition, ItemChangedInfo itemChangedInfo )
    {
      this.Action = action;
      this.NewItem = newItem;
      this.OldItem = oldItem;
      this.RemovePosition = removePosition;
      this.NewCurrentPosition = newCurrentPosition;
      this.ItemChangedInfo = itemChangedInfo;
    }
  }
}
