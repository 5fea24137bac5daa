/*
 * Carries an exception to event handlers, which can mark it handled and choose the
 * ErrorResultAction to take. Every constructor funnels into the four-argument one, with the action
 * defaulting to ThrowException and the retry count to 0. Exception and RetryCount cannot change
 * afterwards, while Handled and Result can.
 */
using System;

namespace Xceed.Wpf.Data
{
  public sealed class UnhandledDataExceptionEventArgs : EventArgs
  {
    internal UnhandledDataExceptionEventArgs( Exception exception )
      : this( exception, ErrorResultAction.ThrowException, 0 )
    {
    }

    internal UnhandledDataExceptionEventArgs( Exception exception, int retryCount )
      : this( exception, ErrorResultAction.ThrowException, retryCount )
    {
    }

    internal UnhandledDataExceptionEventArgs( Exception exception, ErrorResultAction defaultResult )
      : this( exception, defaultResult, 0 )
    {
    }

    internal UnhandledDataExceptionEventArgs( Exception exception, ErrorResultAction defaultResult, int retryCount )
    {
      this.Exception = exception;
      this.Result = defaultResult;
      this.RetryCount = retryCount;
    }

    public bool Handled
    {
      get;
      set;
    }

    public ErrorResultAction Result
    {
      get;
      set;
    }

    public Exception Exception
    {
      get;
      private set;
    }

    public int RetryCount
    {
      get;
      private set;
    }
  }
}
