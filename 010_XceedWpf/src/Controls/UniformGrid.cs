/*
 * Extends Grid so that it creates its own row and column definitions from the number of children
 * and places each child in the next cell. In Vertical orientation Rows is fixed and the column
 * count is the child count divided by Rows, rounded up; children fill each column top to bottom.
 * In Horizontal orientation Columns is fixed, the row count is computed the same way, and children
 * fill each row left to right. Changes to Rows, Columns, Orientation or the bound child count, and
 * a changed child count seen after layout, all rebuild the grid through RedefineGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Controls
{
  public class UniformGrid : Grid
  {
    // Methods
    public UniformGrid()
    {
      // Binds the grid's own Children.Count into ChildrenCountInternal, so a change in the bound
      // value raises OnLayoutDependentPropertyChanged.
      Binding binding = new Binding();
      binding.RelativeSource = new RelativeSource( RelativeSourceMode.Self );
      binding.Path = new PropertyPath( "Children.Count" );
      binding.Mode = BindingMode.OneWay;
      this.SetBinding( UniformGrid.ChildrenCountInternalProperty, binding );

      // Second trigger for changes in child count, compared against a cached count after each
      // layout pass.
      this.LayoutUpdated += new EventHandler( this.OnLayoutUpdated );
    }

    // Properties
    internal static readonly DependencyProperty ChildrenCountInternalProperty
      = DependencyProperty.Register( "ChildrenCountInternal", typeof( int ), typeof( UniformGrid ), new PropertyMetadata( 0, new PropertyChangedCallback( OnLayoutDependentPropertyChanged ) ) );

    /// <summary>
    /// Used only in Horizontal orientation; in Vertical orientation the column count is computed
    /// from the children.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty
      = DependencyProperty.Register( "Columns", typeof( int ), typeof( UniformGrid ), new PropertyMetadata( 1, new PropertyChangedCallback( OnLayoutDependentPropertyChanged ) ) );

    /// <summary>
    /// Used only in Vertical orientation; in Horizontal orientation the row count is computed from
    /// the children.
    /// </summary>
    public static readonly DependencyProperty RowsProperty
      = DependencyProperty.Register( "Rows", typeof( int ), typeof( UniformGrid ), new PropertyMetadata( 1, new PropertyChangedCallback( OnLayoutDependentPropertyChanged ) ) );

    /// <summary>
    /// Vertical fills column by column with Rows fixed; Horizontal fills row by row with Columns
    /// fixed.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty
      = DependencyProperty.Register( "Orientation", typeof( Orientation ), typeof( UniformGrid ), new PropertyMetadata( Orientation.Vertical, new PropertyChangedCallback( OnLayoutDependentPropertyChanged ) ) );

    public int Columns
    {
      get
      {
        return ( int )this.GetValue( ColumnsProperty );
      }
      set
      {
        this.SetValue( ColumnsProperty, value );
      }
    }

    public int Rows
    {
      get
      {
        return ( int )this.GetValue( RowsProperty );
      }
      set
      {
        this.SetValue( RowsProperty, value );
      }
    }

    public Orientation Orientation
    {
      get
      {
        return ( Orientation )this.GetValue( OrientationProperty );
      }
      set
      {
        this.SetValue( OrientationProperty, value );
      }
    }

    // Methods
    private static void OnLayoutDependentPropertyChanged( object sender, DependencyPropertyChangedEventArgs e )
    {
      UniformGrid grid = sender as UniformGrid;
      if( grid == null )
      {
        return;
      }
      // Every change that affects layout rebuilds the definitions and positions, then requests a
      // new measure.
      grid.RedefineGrid( true );
    }

    private void RedefineGrid( bool invalidateMeasure )
    {
      // Definitions are updated before the children because UpdateChildren reads the definition
      // counts.
      UpdateColumnDefinitions();
      UpdateRowDefinitions();
      UpdateChildren();
      if( invalidateMeasure )
      {
        this.InvalidateMeasure();
      }
    }

    private void UpdateColumnDefinitions()
    {
      int columns = this.Columns;
      if( this.Orientation == Orientation.Vertical )
      {
        // Example: 7 children with Rows 3 give Ceiling(7 / 3.0) = 3 columns; no children give 0
        // columns, removing every definition.
        columns = (int)Math.Ceiling( Convert.ToDouble( this.Children.Count ) / Convert.ToDouble( this.Rows ) );
      }
      int columnsCount = this.ColumnDefinitions.Count;
      // Definitions are only added or removed at the end, so existing ones keep their index;
      // removal runs from the last one down.
      if( columns < columnsCount )
      {
        for( ; columns < columnsCount; columnsCount-- )
        {
          this.ColumnDefinitions.RemoveAt( columnsCount - 1 );
        }
      }
      else if( columns > columnsCount )
      {
        for( ; columns > columnsCount; columnsCount++ )
        {
          this.ColumnDefinitions.Add( new ColumnDefinition() );
        }
      }
    }

    private void UpdateRowDefinitions()
    {
      int rows = this.Rows;
      if( this.Orientation == Orientation.Horizontal )
      {
        // Example: 5 children with Columns 2 give Ceiling(5 / 2.0) = 3 rows.
        rows = (int)Math.Ceiling( Convert.ToDouble( this.Children.Count ) / Convert.ToDouble( this.Columns ) );
      }
      int rowsCount = this.RowDefinitions.Count;
      if( rows < rowsCount )
      {
        for( ; rows < rowsCount; rowsCount-- )
        {
          this.RowDefinitions.RemoveAt( rowsCount - 1 );
        }
      }
      else if( rows > rowsCount )
      {
        for( ; rows > rowsCount; rowsCount++ )
        {
          this.RowDefinitions.Add( new RowDefinition() );
        }
      }
    }

    private void UpdateChildren()
    {
      int rowsCount = this.RowDefinitions.Count;
      int columnsCount = this.ColumnDefinitions.Count;
      UIElementCollection items = this.Children;
      int itemsCount = items.Count;
      int itemIndex = 0;

      // Horizontal: with 2 columns, children 0 and 1 go to row 0, and child 2 goes to row 1,
      // column 0.
      if( this.Orientation == Orientation.Horizontal )
      {
        for( int i = 0; i < rowsCount; i++ )
        {
          for( int j = 0; j < columnsCount; j++ )
          {
            // Stops at the last child; the remaining cells stay empty.
            if( itemIndex >= itemsCount )
            {
              return;
            }
            DependencyObject item = items[itemIndex];
            item.SetValue( Grid.RowProperty, i );
            item.SetValue( Grid.ColumnProperty, j );
            itemIndex++;
          }
        }
      }
      else
      {
        // Vertical: with 3 rows and 7 children, children 0 to 2 fill column 0, children 3 to 5
        // fill column 1, and child 6 lands in row 0 of column 2. With positive Rows and Columns
        // the computed size gives at least one cell per child, so every child is placed.
        for( int j = 0; j < columnsCount; j++ )
        {
          for( int i = 0; i < rowsCount; i++ )
          {
            if( itemIndex >= itemsCount )
            {
              return;
            }
            DependencyObject item = items[itemIndex];
            item.SetValue( Grid.RowProperty, i );
            item.SetValue( Grid.ColumnProperty, j );
            itemIndex++;
          }
        }
      }
    }

    private void OnLayoutUpdated( object sender, EventArgs e )
    {
      int count = this.Children.Count;
      // Rebuilding on every pass would invalidate measure and start another pass; comparing with
      // the cached count limits rebuilds to passes where the count changed.
      if( m_cachedLayoutChildrenCount != count )
      {
        m_cachedLayoutChildrenCount = count;

        RedefineGrid( true );
      }
    }

    #region Private Members

    /// <summary>
    /// Starts at 0, so the first layout pass with any children triggers a rebuild.
    /// </summary>
    private int m_cachedLayoutChildrenCount;

    #endregion
  }
}
