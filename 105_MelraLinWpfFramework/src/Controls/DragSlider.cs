using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Slider that reports drag start and stop through commands, and mirrors Value into ThumbDragValue
/// while the left button is held.
/// </summary>
public sealed class DragSlider : Slider
{
    /// <summary>
    /// Set on left press and cleared when the thumb loses capture. ThumbMouseEnter only re-raises a
    /// press while it is set.
    /// </summary>
    private bool _isDownOnSlider;
    private Track _partTrack;
    private Thumb _thumb;

    public DragSlider()
    {
        //Override Slider.IsMoveToPointEnabled to always be true. Clicking anywhere on the slider will allow you to drag the slider.
        //Code in code behind, in case someone uses this control in a different app the property doesn't carry through to the app.xaml
        IsMoveToPointEnabled = true;
    }

    //ThumbDragValue Dependency Property
    public static readonly DependencyProperty ThumbDragValueProperty = For<DragSlider>.Register<double>(v => v.ThumbDragValue, 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault);

    /// <summary>
    /// Binds two-way by default, so a bound source receives every drag update.
    /// </summary>
    public double ThumbDragValue
    {
        get => (double)(GetValue(ThumbDragValueProperty) ?? 0);
        set => SetValue(ThumbDragValueProperty, value);
    }

    #region ThumbDragStartProperty Dependency Property
    //Keeps track of the starting point of dragging the slider
    public static readonly DependencyProperty ThumbDragStartCommandProperty = For<DragSlider>.Register<ICommand>(v => v.ThumbDragStartCommand);

    public ICommand ThumbDragStartCommand
    {
        get => (ICommand)GetValue(ThumbDragStartCommandProperty);
        set => SetValue(ThumbDragStartCommandProperty, value);
    }
    #endregion

    public static readonly DependencyProperty ThumbDragStopCommandProperty = For<DragSlider>.Register<ICommand>(v => v.ThumbDragStopCommand);

    public ICommand ThumbDragStopCommand
    {
        get => (ICommand)GetValue(ThumbDragStopCommandProperty);
        set => SetValue(ThumbDragStopCommandProperty, value);
    }

    #region Events
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        //Remove handlers from previous windows DRAGS will still work if someone opens another window and rebinds the events.
        //Shouldn't ever happen while you're in the app (Send Help).
        if (_thumb != null)
        {
            // Unhook the old thumb first, or a reapplied template leaves it still feeding this
            // slider.
            _thumb.MouseEnter -= ThumbMouseEnter;
            _thumb.LostMouseCapture -= ThumbLostMouseCapture;
            _thumb.MouseMove -= ThumbMouseMove;
        }

        _partTrack = GetTemplateChild("PART_Track") as Track;

        _thumb = _partTrack?.Thumb; // Since the template is used in other sliders only grab the thumb we are interested in.

        //Attach the Thumb events
        if (_thumb != null)
        {
            _thumb.MouseEnter += ThumbMouseEnter;
            _thumb.LostMouseCapture += ThumbLostMouseCapture;
            _thumb.MouseMove += ThumbMouseMove;
        }

        //Repeating this step since it could be in the styles / templating, so we want to be sure to set it.
        IsMoveToPointEnabled = true;
    }

    //Handle the mouse being dragged, update the ValueDragging value.
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        //Stackoverflow.com/questions/5919618/wpf-iscapture-causes-mouse-to-stop-moving-when-dock-over-webbrowser
        if (e.LeftButton == MouseButtonState.Pressed)
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = PreviewMouseLeftButtonDownEvent,
                Source = e.Source
            });
    }

    //When mouse is released stop translation update ValueDragging
    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseUp(e);

        // Runs on release of any button. If the thumb held capture, ThumbLostMouseCapture executes
        // the stop command as well.
        if (ThumbDragStopCommand != null && ThumbDragStopCommand.CanExecute(null))
            ThumbDragStopCommand.Execute(null);
    }
    #endregion

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        //Command to fire
        base.OnPreviewMouseLeftButtonDown(e);

        _isDownOnSlider = true;

        if (ThumbDragStartCommand != null && ThumbDragStartCommand.CanExecute(null))
            ThumbDragStartCommand.Execute(null);

        //Set the dragging value to the current value, since the user may click on another point.
        ThumbDragValue = Value;
    }

    #region Events
    #region Tracking Dragging Value
    private void ThumbMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
            ThumbDragValue = Value;
    }
    #endregion

    #region Fixing Edge Cases
    private void ThumbMouseEnter(object sender, MouseEventArgs e)
    {
        //tricky situation when mouse released on the Thumb. Lost Mouse Capture not fired
        if (e.LeftButton == MouseButtonState.Pressed && _isDownOnSlider)
        {
            // Raising MouseLeftButtonDown on the thumb lets it take capture and resume dragging.
            var args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonDownEvent
            };

            ((Thumb)sender).RaiseEvent(args);
        }
    }

    //If we lost drag capture, set the final value. This can take place if the user releases the
    //mouse button somewhere off the slider.
    private void ThumbLostMouseCapture(object sender, EventArgs e)
    {
        // Clearing this first stops ThumbMouseEnter from restarting a drag after the button was
        // released off the slider.
        _isDownOnSlider = false;

        //Save the value
        ThumbDragValue = Value;

        //Send the command
        if (ThumbDragStopCommand != null && ThumbDragStopCommand.CanExecute(null))
            ThumbDragStopCommand.Execute(null);
    }
    #endregion
    #endregion
}
