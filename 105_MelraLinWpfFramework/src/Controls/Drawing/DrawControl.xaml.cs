using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.WpfFramework.Helpers;
using For = MelraLin.WpfFramework.Helpers.For<MelraLin.WpfFramework.Controls.Drawing.DrawControl>;

namespace MelraLin.WpfFramework.Controls.Drawing;

/// <summary>
/// A WPF user control that wraps an <see cref="InkCanvas"/> and provides all drawing tool functionality.
/// Tool selection, colour, and thickness are exposed as dependency properties so they can be data-bound
/// from a host view model. Delegates all drawing logic to <see cref="DrawingController"/>.
/// </summary>
public sealed partial class DrawControl
{
    private readonly UnitSystemType _unitSetting;
    
    /// <summary>Dependency property backing <see cref="DrawingTool"/>. Changes are forwarded to <see cref="Controller"/>.</summary>
    public static readonly DependencyProperty DrawingToolProperty =
        For.Register(v => v.DrawingTool, DrawingTool.Free, HandleDrawingToolChanged);
    
    /// <summary>Dependency property backing <see cref="DrawingColor"/>. Changes are forwarded to <see cref="Controller"/>.</summary>
    public static readonly DependencyProperty DrawingColorProperty =
        For.Register(v=> v.DrawingColor, Colors.Yellow,HandleDrawingColorChanged);
    
    /// <summary>Dependency property backing <see cref="DrawingThickness"/>. Changes are forwarded to <see cref="Controller"/>.</summary>
    public static readonly DependencyProperty DrawingThicknessProperty =
        For.Register(v => v.DrawingThickness, 2.5, HandleDrawingThicknessChanged );

    private static void HandleDrawingToolChanged(
        DependencyObject d, 
        DependencyPropertyChangedEventArgs<DrawingTool> e)
    {
        // This runs for bindings and SetValue as well, but only when the value actually changes.
        if (d is DrawControl dc)
            dc.Controller.DrawingTool = e.NewValue;
    }

    /// <summary>Gets or sets the active drawing tool. Resets any in-progress measure/angle state.</summary>
    public DrawingTool DrawingTool
    {
        get => (DrawingTool)(GetValue(DrawingToolProperty) ?? DrawingTool.Free);
        set
        {
            // The popup close and measure reset below run only through this CLR setter, including
            // when the same tool is set again. Bindings and direct SetValue calls skip them.
            SetValue(DrawingToolProperty, value);
            if (MeasurePopup.IsOpen) HideMeasurePopup(); 
            Controller.MeasureReset();
        }
    }
    
    private static void HandleDrawingColorChanged(
        DependencyObject d, 
        DependencyPropertyChangedEventArgs<Color> e)
    {
        if (d is DrawControl dc)
            dc.Controller.DrawingColor = e.NewValue;
    }

    /// <summary>Gets or sets the colour applied to new drawn elements and text.</summary>
    public Color DrawingColor
    {
        get => (Color)(GetValue(DrawingColorProperty) ?? new Color());
        set => SetValue(DrawingColorProperty, value);
    }

    private static void HandleDrawingThicknessChanged(
        DependencyObject d, 
        DependencyPropertyChangedEventArgs<double> e)
    {
        if (d is DrawControl dc)
            dc.Controller.DrawingThickness = e.NewValue;
    }

    /// <summary>Gets or sets the brush/line thickness (in device-independent pixels) for new strokes.</summary>
    public double DrawingThickness
    {
        get => (double)(GetValue(DrawingThicknessProperty) ?? (object)0d);
        set => SetValue(DrawingThicknessProperty, value);
    }

    /// <summary>Gets the custom name that was passed to the constructor.</summary>
    private string CustomName { get; }

    /// <summary>
    /// Initialises a new <see cref="DrawControl"/> with an empty name and metric units.
    /// </summary>
    public DrawControl() : this("", UnitSystemType.Metric)
    {
    }

    /// <summary>
    /// Initialises a new <see cref="DrawControl"/> and assigns the provided <paramref name="customName"/>.
    /// </summary>
    /// <param name="customName">A friendly name for this instance, returned by <see cref="ToString"/>.</param>
    /// <param name="unitSetting">The unit system used for reference measurements.</param>
    public DrawControl(string customName, UnitSystemType unitSetting)
    {
        CustomName = customName;
        InitializeComponent();
        // Fill stretches the 720x480 canvas to whatever size the control is given, so drawn
        // coordinates stay in that fixed space at any display size.
        viewBox.Stretch = Stretch.Fill;
        SetSize(720, 480);
        // This must be assigned before DataContext is set on the next line. The UnitText binding
        // is read when the context arrives, and UnitText raises no change notification.
        _unitSetting = unitSetting;
        DataContext = this;
        // Controller is null until this line. The property-changed callbacks dereference it, so
        // the tool, colour and thickness properties must not change earlier in the constructor.
        Controller = new DrawingController(this, unitSetting);
    }
    
    /// <summary>Gets the <see cref="DrawingController"/> that handles all mouse, keyboard, and stroke events for this control.</summary>
    public DrawingController Controller { get; }

    /// <summary>
    /// Gets the measurement-input popup that appears after the user completes a measure line draw,
    /// prompting them to enter the real-world distance the line represents.
    /// </summary>
    public Popup MeasurePopup => measurePopup;
    
    /// <summary>
    /// Gets the prompt string for the measurement popup input field, based on the current unit system.
    /// </summary>
    public string UnitText => "Set reference length(" + (_unitSetting == UnitSystemType.Metric ? "cm" : "in") + "): ";

    /// <summary>Gets the <see cref="System.Windows.Controls.InkCanvas"/> that hosts the drawn content.</summary>
    public InkCanvas InkCanvas => drawingArea;

    /// <summary>
    /// Sets the rendered size of the drawing canvas and clips all drawn content to the new bounds.
    /// Has no effect if either dimension is zero or negative.
    /// </summary>
    /// <param name="width">Desired canvas width in device-independent pixels.</param>
    /// <param name="height">Desired canvas height in device-independent pixels.</param>
    public void SetSize(double width, double height)
    {
        // Non-positive sizes are ignored entirely, and the previous canvas size is kept.
        if (width > 0 & height > 0)
        {
            drawingArea.Height = height;
            drawingArea.Width = width;
            ClipToBounds = true;
            if (drawingArea.Height > 0 && drawingArea.Width > 0)
            {
                // The ants rectangle is capped to the canvas size so it cannot grow past the
                // drawable area.
                antsRect.MaxHeight = drawingArea.Height;
                antsRect.MaxWidth = drawingArea.Width;
            }
        }
    }

    /// <summary>
    /// Binds this control's size, layout transform, and render transform to those of <paramref name="source"/>.
    /// Does nothing if <paramref name="source"/> is <c>null</c>.
    /// </summary>
    /// <param name="source">The element whose size and transforms this control follows.</param>
    public void BindSizeToElement(FrameworkElement source)
    {
        if (source != null)
        {
            // Width and Height follow the source's actual rendered size, not its requested size,
            // so the overlay matches the frame as laid out.
            var widthBinding = new Binding("ActualWidth") { Source = source };
            var heightBinding = new Binding("ActualHeight") { Source = source };
            SetBinding(WidthProperty, widthBinding);
            SetBinding(HeightProperty, heightBinding);
            var layoutTransformBinding = new Binding("LayoutTransform") { Source = source };
            SetBinding(LayoutTransformProperty, layoutTransformBinding);
            var renderTransformBinding = new Binding("RenderTransform") { Source = source };
            SetBinding(RenderTransformProperty, renderTransformBinding);
        }
    }

    /// <summary>Returns the custom name of this instance, or an empty string.</summary>
    public override string ToString()
    {
        return CustomName ?? "";
    }

    /// <summary>
    /// Accepts only digit characters in the reference measure input field. Setting
    /// <c>e.Handled = true</c> cancels the input, preventing any other characters from
    /// appearing in the field.
    /// </summary>
    private void RefMeasureOnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        
        // An empty composition has no character to test, so it is discarded. This also keeps the
        // index below from becoming -1.
        if (e.Text.Equals(""))
        {
            e.Handled = true;
            return;
        }
        
        // Only the last character of the composed text is tested.
        if (!char.IsDigit(e.Text, e.Text.Length - 1))
        {
            //Check to ensure key press is a number and ignore anything else.
             e.Handled = true;
        }
    }

    /// <summary>
    /// Handles Enter and Escape key events in the reference measure input field.
    /// Enter parses the entered distance and calls <see cref="DrawingController.SetMeasure"/>;
    /// Escape cancels and resets the measure state. Space key presses are discarded.
    /// </summary>
    private void RefMeasureInputFieldOnKeyDown(object sender, KeyEventArgs e)
    {
       switch (e.Key)
       {
            case Key.Enter:
                var refField = (TextBox)sender;
                // Blank input leaves the popup open and the measure untouched.
                if (refField.Text.Trim().Equals(""))
                    return;
                // A failed parse leaves refDouble at 0, which the next check rejects.
                double.TryParse(refField.Text, out double refDouble);
                // Zero is refused so SetMeasure never receives it. Typing 000 and pressing Enter
                // keeps the popup open.
                if (Math.Abs(refDouble) < double.Epsilon)
                    return;
                Controller.SetMeasure(refDouble);
                HideMeasurePopup();
                break;
            case Key.Escape:
                // Escape abandons the measure: state is reset before the popup closes and its text
                // is cleared.
                Controller.MeasureReset();
                HideMeasurePopup();
                break;
            case Key.Space:
                // The digit filter only sees PreviewTextInput, so Space is stopped here at key
                // level.
                e.Handled = true;
                break;
       }
    }

    /// <summary>Closes the measurement input popup and clears its text field.</summary>
    public void HideMeasurePopup()
    {
        MeasurePopup.IsOpen = false;
        // FindName resolves the name in the XAML namescope. The field is cleared so the next
        // opening starts empty.
        var refField = (TextBox) ((StackPanel)MeasurePopup.Child).FindName("RefMeasureInputField");
        if (refField != null)
        {
            refField.Text = "";
        }
    }

    /// <summary>
    /// Opens the measurement input popup anchored to <paramref name="placementTarget"/>
    /// and moves keyboard focus to the input field inside it.
    /// </summary>
    /// <param name="placementTarget">The element the popup should position itself relative to.</param>
    public void ShowMeasurePopup(UIElement placementTarget)
    {
        // Closing before reopening makes the popup recompute its placement for the new target.
        MeasurePopup.IsOpen = false;
        MeasurePopup.Placement = PlacementMode.AbsolutePoint;
        MeasurePopup.PlacementTarget = placementTarget;
        MeasurePopup.Visibility = Visibility.Visible;
        MeasurePopup.IsOpen = true;
        // Focus moves into the field so digits typed right after a measure line go to the popup,
        // not the canvas.
        Keyboard.Focus((IInputElement)((StackPanel) MeasurePopup.Child).FindName("RefMeasureInputField"));
    }

    /// <summary>Transfers keyboard focus to the drawing area when it finishes loading.</summary>
    private void DrawingArea_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Focusing the canvas on load lets it receive keyboard input without needing a click
        // first.
        Keyboard.Focus((IInputElement)sender);
        e.Handled = true;
    }

    /// <summary>
    /// Disables clipboard command execution (copy/cut/paste) on the drawing area.
    /// Prevents the user from inadvertently pasting external content into the canvas.
    /// </summary>
    private void DrawingArea_OnClipboardCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        // The answer is always false. Handled stops the query from routing on to outer bindings
        // that might answer true.
        e.CanExecute = false;
        e.Handled = true;
    }

    /// <summary>
    /// Cancels execution of clipboard commands (copy, cut, paste) that cannot execute on the drawing area.
    /// Allows all other routed commands to proceed normally.
    /// </summary>
    private void DrawingArea_OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
        // The CanExecute call routes through the bindings declared on the canvas, which always
        // refuse, so any clipboard command is stopped here before it executes. The target falls
        // back to the canvas when the original source is not an input element.
        if (e.Command is RoutedCommand command && IsClipboardCommand(command))
        {
            if (!command.CanExecute(e.Parameter, e.OriginalSource as IInputElement ?? (IInputElement?)sender))
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>Returns <c>true</c> if <paramref name="command"/> is one of the standard clipboard commands (copy, cut, paste).</summary>
    private static bool IsClipboardCommand(ICommand command)
    {
        return command == ApplicationCommands.Copy
            || command == ApplicationCommands.Cut
            || command == ApplicationCommands.Paste;
    }
}
