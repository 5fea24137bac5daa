/*
 * Holds the list box views and tracks which one is ActiveView, following each view's IsActiveView
 * flag through an event subscription. Insert, replace, remove and flag-change paths pick the new
 * active view, clear or set flags on other views, and reassign ActiveView. They do this inside a
 * deferral counter. While the counter is positive, ActiveViewChanged is held back and flag events
 * from the views are ignored, so the collection's own flag changes do not re-enter it. When the
 * last deferral is disposed, ActiveViewChanged is raised.
 */
using System;
using System.Collections.ObjectModel;

namespace Xceed.Wpf.ListBox
{
  internal sealed class ViewCollection : ObservableCollection<View>
  {
    private View m_activeView;
    /// <summary>
    /// Number of open deferral scopes. While it is positive, the ActiveView setter raises nothing
    /// and view flag events are ignored.
    /// </summary>
    private int m_deferPropertyChangedCount;

    internal View ActiveView
    {
      get
      {
        return m_activeView;
      }
      private set
      {
        if( m_activeView != value )
        {
          m_activeView = value;

          if( m_deferPropertyChangedCount == 0 )
          {
            this.RaiseActiveViewChanged();
          }
        }
      }
    }

    internal event EventHandler ActiveViewChanged;

    private void RaiseActiveViewChanged()
    {
      if( this.ActiveViewChanged != null )
      {
        this.ActiveViewChanged( this, EventArgs.Empty );
      }
    }

    /// <summary>
    /// Every view is detached first, so cleared views no longer drive ActiveView.
    /// </summary>
    protected override void ClearItems()
    {
      IDisposable deferActiveViewPropertyChanged = null;

      if( this.ActiveView != null )
      {
        this.ActiveView = null;
        deferActiveViewPropertyChanged = this.DeferActiveViewPropertyChanged();
      }

      foreach( View view in this.Items )
      {
        view.IsActiveViewChanged -= this.OnViewIsActiveViewPropertyChanged;
      }

      base.ClearItems();

      if( deferActiveViewPropertyChanged != null )
      {
        deferActiveViewPropertyChanged.Dispose();
      }
    }

    protected override void InsertItem( int index, View item )
    {
      // Adding the same view twice is refused, so each view holds at most one subscription.
      if( base.Contains( item ) )
      {
        throw new InvalidOperationException( "Collection already contains this View." );
      }

      item.IsActiveViewChanged += this.OnViewIsActiveViewPropertyChanged;

      IDisposable deferActiveViewPropertyChanged = null;

      // The earlier active view's flag is cleared while deferred, so its own change event returns
      // early and does not pick another view.
      if( item.IsActiveView )
      {
        deferActiveViewPropertyChanged = this.DeferActiveViewPropertyChanged();

        View previousActiveView = this.ActiveView;

        if( previousActiveView != null )
        {
          previousActiveView.IsActiveView = false;
        }

        this.ActiveView = item;
      }

      base.InsertItem( index, item );

      // When no view is flagged active, the newly inserted view becomes ActiveView even though its
      // flag is false. For example, inserting two inactive views one after another leaves the
      // second as ActiveView.
      if( ( this.ActiveView == null ) || ( !this.ActiveView.IsActiveView ) )
      {
        this.ActiveView = item;
      }

      if( deferActiveViewPropertyChanged != null )
      {
        deferActiveViewPropertyChanged.Dispose();
      }
    }

    protected override void SetItem( int index, View item )
    {
      View existingItem = base[ index ];

      // The handler comes off the replaced view only if it is actually a different object.
      if( existingItem != item )
      {
        existingItem.IsActiveViewChanged -= this.OnViewIsActiveViewPropertyChanged;
      }

      if( item != null )
      {
        item.IsActiveViewChanged += this.OnViewIsActiveViewPropertyChanged;
      }

      IDisposable deferActiveViewPropertyChanged = null;

      if( item.IsActiveView )
      {
        deferActiveViewPropertyChanged = this.DeferActiveViewPropertyChanged();

        View previousActiveView = this.ActiveView;

        if( previousActiveView != null )
        {
          previousActiveView.IsActiveView = false;
        }

        this.ActiveView = item;
      }

      base.SetItem( index, item );

      // The replacement also takes over when the replaced view was the active one.
      if( ( this.ActiveView == null ) || ( this.ActiveView == existingItem ) || ( !this.ActiveView.IsActiveView ) )
      {
        this.ActiveView = item;
      }

      if( deferActiveViewPropertyChanged != null )
      {
        deferActiveViewPropertyChanged.Dispose();
      }
    }

    protected override void RemoveItem( int index )
    {
      View oldItem = base[ index ];

      IDisposable deferActiveViewPropertyChanged = null;

      if( oldItem != null )
      {
        oldItem.IsActiveViewChanged -= this.OnViewIsActiveViewPropertyChanged;

        // The view before the removed one is chosen. When the first view is removed, the next one
        // (index 1) is chosen. For example, removing index 2 picks base[1], and removing index 0
        // from three views picks base[1], which then moves to index 0. Only ActiveView moves; the
        // chosen view's flag is left as it is.
        if( oldItem == this.ActiveView )
        {
          deferActiveViewPropertyChanged = this.DeferActiveViewPropertyChanged();

          if( index > 0 )
          {
            this.ActiveView = base[ index - 1 ];
          }
          else if( this.Count > 1 )
          {
            this.ActiveView = base[ 1 ];
          }
          else
          {
            this.ActiveView = null;
          }
        }
      }

      base.RemoveItem( index );

      if( deferActiveViewPropertyChanged != null )
      {
        deferActiveViewPropertyChanged.Dispose();
      }
    }

    /// <summary>
    /// Opening a scope raises the counter, and Dispose lowers it. The Dispose that brings it to
    /// zero raises ActiveViewChanged once, whether or not ActiveView changed.
    /// </summary>
    private class DeferActiveViewPropertyChangedDisposable : IDisposable
    {
      private ViewCollection m_viewCollection;

      public DeferActiveViewPropertyChangedDisposable( ViewCollection viewCollection )
      {
        m_viewCollection = viewCollection;
        m_viewCollection.m_deferPropertyChangedCount++;
      }

      public void Dispose()
      {
        m_viewCollection.m_deferPropertyChangedCount--;

        if( m_viewCollection.m_deferPropertyChangedCount == 0 )
        {
          m_viewCollection.RaiseActiveViewChanged();
        }

        m_viewCollection = null;
      }
    }

    private IDisposable DeferActiveViewPropertyChanged()
    {
      return new DeferActiveViewPropertyChangedDisposable( this );
    }

    private void OnViewIsActiveViewPropertyChanged( object sender, EventArgs e )
    {
      // This skips flag changes that the collection itself makes inside a deferral scope.
      if( m_deferPropertyChangedCount > 0 )
        return;

      View view = sender as View;

      if( view == null )
        return;

      View previousActiveView = this.ActiveView;
      IDisposable deferActiveViewPropertyChangedDispose = null;

      if( view.IsActiveView )
      {
        deferActiveViewPropertyChangedDispose = this.DeferActiveViewPropertyChanged();

        if( previousActiveView == null )
        {
          this.ActiveView = view;
        }
        else if( previousActiveView != view )
        {
          previousActiveView.IsActiveView = false;
          this.ActiveView = view;
        }
      }
      else
      {
        // Turning off a view that is not the active one needs no action.
        if( previousActiveView != view )
          return;

        deferActiveViewPropertyChangedDispose = this.DeferActiveViewPropertyChanged();
        int newActiveIndex = base.IndexOf( view );

        // The view that takes over is the one before the deactivated view, or index 1 when the
        // deactivated view is first. Its flag is set to true so that the flag matches ActiveView.
        // Turning off the only view leaves ActiveView null.
        if( newActiveIndex == 0 )
        {
          if( this.Count <= 1 )
          {
            this.ActiveView = null;
          }
          else
          {
            previousActiveView = base[ 1 ];
            previousActiveView.IsActiveView = true;
            this.ActiveView = previousActiveView;
          }
        }
        else
        {
          previousActiveView = base[ newActiveIndex - 1 ];
          previousActiveView.IsActiveView = true;
          this.ActiveView = previousActiveView;
        }
      }

      if( deferActiveViewPropertyChangedDispose != null )
      {
        deferActiveViewPropertyChangedDispose.Dispose();
      }
    }
  }
}
