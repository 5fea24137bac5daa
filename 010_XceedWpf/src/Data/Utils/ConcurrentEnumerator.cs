using System;
using System.Threading;

namespace Xceed.Wpf.Data.Utils
{
  /// <summary>
  /// Lets the enumerators below it complete on other threads: the completion callbacks of its
  /// requests and its data changes are posted to the given synchronization context (the
  /// dispatcher's), so they run on that context's thread.
  /// </summary>
  internal sealed class ConcurrentEnumerator : AsyncParentEnumerator<DataPath>
  {
    private readonly SynchronizationContext m_synchronizationContext;

    internal ConcurrentEnumerator( SynchronizationContext synchronizationContext, IAsyncEnumerator<DataPath> childEnumerator )
      : base( childEnumerator )
    {
      if( synchronizationContext == null )
        throw new ArgumentNullException( "synchronizationContext" );

      m_synchronizationContext = synchronizationContext;
    }

    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginCount( parameters, this.MarshalCallback( userCallback ), asyncState );
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginGroupCount( parameters, this.MarshalCallback( userCallback ), asyncState );
    }

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginGetStatValues( parameters, this.MarshalCallback( userCallback ), asyncState );
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginJumpMoveAndFetch( parameters, this.MarshalCallback( userCallback ), asyncState );
    }

    protected override void ChildDataChanged( DataChangedEventArgs e )
    {
      m_synchronizationContext.Post( state => base.ChildDataChanged( e ), null );
    }

    /// <summary>
    /// A callback for a request completed synchronously runs at once, on the calling thread;
    /// otherwise it is posted to the synchronization context.
    /// </summary>
    private AsyncCallback MarshalCallback( AsyncCallback userCallback )
    {
      if( userCallback == null )
        return null;

      return asyncResult =>
      {
        if( asyncResult.CompletedSynchronously )
        {
          userCallback( asyncResult );
        }
        else
        {
          m_synchronizationContext.Post( state => userCallback( asyncResult ), null );
        }
      };
    }
  }
}
