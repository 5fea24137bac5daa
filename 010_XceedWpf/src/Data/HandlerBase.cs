/*
 * Base for handlers that announce setting changes through SourceChanged; RaiseSourceChanged does
 * nothing when there are no subscribers.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal abstract class HandlerBase : IHandler
  {
    #region Constructors

    protected HandlerBase()
    {
    }

    #endregion Constructors

    #region Public events

    public event EventHandler<SourceChangedEventArgs> SourceChanged;

    protected void RaiseSourceChanged( SourceChangedEventArgs e )
    {
      if( this.SourceChanged != null )
      {
        this.SourceChanged( this, e );
      }
    }

    #endregion Public events
  }
}
