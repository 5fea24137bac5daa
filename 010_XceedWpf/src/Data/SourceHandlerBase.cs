/*
 * Adds an ItemCountChanged event for handlers that own a data source; derived classes raise it
 * with empty event data when the source's item count may have changed.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal abstract class SourceHandlerBase : HandlerBase, ISourceHandler
  {
    #region Constructors

    protected SourceHandlerBase()
    {
    }

    #endregion Constructors

    #region Public events

    public event EventHandler ItemCountChanged;

    protected void RaiseItemCountChanged()
    {
      if( this.ItemCountChanged != null )
      {
        this.ItemCountChanged( this, EventArgs.Empty );
      }
    }

    #endregion Public events
  }
}
