/*
 * Wraps an asynchronous child enumerator so that every Begin call finishes before it returns. Each
 * Begin method starts the matching operation through the base class with no callback, and Wait
 * blocks until the child's wait handle signals. The child's End result is then handed to the outer
 * AsyncResult through StartSync. The End methods check the call id and read that stored result
 * back. Dispose sets a flag that Wait polls, so a blocked Begin call can give up.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Xceed.Wpf.Data
{
  internal class FullySyncAsyncEnumerator<T> : AsyncParentEnumerator<T>
  {
    /// <summary>
    /// Interval between checks of m_disposed in Wait; a Dispose made while a Begin call is blocked
    /// is noticed within about this long.
    /// </summary>
    private static readonly TimeSpan WaitTimeOut = TimeSpan.FromSeconds( 1 );
    /// <summary>
    /// One id per operation, passed to each result and checked by ValidateCallEnd, so each End
    /// method can verify the result came from its own Begin method.
    /// </summary>
    private static readonly Guid CountCallId = DataUtils.CreateCallId();
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid GroupCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStatValuesCallId = DataUtils.CreateCallId();

    /// <summary>
    /// Written by Dispose and read by whichever thread is blocked in Wait.
    /// </summary>
    private bool m_disposed;

    internal FullySyncAsyncEnumerator( IAsyncEnumerator childEnumerator )
      : base( childEnumerator )
    {
    }

    public sealed override bool IsFullySynchronized
    {
      get
      {
        return true;
      }
    }

    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = new AsyncResult( CountCallId, userCallback, asyncState );

      // No callback or state goes to the child because completion is awaited right here; the
      // user's callback and state stay with the outer result.
      var childResult = base.BeginCount( parameters, null, null );

      // When Wait returns false because of disposal, StartSync is skipped and the result is
      // returned without being started.
      if( this.Wait( childResult ) )
      {
        result.StartSync( base.EndCount( childResult ) );
      }

      return result;
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( CountCallId );

      return asyncResult.GetCallResult<CountResult>();
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );

      var childResult = base.BeginJumpMoveAndFetch( parameters, null, null );

      if( this.Wait( childResult ) )
      {
        result.StartSync( base.EndJumpMoveAndFetch( childResult ) );
      }

      return result;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      ( ( AsyncResultBase )jumpMoveAndFetchAsyncResult ).ValidateCallEnd( JumpMoveAndFetchCallId );

      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = new AsyncResult( GroupCountCallId, userCallback, asyncState );

      var childResult = base.BeginGroupCount( parameters, null, null );

      if( this.Wait( childResult ) )
      {
        result.StartSync( base.EndGroupCount( childResult ) );
      }

      return result;
    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GroupCountCallId );

      return asyncResult.GetCallResult<GroupCountResult>();
    }

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = new AsyncResult( GetStatValuesCallId, userCallback, asyncState );

      var childResult = base.BeginGetStatValues( parameters, null, null );

      if( this.Wait( childResult ) )
      {
        result.StartSync( base.EndGetStatValues( childResult ) );
      }

      return result;
    }

    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetStatValuesCallId );

      return asyncResult.GetCallResult<StatResults>();
    }

    protected override void Dispose( bool disposing )
    {
      // Set before base disposal, so a concurrent Wait stops at its next timeout.
      m_disposed = true;

      base.Dispose( disposing );
    }

    /// <summary>
    /// Returns true once the handle signals. On each one-second timeout it returns false if
    /// disposed. With no signal and no dispose it keeps blocking.
    /// </summary>
    private bool Wait( IAsyncResult asyncResult )
    {
      WaitHandle waitHandle = asyncResult.AsyncWaitHandle;
      while( !waitHandle.WaitOne( FullySyncAsyncEnumerator<T>.WaitTimeOut ) )
      {
        if( m_disposed )
        {
          return false;
        }
      }

      return true;
    }
  }
}
