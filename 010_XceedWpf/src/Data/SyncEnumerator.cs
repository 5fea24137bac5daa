/*
 * Abstract base for synchronous enumerators over items of type T. Subclasses supply the typed
 * operations for group expansion, counting, statistics and jump-and-fetch, and the untyped
 * jump-and-fetch is derived from the typed one. Change-event translation inherited from
 * DataEnumeratorBase is closed off here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Base implementation for <see cref="ISyncEnumerator{T}"/>
  /// </summary>
  internal abstract class SyncEnumerator<T> : DataEnumeratorBase, IDataEnumerator<T>, ISyncEnumerator<T>
  {
    #region Extensions

    public abstract bool ExpandGroups(DataSourceContext context);
    public abstract T ExpandGroup(DataSourceContext context, T group);
    public abstract bool CollapseGroups(DataSourceContext context);
    public abstract T CollapseGroup(DataSourceContext context, T group);
    public abstract CountResult Count(CountParameters parameters);
    public abstract GroupCountResult GroupCount(CountParameters parameters);
    public abstract StatResults GetStatValues(StatParameters parameters);
    public abstract bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount);
    #endregion Extensions

    protected sealed override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      // Sealed so subclasses cannot override it; any call that reaches it throws
      // NotSupportedException.
      throw new NotSupportedException();
    }

    #region ISyncEnumerator Members

    public virtual bool JumpMoveAndFetch(JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      ICollection<T> lFetchedItems;
      // Runs whichever typed overload the subclass provides and converts its collection with
      // DataUtils.ConvertToNonGeneric. Subclasses that forward both overloads themselves, as
      // SyncParentEnumerator does, bypass this adapter.
      var lResult = this.JumpMoveAndFetch(parameters, out actualMoveCount, out lFetchedItems, out endPosition, out endPositionOffset, out totalCount);
      fetchedItems = DataUtils.ConvertToNonGeneric<T>(lFetchedItems);
      return lResult;
    }
    #endregion
  }
}
