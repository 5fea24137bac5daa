using System;
using System.Diagnostics;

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

    /// <summary>
    /// Relays a change of the child enumerator's data to this enumerator's listeners; decorators
    /// override it to translate the change first.
    /// </summary>
    protected virtual void ChildDataChanged( DataChangedEventArgs e )
    {
      this.RaiseDataChanged( e );
    }

    /// <summary>
    /// Releases what the enumerator owns; runs once, when the enumerator is disposed.
    /// </summary>
    protected virtual void Close()
    {
      m_closed = true;
    }

    /// <summary>
    /// Debug check that the enumerator is not used once closed.
    /// </summary>
    [Conditional( "DEBUG" )]
    protected void AssertOpenedOrAllowClosed()
    {
      Debug.Assert( !m_closed, "The enumerator is used after it was closed." );
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && !m_closed )
      {
        this.Close();
      }

      base.Dispose( disposing );
    }

    private bool m_closed;
  }
}
