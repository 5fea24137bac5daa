/*
 * A Rating in which clicking the item that matches the current value resets the value to zero. The
 * mouse handler is attached only while the control is loaded.
 */
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Makes the Rating control work as expected.
/// Clicking the minimum value again will set the Rating to zero.
/// </summary>
public sealed class CustomRatingControl : Rating
{
    public CustomRatingControl() {
        Loaded += HandleLoaded;
        Unloaded += HandleUnloaded;
    }

    private void HandleLoaded(object sender, RoutedEventArgs e)
    {
        PreviewMouseDown += Rating_OnMouseDownEvent;
    }

    private void HandleUnloaded(object sender, RoutedEventArgs e)
    {
        PreviewMouseDown -= Rating_OnMouseDownEvent;
    }

    private void Rating_OnMouseDownEvent(object sender, MouseButtonEventArgs args)
    {
        foreach (RatingItem item in Items)
        {
            if (item.IsMouseOver)
            {
                int value = item.Index;
                if ((Orientation == RatingOrientation.Horizontal && FillDirection == RatingFillDirection.LeftToRight) ||
                    (Orientation == RatingOrientation.Vertical && FillDirection == RatingFillDirection.TopToBottom))
                {
                    // Converts an item index to a rating value when filling starts from the left
                    // or top: with ItemCount 5, index 5 gives 1 and index 1 gives 5.
                    value = ItemCount - (value - 1);
                }
                if (value != Value)
                    break;
                Value = 0;
                // Marking the click handled keeps the base Rating from setting the clicked value
                // again; a click on any other value breaks out of the loop and is left to the
                // base.
                args.Handled = true;
                break;
            }
        }
    }
}
