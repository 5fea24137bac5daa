/*
 * Runs chains of dependent asynchronous calls behind one IAsyncResult, and carries the validated
 * results of move-and-fetch enumeration requests. AsyncResult keeps a queue of DependentCall
 * entries. Start runs the head call, and each completion passes through that call's intermediate
 * callback. The callback can replace the head with a follow-up call or let it be removed, and its
 * result data feeds the next call. When the queue empties, the final data is stored, any wait
 * handle is signaled and the user callback fires. MoveAndFetchResult checks that requested and
 * actual move and fetch counts, end offset and total count agree, and JumpMoveAndFetchResult first
 * derives bound distances and counts from jumps that start outside the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xceed.Wpf.Data.Collections;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// IsCompleted turns true only after the whole queue has drained through AsyncCallCompleted, or
  /// after SetResult completed it directly with an empty queue.
  /// </summary>
  [DebuggerNonUserCodeAttribute()]
  internal class AsyncResult : AsyncResultBase
  {
    /// <summary>
    /// Invoked by FireCallback at completion; may be null, in which case completion is only
    /// observable through IsCompleted or the wait handle.
    /// </summary>
    private AsyncCallback m_userCallback;
    private object m_asyncState;
    /// <summary>
    /// Null until the first inner completion is processed or SetResult runs, which is what keeps
    /// IsCompleted false before Start. Once set, it stays true only while every inner result seen
    /// so far completed synchronously.
    /// </summary>
    private bool? m_completedSynchronously;
    /// <summary>
    /// Created lazily by AsyncWaitHandle and signaled when the chain completes; it stays null if no
    /// caller ever asks for it.
    /// </summary>
    private ManualResetEvent m_waitHandle;

    /// <summary>
    /// Pending calls in execution order; index 0 is the call currently running. The list becoming
    /// empty is the completion signal used by IsCompleted and AsyncCallCompleted.
    /// </summary>
    private readonly System.Collections.Generic.List<DependentCall> m_dependentCalls = new System.Collections.Generic.List<DependentCall>();

    internal AsyncResult(Guid callId, AsyncCallback userCallback, object asyncState)
      : base(callId)
    {
      m_userCallback = userCallback;
      m_asyncState = asyncState;
    }

    public override object AsyncState
    {
      get
      {
        return m_asyncState;
      }
    }

    /// <summary>
    /// Holds the ResultData of the last DependentCallResult in the chain, or the value passed to
    /// SetResult; null when the last call had no intermediate callback.
    /// </summary>
    public object LastResultData { get; set; }

    public override WaitHandle AsyncWaitHandle
    {
      get
      {
        if( m_waitHandle == null )
        {
          // Creating the handle in the current completion state means a handle requested after
          // completion is already signaled. One requested earlier is set later by
          // AsyncCallCompleted or SetResult.
          m_waitHandle = new ManualResetEvent( this.IsCompleted );
        }

        return m_waitHandle;
      }
    }

    public override bool CompletedSynchronously
    {
      get
      {
        // A pending result (null flag) reports false.
        return m_completedSynchronously ?? false;
      }
    }

    public bool HasDependentCalls
    {
      get
      {
        return ( m_dependentCalls.Count > 0 );
      }
    }

    public override bool IsCompleted
    {
      get 
      {
        // An empty queue alone is not enough, because the queue is also empty before Start; the
        // non-null flag shows that completion was actually processed.
        return ( ( m_dependentCalls.Count == 0 ) && ( m_completedSynchronously != null ) );
      }
    }

    /// <summary>
    /// The inner IAsyncResult of the final call in the chain; SetResult leaves it unset.
    /// </summary>
    internal IAsyncResult LastIAsyncResult { get; private set; }

    /// <summary>
    /// Matches the AsyncCall signature but does no work. It builds an already-completed
    /// CustomAsyncResult marked as not synchronous and invokes the callback immediately on the
    /// calling thread, so the chain finishes inside this call while reporting
    /// CompletedSynchronously false.
    /// </summary>
    private static IAsyncResult BeginFakeAsyncCall( AsyncCallback callback, object asyncState )
    {
      CustomAsyncResult asyncResult = new CustomAsyncResult( Guid.Empty, asyncState );
      // No wait handle exists yet on this fresh result, so setting it has no effect here.
      asyncResult.Complete( false, true );

      callback( asyncResult );
      return asyncResult;
    }

    /// <summary>
    /// The callback handed to every inner call. Synchronous completions are skipped because whoever
    /// received that IAsyncResult as a return value (Start or the loop in AsyncCallCompleted)
    /// processes it itself; handling it here too would advance the queue twice.
    /// </summary>
    private void AsyncCallback( IAsyncResult asyncResult )
    {
      if( asyncResult.CompletedSynchronously )
      {
        return;
      }

      AsyncCallCompleted( asyncResult );
    }

    /// <summary>
    /// Processes the completion of the head call, then starts the next queued call. It loops rather
    /// than recursing while the next calls complete synchronously. When a call goes asynchronous,
    /// the loop exits and AsyncCallback re-enters here later. Precondition: the queue is not empty.
    /// </summary>
    private void AsyncCallCompleted( IAsyncResult asyncResult )
    {
      IAsyncResult innerAsyncResult = asyncResult;

      while( innerAsyncResult != null )
      {
        // Accumulates with AND: if the first call completes synchronously and the second does not,
        // the flag becomes false and stays false.
        m_completedSynchronously = ( m_completedSynchronously ?? true ) && innerAsyncResult.CompletedSynchronously;

        // Handle any dependent call that could follow this async call.
        DependentCallResult dependentCallResult = null;

        // The head entry is the call that produced innerAsyncResult. Without an intermediate
        // callback, no follow-up call can be chained and the next call receives null data.
        if( m_dependentCalls[ 0 ].IntermediateCallback != null )
        {
          dependentCallResult = m_dependentCalls[ 0 ].IntermediateCallback( this, innerAsyncResult );
        }

        // Handle the next dependent call as specified by the intermediate callback if any.
        if( ( dependentCallResult != null ) && ( dependentCallResult.NextCall != null ) )
        {
          // Replacing the head rather than inserting keeps the rest of the queue after it. With
          // queue [A, B], if A's callback returns next call C, the queue becomes [C, B], so C runs
          // before B.
          m_dependentCalls[ 0 ] = dependentCallResult.NextCall;
        }
        else
        {
          // No follow-up call was supplied, so the finished call is dropped and the next queued
          // call, if any, becomes the head.
          m_dependentCalls.RemoveAt( 0 );
        }

        if( m_dependentCalls.Count > 0 )
        {
          // Execute nested call.
          object resultData = ( dependentCallResult != null ? dependentCallResult.ResultData : null );
          // The ResultData from the previous intermediate callback is passed as the object
          // argument of the next call.
          IAsyncResult dependentAsyncResult = m_dependentCalls[ 0 ].AsyncCall( new AsyncCallback( this.AsyncCallback ), resultData );

          m_completedSynchronously = ( m_completedSynchronously ?? true ) && dependentAsyncResult.CompletedSynchronously;
          // A null value ends the loop for an asynchronous call; its completion arrives through
          // AsyncCallback, which calls back into this method.
          innerAsyncResult = ( dependentAsyncResult.CompletedSynchronously ? dependentAsyncResult : null );
        }
        else
        {
          //Request is fully completed on this thread.
          LastResultData = ( dependentCallResult != null ? dependentCallResult.ResultData : null );
          // Recorded before the wait handle and user callback so that code woken by either sees
          // the final results.
          LastIAsyncResult = innerAsyncResult;

          innerAsyncResult = null;

          // Only a handle that was already requested needs setting; a later request creates one
          // already signaled because IsCompleted is now true.
          if( m_waitHandle != null )
          {
            m_waitHandle.Set();
          }

          // Fired last, after every completion field is set, so the callback observes IsCompleted
          // true.
          this.FireCallback();
        }
      }
    }

    /// <summary>
    /// Completes without running any call. The queue must be empty, otherwise DataInternalException
    /// is thrown. Setting the flag makes IsCompleted true because the queue is already empty.
    /// </summary>
    private void SetResult( object resultData, bool isSync )
    {
      if( m_dependentCalls.Count != 0 )
      {
        throw new DataInternalException();
      }

      this.m_completedSynchronously = isSync;
      this.LastResultData = resultData;

      if( m_waitHandle != null )
      {
        m_waitHandle.Set();
      }

      this.FireCallback();
    }

    internal void FireCallback()
    {
      if( m_userCallback != null )
      {
        m_userCallback( this );
      }
    }

    /// <summary>
    /// Appends to the end of the queue. Calls added before Start run after the first one, in the
    /// order they were added.
    /// </summary>
    internal void AddDependentCall( Func<AsyncCallback, object, IAsyncResult> asyncCall, Func<AsyncResult, IAsyncResult, DependentCallResult> intermediateCallback )
    {
      this.AddDependentCall( new DependentCall( asyncCall, intermediateCallback ) );
    }

    internal void AddDependentCall( DependentCall dependentCall )
    {
      // A null DependentCall would fail later when AsyncCallCompleted dereferences the head, so it
      // is rejected here.
      if( dependentCall == null )
        throw new ArgumentNullException( "dependentCall" );

      m_dependentCalls.Add( dependentCall );
    }

    internal void Start( Func<AsyncCallback, object, IAsyncResult> asyncCall, Func<AsyncResult, IAsyncResult, DependentCallResult> intermediateCallback )
    {
      this.Start( new DependentCall( asyncCall, intermediateCallback ) );
    }

    /// <summary>
    /// For starting a chain from a single call: the queue must be empty, and further calls can
    /// still be appended afterwards.
    /// </summary>
    internal void Start( DependentCall dependentCall )
    {
      if( dependentCall == null )
        throw new ArgumentNullException( "dependentCall" );

      if( m_dependentCalls.Count != 0 )
      {
        throw new DataInternalException();
      }

      this.AddDependentCall( dependentCall );
      this.Start();
    }

    /// <summary>
    /// Runs whatever is queued; throws DataInternalException on an empty queue. The first call gets
    /// null as its data argument.
    /// </summary>
    internal void Start()
    {
      if( m_dependentCalls.Count <= 0 )
      {
        throw new DataInternalException();
      }

      //execute first call.
      IAsyncResult asyncResult = m_dependentCalls[ 0 ].AsyncCall( new AsyncCallback( this.AsyncCallback ), null );

      // AsyncCallback ignores synchronous completions, so a first call that finished inline must
      // be processed here on the calling thread.
      if( asyncResult.CompletedSynchronously )
      {
        this.AsyncCallCompleted( asyncResult );
      }
    }

    // Complete asynchronously.
    internal void StartAsync( object resultData )
    {
      // Completes at once with resultData but reports CompletedSynchronously false.
      this.SetResult( resultData, false );
    }

    /// <summary>
    /// Both branches complete within this call and require an empty queue. With runOnUIThread true,
    /// completion goes through BeginFakeAsyncCall and AsyncCallCompleted, so LastIAsyncResult is
    /// also set. Otherwise SetResult stores resultData directly. Either way CompletedSynchronously
    /// ends up false.
    /// </summary>
    internal void Start( object resultData, bool runOnUIThread )
    {
      if( runOnUIThread )
      {
        this.Start( BeginFakeAsyncCall, ( parentAr, ar ) =>
          {
            return new DependentCallResult( resultData );
          } );
      }
      else
      {
        this.StartAsync( resultData );
      }
    }

    // Complete synchronously.
    internal void StartSync( object resultData )
    {
      // Completes at once with resultData and reports CompletedSynchronously true.
      this.SetResult( resultData, true );
    }
  }




  /// <summary>
  /// CallId identifies the request; BeginFakeAsyncCall uses Guid.Empty.
  /// </summary>
  internal abstract class AsyncResultBase : IAsyncResult
  {
    protected AsyncResultBase( Guid callId )
    {
      this.CallId = callId;
    }

    public Guid CallId { get; private set; }

    #region IAsyncResult

    public abstract object AsyncState { get; }

    public abstract WaitHandle AsyncWaitHandle { get; }

    public abstract bool CompletedSynchronously { get; }

    public abstract bool IsCompleted { get; }

    #endregion IAsyncResult
  }

  /// <summary>
  /// Adds a CallContext slot that is not read anywhere in the shown code.
  /// </summary>
  internal class ContextAsyncResult : AsyncResult
  {
    internal ContextAsyncResult( Guid callId, AsyncCallback userCallback, object asyncState )
      : base( callId, userCallback, asyncState )
    {
    }

    internal object CallContext { get; set; }
  }

  /// <summary>
  /// Completion state is set only through Complete and no callback is invoked by the class itself;
  /// disposal releases the lazily created wait handle.
  /// </summary>
  internal class CustomAsyncResult : AsyncResultBase, IDisposable
  {
    private bool m_disposed = false;
    private object m_asyncState;
    private bool m_completedSynchronously;
    private bool m_isCompleted;
    private ManualResetEvent m_waitHandle;

    internal CustomAsyncResult( Guid callId, object asyncState )
      : base( callId )
    {
      m_asyncState = asyncState;
    }

    public override object AsyncState
    {
      get
      {
        return m_asyncState;
      }
    }

    public override WaitHandle AsyncWaitHandle
    {
      get
      {
        if( m_waitHandle == null )
        {
          // Initial state mirrors m_isCompleted, so a handle requested after Complete is already
          // signaled.
          m_waitHandle = new ManualResetEvent( this.IsCompleted );
        }

        return m_waitHandle;
      }
    }

    public override bool CompletedSynchronously
    {
      get
      {
        return m_completedSynchronously;
      }
    }

    public override bool IsCompleted
    {
      get 
      {
        return m_isCompleted;
      }
    }

    /// <summary>
    /// Passing setWaitHandle false records completion without signaling, leaving the signal to a
    /// later SetWaitHandle call.
    /// </summary>
    public virtual void Complete( bool synchronously, bool setWaitHandle )
    {
      m_isCompleted = true;
      m_completedSynchronously = synchronously;

      if( setWaitHandle )
      {
        this.SetWaitHandle();
      }
    }

    /// <summary>
    /// Does nothing if no handle was ever requested.
    /// </summary>
    internal void SetWaitHandle()
    {
      if( m_waitHandle != null )
      {
        m_waitHandle.Set();
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    /// <summary>
    /// m_disposed makes repeated calls harmless; with disposing false, the instance is only marked
    /// disposed.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      if( !m_disposed )
      {
        if( disposing )
        {
          if( m_waitHandle != null )
            ( (IDisposable)m_waitHandle ).Dispose();
        }

        m_disposed = true;
      }
    }

    #endregion
  }

  /// <summary>
  /// AsyncCall is required; IntermediateCallback is optional and, when present, decides what data
  /// and follow-up call come after this one.
  /// </summary>
  [DebuggerNonUserCodeAttribute()]
  internal class DependentCall
  {
    internal DependentCall( Func<AsyncCallback, object, IAsyncResult> asyncCall, Func<AsyncResult, IAsyncResult, DependentCallResult> intermediateCallback )
    {
      if( asyncCall == null )
        throw new ArgumentNullException( "asyncCall" );

      this.AsyncCall = asyncCall;
      this.IntermediateCallback = intermediateCallback;
    }

    public Func<AsyncCallback, Object, IAsyncResult> AsyncCall { get; private set; }

    public Func<AsyncResult, IAsyncResult, DependentCallResult> IntermediateCallback { get; private set; }
  }

  /// <summary>
  /// ResultData becomes either the data argument of the next queued call or the chain's
  /// LastResultData. A non-null NextCall replaces the current head of the queue.
  /// </summary>
  [DebuggerNonUserCodeAttribute()]
  internal class DependentCallResult
  {
    /// <summary>
    /// A step that ends the chain with no result data.
    /// </summary>
    internal DependentCallResult()
      : this( null )
    {
    }

    internal DependentCallResult( object data )
      : this( data, null, null )
    {
    }

    internal DependentCallResult( object data,
                                  Func<AsyncCallback, Object, IAsyncResult> nextDependentAsyncCall,
                                  Func<AsyncResult, IAsyncResult, DependentCallResult> nextDependentIntermediateCallback )
    {
      // An intermediate callback with no async call to attach it to is rejected; with neither,
      // NextCall stays null and the chain just advances.
      if( ( nextDependentAsyncCall == null ) && ( nextDependentIntermediateCallback != null ) )
        throw new DataInternalException();

      this.ResultData = data;

      if( nextDependentAsyncCall != null )
      {
        this.NextCall = new DependentCall( nextDependentAsyncCall, nextDependentIntermediateCallback );
      }
      else
        this.NextCall = null;
    }

    /// <summary>
    /// nextCall may be null, which ends this branch just as the data-only constructor does.
    /// </summary>
    internal DependentCallResult( object data, DependentCall nextCall )
    {
      this.ResultData = data;
      this.NextCall = nextCall;
    }

    public object ResultData { get; private set; }

    public DependentCall NextCall { get; private set; }
  }

  /// <summary>
  /// Carries the jump parameters, including the source position and context, for use when building
  /// a JumpMoveAndFetchResult from this async result.
  /// </summary>
  internal class JumpMoveAndFetchAsyncResult : MoveAndFetchAsyncResult
  {
    internal JumpMoveAndFetchAsyncResult( Guid callId, AsyncCallback userCallback, object asyncState, JumpMoveAndFetchParameters parameters )
      : base( callId,
              userCallback,
              asyncState,
              parameters.ApproximateMove,
              parameters.ExpectedMoveCount,
              parameters.ExpectedFetchCount )
    {
      this.SourcePosition = parameters.SourcePosition;
      this.Context = parameters.Context;
    }

    public SourcePosition SourcePosition { get; private set; }

    public DataSourceContext Context { get; private set; }
  }

  /// <summary>
  /// Stores what was requested (move and fetch counts, approximate flag) so results can be checked
  /// against it.
  /// </summary>
  internal class MoveAndFetchAsyncResult : AsyncResult, IMoveAndFetchAsyncResult
  {
    internal MoveAndFetchAsyncResult(
      Guid callId,
      AsyncCallback userCallback,
      object asyncState,
      bool approximateMove,
      long expectedMoveCount,
      int expectedFetchCount )
      : base( callId, userCallback, asyncState )
    {
      this.ApproximateMove = approximateMove;
      this.ExpectedMoveCount = expectedMoveCount;
      this.ExpectedFetchCount = expectedFetchCount;
    }

    #region IMoveAndFetchAsyncResult Members

    public bool ApproximateMove { get; private set; }
    public long ExpectedMoveCount { get; private set; }
    public int ExpectedFetchCount { get; private set; }

    #endregion IMoveAndFetchAsyncResult Members
  }

  internal class CountResult : DataEnumeratorResult
  {
    public CountResult( EstimateInt64 count )
    {
      this.Count = count;
    }

    public EstimateInt64 Count { get; private set; }
  }

  /// <summary>
  /// Common base for enumerator results; it has no members.
  /// </summary>
  internal abstract class DataEnumeratorResult
  {
    protected DataEnumeratorResult()
    {
    }
  }

  internal class GetCountResult : DataEnumeratorResult
  {
    internal GetCountResult( long count )
    {
      this.Count = count;
    }

    internal long Count { get; private set; }
  }

  internal class GetCurrentResult : DataEnumeratorResult
  {
    internal GetCurrentResult( object current )
    {
      this.Current = current;
    }

    internal object Current { get; private set; }
  }

  /// <summary>
  /// CurrentTyped casts back the value given to the constructor.
  /// </summary>
  internal class GetCurrentResult<T> : GetCurrentResult
  {
    internal GetCurrentResult( T current )
      : base( current )
    {
    }

    internal T CurrentTyped
    {
      get
      {
        return (T)this.Current;
      }
    }
  }

  internal class GroupCountResult : DataEnumeratorResult
  {
    public GroupCountResult( System.Collections.Generic.IList<EstimateInt64> groupCounts )
    {
      this.GroupCounts = groupCounts;
    }

    public System.Collections.Generic.IList<EstimateInt64> GroupCounts { get; private set; }
  }

  /// <summary>
  /// Validates the end position and counts of a group fetch in the constructor, so an instance
  /// always satisfies these checks.
  /// </summary>
  internal class GroupFetchResult : DataEnumeratorResult
  {
    public GroupFetchResult( System.Collections.Generic.ICollection<DataPath> fetchedItems, SourcePosition endPosition, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
    {
      if( endPosition == null )
        throw new ArgumentNullException( "endPosition" );

      if( ( endPositionOffset != null ) && ( endPositionOffset.Value < 0 ) )
        throw new ArgumentException( "endPositionOffset must be greater than or equal to zero.", "endPositionOffset" );

      if( ( totalCount != null ) && ( totalCount.Value < 0 ) )
        throw new ArgumentException( "totalCount must be greater than or equal to zero.", "totalCount" );

      // fetchedItems may be null only when the end position lies outside the data.
      if( ( fetchedItems == null ) && ( !endPosition.IsOutOfBound ) )
        throw new ArgumentException( "fetchedItems cannot be null if endPosition is within bounds.", "fetchedItems" );

      // An offset one past totalCount is still accepted: with totalCount 3 the largest allowed
      // offset is 4.
      if( ( endPositionOffset != null ) && ( totalCount != null ) && ( endPositionOffset.Value > totalCount.Value + 1 ) )
      {
        throw new ArgumentException( "The specified endPositionOffset is inconsistent with totalCount.", "endPositionOffset" );
      }

      this.FetchedItems = fetchedItems;
      this.EndPositionObject = endPosition;
      this.EndPositionOffset = endPositionOffset;
      this.TotalCount = totalCount;
    }

    public System.Collections.Generic.ICollection<DataPath> FetchedItems { get; private set; }

    public SourcePosition EndPositionObject { get; private set; }

    public RelativeOffset EndPositionOffset { get; private set; }

    public EstimateInt64 TotalCount { get; private set; }
  }

  /// <summary>
  /// Adds the jump's source and end positions, and derives missing offset and count information
  /// from jumps that start at a bound.
  /// </summary>
  internal class JumpMoveAndFetchResult : MoveAndFetchResult
  {
    internal JumpMoveAndFetchResult( JumpMoveAndFetchAsyncResult asyncResult,
                                     long? actualMove,
                                     ICollection fetchedItems,
                                     bool result,
                                     SourcePosition endPosition,
                                     RelativeOffset endPositionOffset,
                                     EstimateInt64 totalCount )
      : this( asyncResult.SourcePosition,
              asyncResult.ApproximateMove,
              asyncResult.ExpectedMoveCount,
              asyncResult.ExpectedFetchCount,
              actualMove,
              fetchedItems,
              result,
              endPosition,
              endPositionOffset,
              totalCount )
    {
    }

    /// <summary>
    /// The base constructor first validates and stores the raw values; Initialize then coerces them
    /// and stores them again, overwriting the base fields.
    /// </summary>
    internal JumpMoveAndFetchResult( SourcePosition sourcePosition,
                                     bool approximateMove,
                                     long expectedMoveCount,
                                     int expectedFetchCount,
                                     long? actualMove,
                                     ICollection fetchedItems,
                                     bool result,
                                     SourcePosition endPosition,
                                     RelativeOffset endPositionOffset,
                                     EstimateInt64 totalCount )
      : base( actualMove, fetchedItems, approximateMove, expectedMoveCount, expectedFetchCount, result, endPositionOffset, totalCount )
    {
      this.Initialize( sourcePosition, approximateMove, expectedMoveCount, expectedFetchCount, actualMove, fetchedItems, result, endPosition, endPositionOffset, totalCount );
    }

    internal SourcePosition SourcePosition { get; private set; }

    internal SourcePosition EndPositionObject { get; private set; }

    /// <summary>
    /// Computes lowerBound (distance from before-first to the end position) and upperBound
    /// (distance from the end position to after-last) where they can be known. It uses them to fill
    /// in or check totalCount and endPositionOffset, both passed by reference.
    /// </summary>
    internal static void CoerceCountInformation( SourcePosition sourcePosition,
                                                 bool approximateMove,
                                                 int fetchUnit,
                                                 long? actualMove,
                                                 ICollection fetchedItem,
                                                 bool result,
                                                 SourcePosition endPosition,
                                                 ref RelativeOffset endPositionOffset,
                                                 ref EstimateInt64 totalCount )
    {
      // fetchUnit gives the fetch direction and multiplies the fetched item count into a signed
      // move.
      if( Math.Abs( fetchUnit ) != 1 )
        throw new ArgumentException( "fetchUnit must be equal to 1 or -1.", "fetchUnit" );

      if( ( actualMove == null ) && result )
      {
        throw new InvalidOperationException( "actualMove cannot not be null if the operation was successful." );
      }

      // Calculate the total bounds traversed.
      // NOTE: Boundary situation are handled by the code analysis done before.
      long? upperBound = null;
      long? lowerBound = null;

      // Ending on a bound makes the distance to that bound zero.
      if( endPosition != null )
      {
        if( endPosition.IsBeforeFirst )
        {
          lowerBound = 0;
        }
        else if( endPosition.IsAfterLast )
        {
          upperBound = 0;
        }
      }

      // upperBound and/or lowerBound might already be initialized here.
      if( ( approximateMove == false ) && ( sourcePosition != null ) && sourcePosition.IsOutOfBound && ( !object.ReferenceEquals( sourcePosition, endPosition ) ) && ( actualMove != null ) )
      {
        // Scenario:
        // Jump to bound without automatically fetching.

        long actualfetchedItemMove = 0;
        if( ( fetchedItem != null ) && ( fetchedItem.Count > 0 ) )
        {
          // On success the last fetched item is the end position, so the fetch moved count minus
          // one steps. On failure the fetch ran past its last item onto the next position, so it
          // moved count steps.
          actualfetchedItemMove = result ? fetchedItem.Count - 1 : fetchedItem.Count;
          actualfetchedItemMove *= fetchUnit;
        }

        // Example: from before-first, actualMove 1 and a failed forward fetch of 2 items ending
        // after-last gives 1 + 2 = 3, so lowerBound is 3 and upperBound is 0.
        long traversedBounds = Math.Abs( actualMove.Value + actualfetchedItemMove );

        if( sourcePosition.IsBeforeFirst )
        {
          lowerBound = traversedBounds;
        }
        else
        {
          upperBound = traversedBounds;
        }
      }

      if( ( upperBound != null ) && ( lowerBound != null ) )
      {
        // Both distances include the end position itself, hence minus one. In the example above, 3
        // + 0 - 1 gives 2 items.
        long tempCount = ( lowerBound.Value + upperBound.Value ) - 1;

        // An exact caller total must match the derived count; a null or estimated total is
        // replaced by it.
        if( ( totalCount != null ) && ( !totalCount.IsEstimate ) )
        {
          if( totalCount.Value != tempCount )
          {
            throw new ArgumentException( "totalCount is invalid.", "totalCount" );
          }
        }
        else
        {
          totalCount = tempCount;
        }
      }

      // Initialize endPositionOffset if it is null.
      if( ( upperBound != null ) || ( lowerBound != null ) )
      {
        // An exact offset is checked against the bound on the same side; a null or estimated one
        // is replaced below.
        if( ( endPositionOffset != null ) && ( !endPositionOffset.IsEstimate ) )
        {
          if( ( endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst ) && ( lowerBound != null ) )
          {
            if( endPositionOffset.Value != lowerBound.Value )
              throw new ArgumentException( "An invalid reference position was specified.", "endPositionOffset" );
          }
          else if( ( endPositionOffset.ReferencePosition == ReferencePoint.AfterLast ) && ( upperBound != null ) )
          {
            if( endPositionOffset.Value != upperBound.Value )
              throw new ArgumentException( "An invalid reference position was specified.", "endPositionOffset" );
          }
          else
          {
            // The reference point lies on the side whose bound is unknown, so the offset can only
            // be checked through an exact total.
            if( ( totalCount != null ) && ( !totalCount.IsEstimate ) )
            {
              // Example: totalCount 5 measured from before-first with upperBound 2 requires an
              // offset of 5 - 2 + 1 = 4.
              long cross = ( endPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst ) ? upperBound.Value : lowerBound.Value;
              if( endPositionOffset.Value != ( totalCount.Value - cross ) + 1 )
              {
                throw new InvalidOperationException( "An invalid totalCount or referencePosition was specified." );
              }
            }
          }
        }
        else
        {
          // lowerBound is preferred, so the offset is expressed from before-first whenever that
          // distance is known.
          if( lowerBound != null )
        {
            endPositionOffset = new RelativeOffset( lowerBound.Value, ReferencePoint.BeforeFirst );
          }
          else
          {
            endPositionOffset = new RelativeOffset( upperBound.Value, ReferencePoint.AfterLast );
          }
        }
      }
    }

    /// <summary>
    /// Coercion must come before the base Initialize so that derived counts are the ones validated
    /// and stored. DataUtils.GetUnit of the fetch count must yield 1 or -1 to pass
    /// CoerceCountInformation.
    /// </summary>
    protected void Initialize(
      SourcePosition sourcePosition,
      bool approximateMove,
      long expectedMoveCount,
      int expectedFetchCount,
      long? actualMove,
      ICollection fetchedItems,
      bool result,
      SourcePosition endPosition,
      RelativeOffset endPositionOffset,
      EstimateInt64 totalCount )
    {
      CoerceCountInformation(
        sourcePosition,
        approximateMove,
        DataUtils.GetUnit( expectedFetchCount ),
        actualMove,
        fetchedItems,
        result,
        endPosition,
        ref endPositionOffset,
        ref totalCount );

      this.Initialize(
        actualMove,
        fetchedItems,
        approximateMove,
        expectedMoveCount,
        expectedFetchCount,
        result,
        endPositionOffset,
        totalCount );

      this.SourcePosition = sourcePosition;
      this.EndPositionObject = endPosition;
    }
  }

  /// <summary>
  /// Convert keeps a null collection null, so the validation rules that depend on a missing fetch
  /// still apply.
  /// </summary>
  internal class JumpMoveAndFetchResult<T> : JumpMoveAndFetchResult
  {
    internal JumpMoveAndFetchResult( JumpMoveAndFetchAsyncResult asyncResult, long? actualMoveCount, ICollection<T> fetchedItems, bool result, SourcePosition endPosition, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
      : base( asyncResult, actualMoveCount, JumpMoveAndFetchResult<T>.Convert( fetchedItems ), result, endPosition, endPositionOffset, totalCount )
    {
    }

    internal JumpMoveAndFetchResult( SourcePosition sourcePosition, bool approximateMove, long expectedMoveCount, int expectedFetchCount, long? actualMoveCount, ICollection<T> fetchedItems, bool result, SourcePosition endPosition, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
      : base( sourcePosition, approximateMove, expectedMoveCount, expectedFetchCount, actualMoveCount, JumpMoveAndFetchResult<T>.Convert( fetchedItems ), result, endPosition, endPositionOffset, totalCount )
    {
    }

    internal ICollection<T> FetchedItems
    {
      get
      {
        return (ICollection<T>)this.FetchedObjects;
      }
    }

    private static ImmutableCollection<T> Convert( IEnumerable<T> items )
    {
      if( items == null )
        return null;

      return items.AsImmutable();
    }
  }

  /// <summary>
  /// Pairs what a move-and-fetch request asked for with what happened; Initialize rejects
  /// inconsistent combinations with DataInternalException.
  /// </summary>
  internal class MoveAndFetchResult : DataEnumeratorResult
  {

    protected internal MoveAndFetchResult( long? actualMove, ICollection fetchedObjects, bool approximateMove, long expectedMoveCount, int expectedFetchCount, bool result, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
    {
      this.Initialize(
        actualMove,
        fetchedObjects,
        approximateMove,
        expectedMoveCount,
        expectedFetchCount,
        result,
        endPositionOffset,
        totalCount );
    }

    internal long? ActualMoveCount
    {
      get
      {
        return m_actualMove;
      }
    }

    internal bool ApproximateMove
    {
      get
      {
        return m_approximateMove;
      }
    }

    internal long ExpectedMoveCount
    {
      get
      {
        return m_expectedMoveCount;
      }
    }

    internal ICollection FetchedObjects
    {
      get
      {
        return m_fetchedObjects;
      }
    }

    internal int ExpectedFetchCount
    {
      get
      {
        return m_expectedFetchCount;
      }
    }

    internal bool Result
    {
      get
      {
        return m_result;
      }
    }

    internal RelativeOffset EndPositionOffset
    {
      get
      {
        return m_endPositionOffset;
      }
    }

    internal EstimateInt64 TotalCount
    {
      get
      {
        return m_totalCount;
      }
    }

    private long? m_actualMove;
    private bool m_approximateMove;
    private long m_expectedMoveCount;
    private ICollection m_fetchedObjects;
    private int m_expectedFetchCount;
    private bool m_result;
    private RelativeOffset m_endPositionOffset;
    private EstimateInt64 m_totalCount;

    /// <summary>
    /// Validates first, then reconciles the end offset with the total count before storing every
    /// field.
    /// </summary>
    protected void Initialize( long? actualMove, ICollection fetchedObjects, bool approximateMove, long expectedMoveCount, int expectedFetchCount, bool result, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
    {
      if( IsInvalidState( expectedMoveCount, expectedFetchCount, actualMove, fetchedObjects, result, endPositionOffset, totalCount ) )
      {
        throw new DataInternalException();
      }

      //Coerce position and count information
      if( ( endPositionOffset != null ) && ( totalCount != null ) )
      {
        // On success the end offset may reach totalCount; on failure the end may sit one position
        // beyond, at totalCount plus one.
        var totalThreshold = result ? totalCount.Value : totalCount.Value + 1;

        if( endPositionOffset.Value > totalThreshold )
        {
          // An estimated total grows to fit the offset: with result true, an estimated total of 10
          // and offset 12, the total becomes an estimate of 12. With an exact total, the offset is
          // instead capped and marked as an estimate.
          if( totalCount.IsEstimate )
          {
            totalCount = new EstimateInt64( endPositionOffset.Value, true );
          }
          else
          {
            endPositionOffset = new RelativeOffset(
              new EstimateInt64( totalThreshold, true ),
              endPositionOffset.ReferencePosition );
          }
        }
      }

      m_actualMove = actualMove;
      m_approximateMove = approximateMove;
      m_expectedMoveCount = expectedMoveCount;
      m_fetchedObjects = fetchedObjects;
      m_expectedFetchCount = expectedFetchCount;
      m_result = result;
      m_endPositionOffset = endPositionOffset;
      m_totalCount = totalCount;
    }

    /// <summary>
    /// The first five rules: success needs an actual move equal to the expected one and a fetched
    /// collection. Fetched items are allowed only after a complete move. Success must coincide with
    /// exactly expectedFetchCount items fetched in its direction; for example, 3 items for an
    /// expected -3 must mean success.
    /// </summary>
    private static bool IsInvalidState( long expectedMoveCount, int expectedFetchCount, long? actualMoveCount, ICollection fetchedObjects, bool result, RelativeOffset endPositionOffset, EstimateInt64 totalCount )
    {
      //preserve invalid condition states

      bool invalid =
        ( ( ( actualMoveCount == null ) && result ) || //1
        ( !( ( actualMoveCount != null ) && ( expectedMoveCount == actualMoveCount.GetValueOrDefault() ) ) && result ) || //2
        ( ( actualMoveCount != null ) && ( expectedMoveCount != actualMoveCount.GetValueOrDefault() ) && ( fetchedObjects != null ) ) || //3
        ( ( fetchedObjects == null ) && result ) || //4
        ( ( fetchedObjects != null ) &&
          ( ( ( fetchedObjects.Count * DataUtils.GetUnit( expectedFetchCount ) ) == expectedFetchCount ) != result ) ) ); //5

      // hold on since other conditions are contingent upon these preserved conditions.
      if( !invalid )
      {
        // Exact offsets and counts cannot be negative.
        invalid =
          ( ( ( ( endPositionOffset != null ) && ( !endPositionOffset.IsEstimate ) ) && ( endPositionOffset.Value < 0 ) ) ||
          ( ( ( totalCount != null ) && ( !totalCount.IsEstimate ) ) && ( totalCount.Value < 0 ) ) );
      }

      // Process the above contingent conditions that would be affected by the preserved ones.
      if( !invalid && totalCount != null )
      {
        int? count = ( fetchedObjects != null ) ? new int?( fetchedObjects.Count ) : null;
        // The span is the number of positions the request covered; an exact total smaller than
        // span minus one cannot hold them.
        long? displacementSpan = CalculateDisplacementSpan( expectedMoveCount, expectedFetchCount, actualMoveCount, count );
        if( displacementSpan != null )
        {
          invalid = ( !totalCount.IsEstimate ) && ( totalCount.Value < displacementSpan.Value - 1 );
        }
      }

      // Otherwise, process the independent conditions.
      if( !invalid && endPositionOffset != null && totalCount != null )
      {
        // Estimated values are not compared; this mirrors the totalCount + 1 limit in
        // GroupFetchResult.
        if( ( !endPositionOffset.IsEstimate ) && ( !totalCount.IsEstimate ) )
        {
          invalid = endPositionOffset.Value > totalCount.Value + 1;
        }
      }

      return invalid;
    }

    /// <summary>
    /// With fetched items in the move's direction the span is the move plus the extra items: move 5
    /// then fetch 3 gives 5 + 2 = 7. In the opposite direction the ranges overlap, so the larger
    /// one counts: move 5 then 3 items backwards gives 5. Without a fetch collection, only the
    /// actual move counts.
    /// </summary>
    private static long? CalculateDisplacementSpan( long expectedMoveCount, int expectedFetchCount, long? actualMoveCount, int? actualFetchCount )
    {
      long? displacementSpan = null;
      if( actualFetchCount != null )
      {
        // A fetch collection is accepted by IsInvalidState only after a complete move, so the
        // expected move is the actual one here.
        displacementSpan = Math.Abs( expectedMoveCount );
        int intActualfetchedCount = actualFetchCount.Value;

        if( intActualfetchedCount > 0 )
        {
          if( DataUtils.GetUnit( expectedMoveCount ) == DataUtils.GetUnit( expectedFetchCount ) )
            displacementSpan = displacementSpan + ( intActualfetchedCount - 1 );
          else
          {
            displacementSpan = Math.Max( displacementSpan.Value, intActualfetchedCount );
          }
        }
      }
      else if( actualMoveCount != null )
      {
        displacementSpan = Math.Abs( actualMoveCount.Value );
      }

      return displacementSpan;
    }
  }

  /// <summary>
  /// Typed variant; FetchedItems casts the stored collection back to ICollection&lt;T&gt;.
  /// </summary>
  internal class MoveAndFetchResult<T> : MoveAndFetchResult
  {
    internal MoveAndFetchResult( long? actualMoveCount,
                                    ICollection<T> fetchedItems,
                                    bool approximateMove,
                                    long expectedMoveCount,
                                    int expectedFetchCount,
                                    bool result,
                                    RelativeOffset endPositionOffset,
                                    EstimateInt64 totalCount )
      : base( actualMoveCount, MoveAndFetchResult<T>.Convert( fetchedItems ), approximateMove, expectedMoveCount, expectedFetchCount, result, endPositionOffset, totalCount )
    {

    }

    internal ICollection<T> FetchedItems
    {
      get
      {
        return (ICollection<T>)this.FetchedObjects;
      }
    }

    private static ImmutableCollection<T> Convert( IEnumerable<T> items )
    {
      if( items == null )
        return null;

      return items.AsImmutable();
    }
  }
}
