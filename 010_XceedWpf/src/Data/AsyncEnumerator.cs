using System;

namespace Xceed.Wpf.Data
{
  internal abstract class AsyncEnumerator<T> : DataEnumeratorBase, IDataEnumerator<T>, IAsyncEnumerator<T>
  {
    public abstract bool IsFullySynchronized { get; }
    public abstract IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState );
    public abstract CountResult EndCount( IAsyncResult asyncResult );
    public abstract IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState );
    public abstract GroupCountResult EndGroupCount( IAsyncResult asyncResult );
    public abstract IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState );
    public abstract StatResults EndGetStatValues( IAsyncResult asyncResult );
    public abstract JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState );
    public abstract JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult );
    public abstract bool ExpandGroups(DataSourceContext context);
    public abstract T ExpandGroup(DataSourceContext context, T group);
    public abstract bool CollapseGroups(DataSourceContext context);
    public abstract T CollapseGroup(DataSourceContext context, T group);

    /// <summary>
    /// Routes the non-generic interface call to the typed override, so decorators only need to
    /// override one version.
    /// </summary>
    JumpMoveAndFetchResult IAsyncEnumerator.EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      return this.EndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult );
    }
  }
}
