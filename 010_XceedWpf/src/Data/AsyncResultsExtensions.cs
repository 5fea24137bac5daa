/*
 * Helpers for the asynchronous Begin/End pattern. They cast IAsyncResult references to the
 * concrete result types, check that a result belongs to the expected call and has completed, and
 * extract the nested child result, the call context or the result data with a type check. Every
 * validation failure goes through ThrowAsyncValidationError, so callers get an ArgumentException
 * that names what was wrong. Other helpers read the direction of the expected move and fetch, wrap
 * a ready result in a synchronously started AsyncResult, and insist that a child call finished
 * synchronously.
 */
using System;
using System.Globalization;

namespace Xceed.Wpf.Data
{
  internal static class AsyncResultsExtensions
  {
    internal static AsyncResult CastAsyncResult( this IAsyncResult asyncResult )
    {
      // The as-cast gives null both for a null reference and for another type, so both end in the
      // same ArgumentException. ThrowAsyncValidationError never returns, so the return below runs
      // only on success.
      AsyncResult result = asyncResult as AsyncResult;

      if( result == null )
      {
        ThrowAsyncValidationError( "The IAsyncResult is not an AsyncResult instance." );
      }

      return result;
    }

    internal static AsyncResultBase CastAsyncResultBase( this IAsyncResult asyncResult )
    {
      AsyncResultBase result = asyncResult as AsyncResultBase;

      if( result == null )
      {
        ThrowAsyncValidationError( "The IAsyncResult is not an AsyncResultBase instance." );
      }

      return result;
    }

    internal static ContextAsyncResult CastContextAsyncResult( this IAsyncResult asyncResult )
    {
      ContextAsyncResult result = asyncResult as ContextAsyncResult;

      if( result == null )
      {
        ThrowAsyncValidationError( "The IAsyncResult is not a ContextAsyncResult instance." );
      }

      return result;
    }

    public static T CastIAsyncResult<T>( this IAsyncResult asyncResult ) where T : IAsyncResult
    {
      if( !typeof( T ).IsAssignableFrom( asyncResult.GetType() ) )
      {
        ThrowAsyncValidationError( string.Format( "The IAsyncResult is not a {0} instance.", typeof( T ).Name ) );
      }

      return ( T )asyncResult;
    }

    public static void ValidateCallEnd( this AsyncResultBase asyncResult, object callId )
    {
      // The call-id check runs before the completion check, so a result from another call is
      // reported as such even while it is unfinished.
      if( !asyncResult.UseCallId( callId ) )
      {
        ThrowAsyncValidationError( "The reference does not belong to the expected call." );
      }

      if( !asyncResult.IsCompleted )
      {
        ThrowAsyncValidationError( "The operation is not complete." );
      }
    }

    public static void ValidateCallEnd( this IAsyncResult asyncResult, object callId )
    {
      // Throws ArgumentException when the reference is not an AsyncResultBase, before any call-id
      // or completion check.
      asyncResult.CastAsyncResultBase().ValidateCallEnd( callId );
    }

    public static bool UseCallId( this IAsyncResult asyncResult, object callId )
    {
      AsyncResultBase asyncResultBase = asyncResult as AsyncResultBase;

      // A reference of any other type counts as not belonging to the call, rather than causing an
      // exception.
      return ( asyncResultBase != null ) && asyncResultBase.UseCallId( callId );
    }

    public static bool UseCallId( this AsyncResultBase asyncResult, object callId )
    {
      // A null callId matches any result, so passing null skips the ownership check and leaves
      // only the completion check in ValidateCallEnd.
      if( callId != null )
        return asyncResult.CallId.Equals( callId );

      return true;
    }

    public static T GetLastAsyncResult<T>( this IAsyncResult parentAsyncResult ) where T : IAsyncResult
    {
      AsyncResult asyncResult = parentAsyncResult.CastAsyncResult();
      string actualTypeName = null;

      // A missing child result is reported with "null" as its actual type; otherwise the child's
      // type must be T or derive from or implement it.
      if( asyncResult.LastIAsyncResult == null )
      {
        actualTypeName = "null";
      }
      else if( !typeof( T ).IsAssignableFrom( asyncResult.LastIAsyncResult.GetType() ) )
      {
        actualTypeName = asyncResult.LastIAsyncResult.GetType().Name;
      }

      if( actualTypeName != null )
      {
        ThrowAsyncValidationError( string.Format( CultureInfo.CurrentCulture, "The child AsyncResult is not of the expected type. Expected={0}, Actual={1} )", typeof( T ), actualTypeName ) );
      }

      return ( T )asyncResult.LastIAsyncResult;
    }

    public static T GetCallContext<T>( this IAsyncResult parentAsyncResult )
    {
      ContextAsyncResult asyncResult = parentAsyncResult.CastContextAsyncResult();
      string actualTypeName = null;

      if( !typeof( T ).IsAssignableFrom( asyncResult.CallContext.GetType() ) )
      {
        actualTypeName = asyncResult.CallContext.GetType().Name;
      }

      if( actualTypeName != null )
      {
        ThrowAsyncValidationError( string.Format( CultureInfo.CurrentCulture, "The CallContext is not of the expected type. Expected={0}, Actual={1} )", typeof( T ), actualTypeName ) );
      }

      return ( T )asyncResult.CallContext;
    }

    public static int GetMoveUnit( this MoveAndFetchAsyncResult asyncResult )
    {
      return DataUtils.GetUnit( asyncResult.ExpectedMoveCount );
    }

    public static int GetFetchUnit( this MoveAndFetchAsyncResult asyncResult )
    {
      return DataUtils.GetUnit( asyncResult.ExpectedFetchCount );
    }

    public static bool IsMovingForward( this MoveAndFetchAsyncResult asyncResult )
    {
      // Zero is rejected because it has no direction; any positive count means forward, any
      // negative count backward.
      if( asyncResult.ExpectedMoveCount == 0 )
        throw new InvalidOperationException( "No moves were made with this operation." );

      return asyncResult.ExpectedMoveCount > 0;
    }

    public static bool IsFetchingForward( this MoveAndFetchAsyncResult asyncResult )
    {
      if( asyncResult.ExpectedFetchCount == 0 )
        throw new InvalidOperationException( "No fetches were made with this operation." );

      return asyncResult.ExpectedFetchCount > 0;
    }

    public static JumpMoveAndFetchParameters GetParameters( this JumpMoveAndFetchAsyncResult asyncResult )
    {
      // Rebuilds the parameters from the values the async result stored, so the same jump, move
      // and fetch request can be issued again.
      return new JumpMoveAndFetchParameters( asyncResult.SourcePosition, asyncResult.ExpectedMoveCount, asyncResult.ExpectedFetchCount, asyncResult.Context );
    }

    /// <summary>
    /// Wraps an already computed result in an AsyncResult started through StartSync, for
    /// enumerators that answer a Begin call without asynchronous work.
    /// </summary>
    internal static AsyncResult ExecuteSync( Guid callId, AsyncCallback userCallback, object asyncState, DataEnumeratorResult result )
    {
      AsyncResult asyncResult = new AsyncResult( callId, userCallback, asyncState );
      asyncResult.StartSync( result );

      return asyncResult;
    }

    public static T GetCallResult<T>( this IAsyncResult asyncResult )
    {
      AsyncResult result = asyncResult.CastAsyncResult();

      // A null result passes the type check and is cast to T as is.
      if( ( result.LastResultData != null ) && ( !typeof( T ).IsAssignableFrom( result.LastResultData.GetType() ) ) )
      {
        ThrowAsyncValidationError( "The call result is not of the expected type." );
      }

      return ( T )result.LastResultData;
    }

    public static T EnsureSyncness<T>( this T asyncResult ) where T : IAsyncResult
    {
      if( asyncResult == null )
        throw new ArgumentNullException( "asyncResult" );

      // Both flags are required, so a result that completed but not synchronously is rejected too.
      // The same instance is returned so the check can be chained.
      if( !asyncResult.IsCompleted || !asyncResult.CompletedSynchronously )
        throw new InvalidOperationException( "The child must always execute synchronously." );

      return asyncResult;
    }

    private static void ThrowAsyncValidationError( string details )
    {
      // A null detail becomes an empty string so the message keeps its fixed prefix.
      if( details == null )
      {
        details = string.Empty;
      }

      throw new ArgumentException( string.Format( CultureInfo.CurrentCulture, "The specified IAsyncResult reference is invalid. {0}", details ) );
    }
  }
}
