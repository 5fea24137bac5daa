/*
 * Wraps a synchronous enumerator and writes a debug-log entry around every call that passes
 * through to it, without changing any result. SyncDebugLogEnumerator<T> covers the generic
 * operations (jumps, counts, statistics, data-change notifications) on top of
 * SyncParentEnumerator, which owns the child and forwards to it. SyncDebugLogDataSourceEnumerator
 * adds the data-source members over DataPath items. It subscribes to the child's index, item-count
 * and pending-request events when constructed, re-raises them from itself, and removes those
 * handlers on Dispose. Each wrapped call logs its inputs, forwards them, then logs the result with
 * the outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Enumerates the rows of a data source by delegating the task to another
  /// enumerator. Each method call creates a debugging output.
  /// </summary>
  internal class SyncDebugLogDataSourceEnumerator : SyncDebugLogEnumerator<DataPath>, ISyncDataSourceEnumerator
  {
    public SyncDebugLogDataSourceEnumerator(ISyncDataSourceEnumerator childEnumerator) 
      : base(childEnumerator)
    {
      // Runs after the base constructors have stored the child, since DataSourceEnumerator reads
      // it back.
      this.Initialize();
    }

    public SyncDebugLogDataSourceEnumerator(ISyncDataSourceEnumerator childEnumerator, Action<string> logger)
      : base(childEnumerator, logger)
    {
      this.Initialize();
    }

    private void Initialize()
    {
      ISyncDataSourceEnumerator lSyncEnumerator = this.DataSourceEnumerator;
      // Each handler re-raises the child's event with this wrapper as sender, so listeners see the
      // wrapper and not the child.
      lSyncEnumerator.IndexChanged += this.DataSourceEnumerator_IndexChanged;
      lSyncEnumerator.ItemCountChanged += this.DataSourceEnumerator_ItemCountChanged;
      lSyncEnumerator.HasPendingRequestsChanged += this.DataSourceEnumerator_HasPendingRequestsChanged;
    }

    #region Properties Extensions

    public long Index
    {
      get
      {
        long lValue = this.DataSourceEnumerator.Index;
        this.LogManager.LogSingle("Index_get", lValue);
        return lValue;
      }
    }

    private ISyncDataSourceEnumerator DataSourceEnumerator
    {
      get
      {
        // Hard cast of the untyped child. The constructors accept only ISyncDataSourceEnumerator,
        // so the cast holds while ChildEnumerator is not reassigned.
        return (ISyncDataSourceEnumerator)this.ChildEnumerator;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unhook events.
        ISyncDataSourceEnumerator lEnumerator = this.DataSourceEnumerator;
        // Handlers are removed before base.Dispose disposes the child, while the child reference
        // is still at hand.
        lEnumerator.IndexChanged -= this.DataSourceEnumerator_IndexChanged;
        lEnumerator.ItemCountChanged -= this.DataSourceEnumerator_ItemCountChanged;
        lEnumerator.HasPendingRequestsChanged -= this.DataSourceEnumerator_HasPendingRequestsChanged;
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Methods Extension

    public bool MoveAndFetch(bool approximateMove, long expectedMoveCount, int expectedFetchCount, out long? actualMoveCount, out ICollection<DataPath> fetchedItems, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      // Logged as count plus mode; for example, 10 with approximateMove false gives "10
      // (precise)".
      var lMoveInfo = string.Format("{0} ({1})", expectedMoveCount, approximateMove ? "approx" : "precise");
      this.LogManager.LogBefore("MoveAndFetch (typed)", "move=" + lMoveInfo, "fetch=" + expectedFetchCount);
      bool lResult = this.DataSourceEnumerator.MoveAndFetch(approximateMove, expectedMoveCount, expectedFetchCount, out actualMoveCount, out fetchedItems, out endPositionOffset, out totalCount);
      // Reformatted with the child's actual count under the same mode label. A null
      // actualMoveCount formats as an empty count, giving " (precise)".
      lMoveInfo = string.Format("{0} ({1})", actualMoveCount, approximateMove ? "approx" : "precise");
      // fetchedItems is converted to a non-generic collection so that FormatFetchedItems can
      // summarize it as a count or a single item.
      this.LogManager.LogR("MoveAndFetch (typed)", lResult, "move=" + lMoveInfo, this.FormatFetchedItems(DataUtils.ConvertToNonGeneric<DataPath>(fetchedItems)));
      return lResult;
    }

    public GroupFetchResult FetchGroup(DataPath groupPath, GroupTarget groupTarget, int expectedFetchCount)
    {
      this.LogManager.LogBefore("FetchGroup", "group=" + groupPath, "groupTarget=" + groupTarget, "fetch=" + expectedFetchCount);
      GroupFetchResult lResult = this.DataSourceEnumerator.FetchGroup(groupPath, groupTarget, expectedFetchCount);
      // The logged result is whether the group fetch ended out of bound, followed by the
      // fetched-items summary.
      this.LogManager.LogR("FetchGroup", lResult.EndPositionObject.IsOutOfBound, this.FormatFetchedItems(DataUtils.ConvertToNonGeneric<DataPath>(lResult.FetchedItems)));
      return lResult;
    }

    public bool IsFirst(DataPath path, int levelDepth)
    {
      // Logged under the label IsLevelFirst, with the depth written before the path.
      this.LogManager.LogBefore("IsLevelFirst", levelDepth, path);
      bool lResult = this.DataSourceEnumerator.IsFirst(path, levelDepth);
      this.LogManager.LogR("IsLevelFirst", lResult, levelDepth, path);
      return lResult;
    }

    #endregion Methods

    #region Events

    private void DataSourceEnumerator_ItemCountChanged(object sender, EventArgs e)
    {
      // Checks for subscribers first so the log can tell a delivered event from a dropped one. The
      // child's EventArgs are replaced by EventArgs.Empty.
      if (this.ItemCountChanged != null)
      {
        this.LogManager.LogBefore("ItemCountChanged_event...");
        this.ItemCountChanged(this, EventArgs.Empty);
        this.LogManager.LogAfter("ItemCountChanged_event. Handled");
      }
      else
        this.LogManager.LogSingle("ItemCountChanged_event. Not Handled");
    }

    private void DataSourceEnumerator_IndexChanged(object sender, IndexChangedEventArgs e)
    {
      if (this.IndexChanged != null)
      {
        this.LogManager.LogBefore("IndexChanged_event...");
        // Passes the child's IndexChangedEventArgs through unchanged; only the sender differs.
        this.IndexChanged(this, e);
        this.LogManager.LogAfter("IndexChanged_event. Handled");
      }
      else
        this.LogManager.LogSingle("IndexChanged_event. Not Handled");
    }

    private void DataSourceEnumerator_HasPendingRequestsChanged(object sender, EventArgs e)
    {
      if (this.HasPendingRequestsChanged != null)
      {
        this.LogManager.LogBefore("HasPendingRequestsChanged_event...");
        this.HasPendingRequestsChanged(this, e);
        this.LogManager.LogAfter("HasPendingRequestsChanged_event. Handled");
      }
      else
        this.LogManager.LogSingle("HasPendingRequestsChanged_event. Not Handled");
    }

    public long ItemCount
    {
      get
      {
        var lValue = this.DataSourceEnumerator.ItemCount;
        this.LogManager.LogSingle("ItemCount_get", lValue);
        return lValue;
      }
    }

    public event EventHandler<IndexChangedEventArgs> IndexChanged;

    public event EventHandler ItemCountChanged;

    public bool HasPendingRequests
    {
      get
      {
        // Unlike the other getters, this read is not logged.
        return this.DataSourceEnumerator.HasPendingRequests;
      }
    }

    public event EventHandler HasPendingRequestsChanged;

    #endregion Events

    #region IEnumerator Members

    public virtual DataPath Current
    {
      get
      {
        this.LogManager.LogBefore("Current_get");
        DataPath lValue = this.DataSourceEnumerator.Current;
        this.LogManager.LogR("Current_get", lValue);
        return lValue;
      }
    }

    /// <summary>
    /// Logged under its own label, so typed and untyped reads can be told apart in the output.
    /// </summary>
    object IEnumerator.Current
    {
      get
      {
        this.LogManager.LogBefore("Current_get (untyped)");
        object lValue = this.DataSourceEnumerator.Current;
        this.LogManager.LogR("Current_get (untyped)", lValue);
        return lValue;
      }
    }

    public virtual bool MoveNext()
    {
      this.LogManager.LogBefore("MoveNext");
      bool lResult = this.DataSourceEnumerator.MoveNext();
      this.LogManager.LogR("MoveNext", lResult);
      return lResult;
    }

    public virtual void Reset()
    {
      this.LogManager.LogBefore("Reset");
      this.DataSourceEnumerator.Reset();
      this.LogManager.LogAfter("Reset");
    }

    #endregion IEnumerator Members
  }

  /// <summary>
  /// Enumerates the rows of a data source by delegating the task to another
  /// enumerator. Each method call creates a debugging output.
  /// </summary>
  internal class SyncDebugLogEnumerator<T> : SyncParentEnumerator<T>
  {
    private DebugLogManager m_debugLogManager;

    /// <summary>
    /// Defaults to a logger that drops every message.
    /// </summary>
    public SyncDebugLogEnumerator(ISyncEnumerator<T> childEnumerator) : this(childEnumerator, (s)=>{})
    {
    }

    public SyncDebugLogEnumerator(ISyncEnumerator<T> childEnumerator, Action<string> logger)
      : base(childEnumerator)
    {
      // GetType().Name of a generic type carries an arity suffix. A direct
      // SyncDebugLogEnumerator<T> child therefore reports SyncDebugLogEnumerator`1 and matches,
      // while subclasses with other names, such as SyncDebugLogDataSourceEnumerator, do not. On a
      // match the DebugLogManager receives a null logger instead of the given one.
      string childName = this.ChildEnumerator.GetType().Name;
      if (childName.StartsWith("SyncDebugLogEnumerator", StringComparison.Ordinal))
        logger = null;

      // The child's type name is handed to the log manager along with the logger.
      this.m_debugLogManager = new DebugLogManager(childName, logger);
    }

    protected DebugLogManager LogManager
    {
      get
      {
        return this.m_debugLogManager;
      }
    }

    protected override void ChildDataChanged(object sender, DataChangedEventArgs e)
    {
      // Each loaded pair is written as (Item1,Item2), back to back: pairs (3,a) and (4,b) give
      // (3,a)(4,b). An empty list gives an empty string and a null list gives the text (null). The
      // string is built once and reused in both log lines.
      string lLoadedItems = "(null)";
      if (e.LoadedItems != null)
      {
        lLoadedItems = "";
        foreach (var lInfo in e.LoadedItems)
        {
          lLoadedItems += "(" + lInfo.Item1 + "," + lInfo.Item2 + ")";
        }
      }
      this.LogManager.LogBefore(string.Format("DataChanged_event(Action={0}, NewItem={1}, OldItem={2}, RemovePosition={3}, NewCurrentPosition={4}, UpdateItems={5}, LoadedItems={6})", e.Action, e.NewItem, e.OldItem, e.RemovePosition, e.NewCurrentPosition, e.UpdateItems, lLoadedItems));
      // The base raises DataChanged from this enumerator, so the two log lines bracket this
      // wrapper's own listeners.
      base.ChildDataChanged(sender, e);
      this.LogManager.LogAfter(string.Format("DataChanged_event (Handling unknown) (Action={0}, NewItem={1}, OldItem={2}, RemovePosition={3}, NewCurrentPosition={4}, UpdateItems={5}, LoadedItems={6})", e.Action, e.NewItem, e.OldItem, e.RemovePosition, e.NewCurrentPosition, e.UpdateItems, lLoadedItems));
    }

    /// <summary>
    /// Format the fetched items that are output, so it doesn't evaluate twice the same results.
    /// </summary>
    protected string FormatFetchedItems(ICollection fetchedObjects)
    {
      if (fetchedObjects == null)
        return "Fetch=(null)";
      // Any count other than one, zero included, is logged as a number only; a single item is
      // written out in full.
      if (fetchedObjects.Count != 1)
        return "FetchCount=" + fetchedObjects.Count;
      else
        return string.Format("Fetch={0}", fetchedObjects.Cast<object>().First());
    }

    public override bool JumpMoveAndFetch(JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      this.LogManager.LogBefore("JumpMoveAndFetch", parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount);
      // Goes to SyncParentEnumerator, which calls the child's typed overload.
      bool lResult = base.JumpMoveAndFetch(parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount);
      this.LogManager.LogR("JumpMoveAndFetch", lResult, actualMoveCount, this.FormatFetchedItems(DataUtils.ConvertToNonGeneric<T>(fetchedItems)), endPosition);
      return lResult;
    }

    public override CountResult Count(CountParameters parameters)
    {
      this.LogManager.LogBefore("Count", parameters);
      CountResult lResult = base.Count(parameters);
      this.LogManager.LogR("Count", lResult, parameters);
      return lResult;
    }
    
    public override GroupCountResult GroupCount(CountParameters parameters)
    {
      this.LogManager.LogBefore("GroupCount", parameters);
      GroupCountResult lResult = base.GroupCount(parameters);
      this.LogManager.LogR("GroupCount", lResult, parameters);
      return lResult;
    }

    public override StatResults GetStatValues(StatParameters parameters)
    {
      // Only the functions and the target path are logged, not the context, and the label reads
      // GetStatValue.
      this.LogManager.LogBefore("GetStatValue", parameters.StatFunctions, parameters.TargetPath);
      var lResults = base.GetStatValues(parameters);
      this.LogManager.LogR("GetStatValue", lResults, parameters.StatFunctions, parameters.TargetPath);
      return lResults;
    }

    public override bool JumpMoveAndFetch(JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      this.LogManager.LogBefore("JumpMoveAndFetch", parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount);
      // SyncParentEnumerator's non-generic override calls the child directly instead of going
      // through the typed overload. A non-generic call is therefore logged once here, not a second
      // time by the typed override above.
      bool lResult = base.JumpMoveAndFetch(parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount);
      this.LogManager.LogR("JumpMoveAndFetch", lResult, actualMoveCount, this.FormatFetchedItems(fetchedItems), endPosition);
      return lResult;
    }
  }
}
