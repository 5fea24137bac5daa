/*
 * Holds the delay applied before running requests and raises RequestExecutionDelayChanged only
 * when it is set to a different value. The delay starts at TimeSpan.Zero, and the copy constructor
 * copies it without raising the event.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal class ThrottlingHandler : HandlerBase
  {
    internal ThrottlingHandler()
      : base()
    {
    }

    internal ThrottlingHandler( ThrottlingHandler copy )
      : base()
    {
      m_requestExecutionDelay = copy.m_requestExecutionDelay;
    }

    internal TimeSpan RequestExecutionDelay
    {
      get
      {
        return m_requestExecutionDelay;
      }
      set
      {
        if( value != m_requestExecutionDelay )
        {
          m_requestExecutionDelay = value;
          OnRequestExecutionDelayChanged( EventArgs.Empty );
        }
      }
    }

    internal event EventHandler RequestExecutionDelayChanged;

    protected virtual void OnRequestExecutionDelayChanged( EventArgs e )
    {
      if( RequestExecutionDelayChanged != null )
      {
        RequestExecutionDelayChanged( this, e );
      }
    }

    private TimeSpan m_requestExecutionDelay;
  }
}
