/*
 * Provides the shared plumbing for data enumerators: derived classes report changes through the
 * protected Raise methods, each of which builds a DataChangedEventArgs for its action and invokes
 * DataChanged. Every Raise method does nothing once the object is disposed. Disposal runs under
 * the lock on SyncRoot, whether it comes from Dispose or from the finalizer. Dispose also drops
 * the DataChanged subscribers, and both paths mark the object disposed. The interface's transform
 * call is forwarded to an abstract method that each subclass implements.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal abstract class DataEnumeratorBase : IDataEnumerator
  {
    #region CONSTRUCTORS

    protected DataEnumeratorBase()
    {
    }

    #endregion

    #region PROTECTED PROPERTIES

    /// <summary>
    /// The lock held by Dispose and the finalizer; derived classes can lock on it to keep their
    /// work from overlapping disposal.
    /// </summary>
    protected object SyncRoot
    {
      get
      {
        return m_syncRoot;
      }
    }

    #endregion

    #region PUBLIC EVENTS

    public event System.EventHandler<DataChangedEventArgs> DataChanged;

    #endregion

    #region METHODS

    protected void RaiseDataReplaced( object oldItem, object newItem )
    {
      if( m_disposed )
      {
        return;
      }

      // The delegate is copied to a local so that a handler removed between the null check and the
      // call cannot cause a null invocation; each Raise method uses this pattern.
      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        DataChangedEventArgs e = new DataChangedEventArgs( DataChangedAction.Replace, newItem, oldItem );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataAdd( object newItem )
    {
      if( m_disposed )
      {
        return;
      }

      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        DataChangedEventArgs e = new DataChangedEventArgs( DataChangedAction.Add, newItem );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataAddRange( IEnumerable<DataPath> newItems )
    {
      if( m_disposed )
      {
        return;
      }

      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        DataChangedEventArgs e = new DataChangedEventArgs( DataChangedAction.Add, newItems );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataRemoved( object oldItem, SourcePosition removePosition, SourcePosition newCurrentPosition )
    {
      if( m_disposed )
      {
        return;
      }

      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        // Besides the removed item, the event carries where the item was removed and where the
        // current position ends up afterwards.
        DataChangedEventArgs e = new DataChangedEventArgs( DataChangedAction.Remove, oldItem, removePosition, newCurrentPosition );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataReset()
    {
      if( m_disposed )
      {
        return;
      }

      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        DataChangedEventArgs e = new DataChangedEventArgs( DataChangedAction.Reset );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataItemChanged( ItemChangedInfo itemChangedInfo )
    {
      if( m_disposed )
      {
        return;
      }

      EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

      if( dataChanged != null )
      {
        DataChangedEventArgs e = new DataChangedEventArgs( itemChangedInfo );
        dataChanged( this, e );
      }
    }

    protected void RaiseDataChanged( DataChangedEventArgs e )
    {
      if( m_disposed )
      {
        return;
      }

      // A null argument is dropped silently rather than raised.
      if( e != null )
      {
        System.EventHandler<DataChangedEventArgs> dataChanged = this.DataChanged;

        if( dataChanged != null )
          dataChanged( this, e );
      }
    }

    /// <summary>
    /// Callers going through IDataEnumerator reach the derived override of the protected abstract
    /// method.
    /// </summary>
    IEnumerable<DataSourceChangedEventArgs> IDataEnumerator.TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      return this.TransformDataSourceChangedEventArgs( context, e );
    }

    protected abstract IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e );

    protected void CheckMoveAndFetchParameters( long expectedMoveCount, int expectedFetchCount )
    {
      // Only the case where both counts are zero is rejected; for example, a move of 0 with a
      // fetch of 1 passes, and so does a move of 5 with a fetch of 0.
      if( ( expectedMoveCount == 0 ) && ( expectedFetchCount == 0 ) )
        throw new InvalidOperationException( "expectedMoveCount and expectedFetchCount must be non-zero" );
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      lock( this.SyncRoot )
      {
        this.Dispose( true );
        GC.SuppressFinalize( this );
      }
    }

    /// <summary>
    /// disposing is true from Dispose and false from the finalizer; only the first path clears
    /// DataChanged, but both set m_disposed so that later Raise calls return early.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      if( disposing )
      {
        //Clean up managed objects
        this.DataChanged = null;
      }

      m_disposed = true;
    }

    ~DataEnumeratorBase()
    {
      lock( this.SyncRoot )
      {
        this.Dispose( false );
      }
    }

    #endregion

    #region PRIVATE FIELDS

    private bool m_disposed;
    private readonly object m_syncRoot = new object();

    #endregion
  }
}
