using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Allows one get-next call at a time. IsGettingNext is true while a call is pending, and
  /// GetNextCompleted is raised when it drops back to false.
  /// </summary>
  internal abstract class DataRangeEnumeratorBase : IDataRangeEnumerator
  {
    #region PROTECTED CONSTRUCTORS

    protected DataRangeEnumeratorBase()
    {
    }

    #endregion 

    #region PUBLIC PROPERTIES

    public bool IsGettingNext
    {
      get
      {
        return m_isGettingNext;
      }
      // The event is raised only when the value changes to false.
      private set
      {
        if( value != m_isGettingNext )
        {
          m_isGettingNext = value;

          if( !value )
          {
            this.OnGetNextCompleted( EventArgs.Empty );
          }
        }
      }
    }

    #endregion

    #region PROTECTED PROPERTIES

    protected virtual bool HasMore
    {
      get
      {
        return ( !m_disposed );
      }
    }

    #endregion 

    #region PUBLIC EVENTS

    public event EventHandler GetNextCompleted;

    #endregion 

    #region PUBLIC METHODS

    public abstract void Reset();

    private void OnGetNextCompleted( EventArgs e )
    {
      if( GetNextCompleted != null )
      {
        GetNextCompleted( this, e );
      }
    }

    /// <summary>
    /// Throws if disposed or if a call is already pending. When there is nothing more, the call
    /// completes at once with an empty GetNextResult and IsGettingNext is left unchanged.
    /// </summary>
    public IAsyncResult BeginGetNext( AsyncCallback callback, object state )
    {
      CheckState();

      AsyncResult call;

      if( !HasMore )
      {
        call = new AsyncResult( GetNextCallId, callback, state );
        call.StartSync( new GetNextResult() );
      }
      else
      {
        // The flag is cleared before the caller's callback runs, so the callback can start the
        // next call without CheckGetNext throwing.
        AsyncCallback internalCb = ( ar ) =>
          {
            IsGettingNext = false;
            if( callback != null )
            {
              callback( ar );
            }
          };

        call = new AsyncResult( GetNextCallId, internalCb, state );

        try
        {
          // The flag is set before Start, so a callback that runs during Start still clears it.
          IsGettingNext = true;
          call.Start( BeginGetNextCore, ( par, iar ) => new DependentCallResult( EndGetNextCore( iar ) ) );
        }
        catch( Exception )
        {
          // The flag is cleared if Start throws, so the enumerator does not stay locked as
          // pending.
          IsGettingNext = false;
          throw;
        }
      }

      return call;
    }

    public GetNextResult EndGetNext( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetNextCallId );
      return asyncResult.GetCallResult<GetNextResult>();
    }

    protected void CheckState()
    {
      CheckDisposed();
      CheckGetNext();
    }

    private void CheckDisposed()
    {
      if( m_disposed )
        throw new ObjectDisposedException( "The current enumerator has been disposed." );
    }

    private void CheckGetNext()
    {
      if( m_isGettingNext )
        throw new InvalidOperationException( "The enumerator is currently moving next." );
    }

    // Implement IDisposable.
    // Do not make this method virtual.
    // A derived class should not be able to override this method.
    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    #endregion PUBLIC METHODS

    #region PROTECTED METHODS

    protected abstract IAsyncResult BeginGetNextCore( AsyncCallback callback, object state );
    protected abstract GetNextResult EndGetNextCore( IAsyncResult asyncResult );


    // Protected implementation of Dispose pattern.
    protected virtual void Dispose( bool disposing )
    {
      GetNextCompleted = null;
      m_disposed = true;
    }

    #endregion PROTECTED METHODS

    #region PRIVATE FIELDS

    private bool m_isGettingNext;
    private readonly static Guid GetNextCallId = DataUtils.CreateCallId();
    private bool m_disposed;
    #endregion PRIVATE FIELDS

    #region PUBLIC METHOD

    // Use C# destructor syntax for finalization code.
    // This destructor will run only if the Dispose method
    // does not get called.
    // It gives your base class the opportunity to finalize.
    // Do not provide destructors in types derived from this class.
    ~DataRangeEnumeratorBase()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // readability and maintainability.
      Dispose( false );
    }

    #endregion PUBLIC METHOD
  }
}
