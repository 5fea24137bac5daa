// Stand-in for Xceed.Wpf.Toolkit (Plus) Rating: a plain items control with ItemCount rating items; clicking an item
// sets Value to the item's rating for the fill direction.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
  public enum RatingOrientation { Horizontal, Vertical }

  public enum RatingFillDirection { LeftToRight, RightToLeft, TopToBottom, BottomToTop }

  public class RatingItem : ContentControl
  {
    /// <summary>1-based position of the item in the rating.</summary>
    public int Index { get; internal set; }
  }

  public class Rating : ItemsControl
  {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof( int ), typeof( Rating ), new FrameworkPropertyMetadata( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );

    public static readonly DependencyProperty ItemCountProperty = DependencyProperty.Register(
      "ItemCount", typeof( int ), typeof( Rating ), new PropertyMetadata( 5, ( d, _ ) => ( ( Rating )d ).CreateItems() ) );

    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
      "Orientation", typeof( RatingOrientation ), typeof( Rating ), new PropertyMetadata( RatingOrientation.Horizontal ) );

    public static readonly DependencyProperty FillDirectionProperty = DependencyProperty.Register(
      "FillDirection", typeof( RatingFillDirection ), typeof( Rating ), new PropertyMetadata( RatingFillDirection.LeftToRight ) );

    public Rating()
    {
      CreateItems();
    }

    public int Value
    {
      get { return ( int )GetValue( ValueProperty ); }
      set { SetValue( ValueProperty, value ); }
    }

    public int ItemCount
    {
      get { return ( int )GetValue( ItemCountProperty ); }
      set { SetValue( ItemCountProperty, value ); }
    }

    public RatingOrientation Orientation
    {
      get { return ( RatingOrientation )GetValue( OrientationProperty ); }
      set { SetValue( OrientationProperty, value ); }
    }

    public RatingFillDirection FillDirection
    {
      get { return ( RatingFillDirection )GetValue( FillDirectionProperty ); }
      set { SetValue( FillDirectionProperty, value ); }
    }

    protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonUp( e );
      foreach( RatingItem item in Items )
      {
        if( item.IsMouseOver )
        {
          bool forward = FillDirection == RatingFillDirection.LeftToRight || FillDirection == RatingFillDirection.TopToBottom;
          Value = forward ? item.Index : ItemCount - ( item.Index - 1 );
          e.Handled = true;
          break;
        }
      }
    }

    private void CreateItems()
    {
      Items.Clear();
      for( int i = 1; i <= ItemCount; i++ )
      {
        Items.Add( new RatingItem { Index = i, Content = "*" } );
      }
    }
  }
}
