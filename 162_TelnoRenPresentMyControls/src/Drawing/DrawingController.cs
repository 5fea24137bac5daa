/*
 * Turns mouse and keyboard input on a WPF InkCanvas into shapes, text boxes, measured angles and
 * sway markers, and also handles moving, rubber-band selection and deletion. The constructor hooks
 * the canvas's preview mouse and key events and its selection events, and setTool, which is
 * reached through the DrawingTool property, records the current tool and sets the canvas editing
 * mode. While a drag is under way, each mouse move removes the children added since the press
 * (from _index onward) and adds a new preview, so the drag leaves only the latest shape. Angles
 * and sways are groups of several canvas children, recorded in _angles and _sways so that
 * selecting or deleting one part reaches the rest of its group. The stroke colour, size and
 * editing mode are held in the static InkHelper.
 */
namespace TelnoRen.Present.MyControls.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using global::TelnoRen.Utilities.Math;
    using IntersectionObject = global::MelraLin.Utils.Math.IntersectionObject;

    /// <summary>
    /// One controller per DrawControl; its gesture state is held in instance fields, while colour,
    /// size and editing mode come from InkHelper's static members and are therefore shared by every
    /// controller.
    /// </summary>
    public class DrawingController
    {
        /// <summary>
        /// In setTool, None is the only value with no case of its own, so it is the only one that
        /// falls to the default branch, which also switches off hit testing on the view box.
        /// </summary>
        public enum Tool
        {
            None,
            Ellipse,
            Circle,
            Rectangle,
            Square,
            Line,
            Freehand,
            Select,
            Eraser,
            Clear,
            Delete,
            Text,
            Angle,
            Sway,
            Move,
            MarchingAnts,
            Panning
        }

        public delegate void ToolChanged(Tool tool);

        /// <summary>
        /// Raised by the controller itself after a Sway or Text placement ends, to report that the
        /// tool has switched to MarchingAnts.
        /// </summary>
        public event ToolChanged ToolChangedEvent;

        private bool _interactionCaptured;
        
        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action<bool> InteractionCapturedChanged = delegate { };
        
        /// <summary>
        /// Becomes true when the selection is exactly one TextBox; the setter raises the event on
        /// every assignment, even when the value does not change.
        /// </summary>
        public bool InteractionCaptured
        {
            get { return _interactionCaptured; }
            private set
            {
                _interactionCaptured = value;
                InteractionCapturedChanged(value);
            }
        }

        
        private void InvokeToolChangedEvent(Tool tool)
        {
            // Copies the delegate to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = ToolChangedEvent;
            if (handler != null)
                handler(tool);
        }

        /// <summary>
        /// The canvas being edited; event handlers are attached in the constructor only, so a
        /// canvas assigned later through Drawing receives none of them.
        /// </summary>
        private InkCanvas DrawingArea;
        private readonly DrawControl drawControl;
        /// <summary>
        /// _oldX/_oldY hold the press point, which Move and MarchingAnts replace with the dragged
        /// item's original left/top; _angleX/_angleY hold the angle's vertex, which is the far end
        /// of the first arm.
        /// </summary>
        private double _oldX, _oldY, _angleX, _angleY;
        /// <summary>
        /// True from a left press until its release; mouse moves draw previews only while it is
        /// set.
        /// </summary>
        private bool _shouldPaint;
        private readonly List<Angle> _angles;
        private readonly List<Sway> _sways;

        /// <summary>
        /// The current tool; setTool writes it, and MouseMove writes it directly when it hands a
        /// drag over to Select.
        /// </summary>
        private Tool _tool {get; set; }

        /// <summary>
        /// Number of canvas children at the last press; children at or after this index are the
        /// current gesture's preview and are replaced on every move.
        /// </summary>
        private int _index;

        private DrawingAttributes _inkAttributes;

        private Line _tempAngle;
        private FrameworkElement _elementToDrag;
        /// <summary>
        /// mouseDownPos is the pointer at the press and originalShapePos the dragged item's
        /// left/top at that moment; a move places the item at originalShapePos plus the pointer's
        /// offset from mouseDownPos.
        /// </summary>
        private Point mouseDownPos, originalShapePos;
        private Point _startDrag; // Starting point of rectangle drag
        /// <summary>
        /// Set when Select was entered from MarchingAnts, so the next press or release switches
        /// back to MarchingAnts.
        /// </summary>
        private bool _backToAnts;
        /// <summary>
        /// True while a rubber-band drag is active; on release it makes the handler select
        /// everything the band covers.
        /// </summary>
        private bool _doSelect;
        private Stroke _strokeToDrag;
        private Angle _tAngle;
        /// <summary>
        /// Set once the first angle arm has been placed by clicking, so the next release can
        /// advance the phase to Finish.
        /// </summary>
        private bool _phaseUp;
        private Angle.Phase _anglePhase;
        /// <summary>
        /// Set once a second arm has been previewed; a release in Finish or Snap then resets all
        /// angle state.
        /// </summary>
        private bool _angleFinish;
        /// <summary>
        /// Set by a press in phase None so that the following release starts ClickOne.
        /// </summary>
        private bool _toAngleNone;
        /// <summary>
        /// Set when an arm is shorter than CalcMinLength; the release then removes both preview
        /// arms instead of keeping them.
        /// </summary>
        private bool _angleCleanUp;
        private Line _tempAngleTwo;
        private bool _snapAngle;
        /// <summary>
        /// Last pointer position, updated on every move so the Shift key handlers can redraw the
        /// second arm without a mouse event.
        /// </summary>
        private Point _mousePos;

        /// <summary>
        /// The sway just placed by a press; mouse moves drag it and the release clears it.
        /// </summary>
        private Sway _tempSway;

        /// <summary>
        /// The text box just placed by a press; mouse moves drag it and the release selects and
        /// focuses it.
        /// </summary>
        private TextBox _tempText;

        public DrawingController(DrawControl drawControl)
        {

            this.drawControl = drawControl;
            DrawingArea = drawControl.InkCanvas;
            // The canvas does nothing with input until a tool is chosen; SetupInkCanvas sets only
            // InkHelper's mode, not the canvas's own.
            DrawingArea.EditingMode = InkCanvasEditingMode.None;
            SetupInkCanvas();
            // Preview (tunnelling) events reach the controller before the canvas handles them for
            // ink or selection.
            DrawingArea.PreviewMouseLeftButtonDown += DrawingArea_MouseDown;
            DrawingArea.PreviewMouseLeftButtonUp += DrawingArea_MouseUp;
            DrawingArea.PreviewMouseMove += DrawingArea_MouseMove;
            DrawingArea.PreviewKeyDown += DrawingArea_KeyDown;
            DrawingArea.PreviewKeyUp += DrawingArea_KeyUp;
            DrawingArea.Strokes.StrokesChanged += Strokes_StrokesChanged;
            DrawingArea.SelectionMoving += MyInkCanvas_SelectionMovingOrResizing;
            DrawingArea.SelectionResizing += MyInkCanvas_SelectionMovingOrResizing;
            DrawingArea.SelectionChanged += MyInkCanvas_SelectionChanged;
            _index = 0;
            _toAngleNone = true;
            _anglePhase = Angle.Phase.None;
            _shouldPaint = false;
            DrawingArea.UseCustomCursor = true;
            _angles = new List<Angle>();
            _sways = new List<Sway>();

            // Releases over the rubber-band rectangle also end the gesture, since that rectangle
            // is raised above the other children during a band drag.
            drawControl.antsRect.MouseLeftButtonUp += DrawingArea_MouseUp;
        }


        private void DrawingArea_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift while the second arm is snapped redraws that arm unsnapped to the
            // last pointer position and sets the phase back to Finish; DrawingArea_KeyDown does
            // the opposite.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_anglePhase == Angle.Phase.Snap)
                {
                    _anglePhase = Angle.Phase.Finish;
                    _angleFinish = true;

                    var sl = new Line
                    {
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                        X1 = _angleX,
                        Y1 = _angleY,
                        X2 = _mousePos.X,
                        Y2 = _mousePos.Y,
                        Stretch = Stretch.Fill,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                    };

                    // Left and top are the smaller coordinate of each endpoint pair, so the line
                    // sits correctly whichever way it points.
                    InkCanvas.SetLeft(sl, CalculateLeftProperty(_angleX, _mousePos.X));
                    InkCanvas.SetTop(sl, CalculateTopProperty(_angleY, _mousePos.Y));

                    sl.MouseLeftButtonUp += DrawingArea_MouseUp;

                    // Removes everything added since the last press, which includes the earlier
                    // second-arm previews and any label or arc AddAngle added for them.
                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    var ah = new AngleHelper();
                    DrawingArea.Children.Add(sl);

                    var length1 = ah.LineLength(_tempAngle);
                    var length2 = ah.LineLength(sl);

                    _tempAngleTwo = sl;

                    // Both arms must be at least CalcMinLength (30) long for the angle to be
                    // added; if not, _angleCleanUp marks the previews for removal on release. For
                    // example, arms of 45 and 20 set _angleCleanUp.
                    if (_tempAngle != null)
                        if (length1 >= CalcMinLength() && length2 >= CalcMinLength())
                        {
                            AddAngle(_tempAngle, sl, new Point(_angleX, _angleY));
                            _angleCleanUp = false;
                        }
                        else _angleCleanUp = true;
                }
            }
        }

        private static void TextInput(object sender, TextChangedEventArgs e)
        {
            // Resizes a text box to fit its text: under 10 characters it is 100 wide, 11 to 29
            // characters give 10 units per character (20 characters give 200), and 30 or more cap
            // it at 300; a length of exactly 10 matches no branch and keeps the current width.
            // From two lines upward the height is 25 per line.
            var textbox = e.Source as TextBox;

            if (textbox != null)
            {
                if (textbox.Text.Length < 10)
                    textbox.Width = 100;
                else if (textbox.Text.Length > 10 && textbox.Text.Length < 30)
                    textbox.Width = textbox.Text.Length*10;
                else if (textbox.Text.Length >= 30)
                    textbox.Width = 300;

                if (textbox.LineCount >= 2)
                    textbox.Height = textbox.LineCount*25;
            }
        }

        private void MyInkCanvas_SelectionChanged(object sender, EventArgs e)
        {
            // In Delete mode, any change of selection removes the selected strokes and every
            // selected child that is neither a Line nor a RichTextBox.
            if (_tool == Tool.Delete)
            {
                // Deleting the selection if we're in delete mode.

                var el = DrawingArea.GetSelectedElements();
                var s = DrawingArea.GetSelectedStrokes();

                for (var i = 0; i < el.Count; i++)
                {
                    var l = el[i] as Line;
                    var r = el[i] as RichTextBox;

                    if (l == null && r == null) DrawingArea.Children.Remove(el[i]);
                }
                for (var i = 0; i < s.Count; i++)
                {
                    DrawingArea.Strokes.Remove(s[i]);
                }
            }

            // Set false first and then true only for a lone TextBox, so listeners see false and
            // then true when such a selection is made.
            InteractionCaptured = false;
            var elements = DrawingArea.GetSelectedElements();

            if (elements.Count == 1 && elements[0].GetType() == typeof(TextBox))
                InteractionCaptured = true;
        }

        private static void MyInkCanvas_SelectionMovingOrResizing(object sender, InkCanvasSelectionEditingEventArgs e)
        {
        }

        private static void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
        }

        private void DrawingArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift in phase Finish moves to Snap and redraws the second arm snapped to
            // horizontal or vertical through SnapPosition.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_anglePhase == Angle.Phase.Finish)
                {
                    _anglePhase = Angle.Phase.Snap;
                    _angleFinish = true;

                    var sl = new Line
                    {
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                        X1 = _angleX,
                        Y1 = _angleY,
                        X2 = SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).X,
                        Y2 = SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).Y,
                        Stretch = Stretch.Fill,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                    };

                    InkCanvas.SetLeft(
                        sl,
                        CalculateLeftProperty(
                            _angleX,
                            SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).X));
                    InkCanvas.SetTop(
                        sl,
                        CalculateTopProperty(
                            _angleY,
                            SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).Y));

                    sl.MouseLeftButtonUp += DrawingArea_MouseUp;

                    // Clears the unsnapped second-arm preview (and any angle label or arc added
                    // for it) before the snapped arm is added.
                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(sl);

                    var ah = new AngleHelper();

                    var length1 = ah.LineLength(_tempAngle);
                    var length2 = ah.LineLength(sl);

                    _tempAngleTwo = sl;

                    if (_tempAngle != null)
                        if (length1 >= CalcMinLength() && length2 >= CalcMinLength())
                        {
                            AddAngle(_tempAngle, sl, new Point(_angleX, _angleY));
                            _angleCleanUp = false;
                        }
                        else _angleCleanUp = true;
                }
            }

            // Delete acts only while the canvas has keyboard focus, so the key does not remove
            // shapes while a text box has focus.
            if (e.Key == Key.Delete)
            {
                if (DrawingArea.IsFocused)
                {
                    // Copies the selection and the children into arrays so that removing from
                    // Children does not disturb either loop.
                    var s = new UIElement[DrawingArea.GetSelectedElements().Count];
                    DrawingArea.GetSelectedElements().CopyTo(s, 0);
                    var shapes = new UIElement[DrawingArea.Children.Count];
                    DrawingArea.Children.CopyTo(shapes, 0);
                    if (s.Length > 0)
                    {
                        for (var k = 0; k < s.Length; k++)
                        {
                            for (var j = 0; j < shapes.Length; j++)
                            {
                                if (s[k].Equals(shapes[j]))
                                {
                                    var l = s[k] as Line;
                                    var r = s[k] as RichTextBox;

                                    // A selected Line is removed on its own, a RichTextBox is left
                                    // in place, and any other selected child is removed.
                                    if (l != null)
                                        DrawingArea.Children.Remove(l);
                                    else if (r == null)
                                        DrawingArea.Children.Remove(s[k]);
                                    // Each removal lowers _index by one, but never below 0.
                                    if (_index > 0) _index--;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void DrawingArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Everything added to the canvas from this index onward counts as this gesture's
            // preview.
            _index = DrawingArea.Children.Count;
            if (e.RightButton != MouseButtonState.Pressed)
            {
                // Panning returns before _shouldPaint is set, so mouse moves draw nothing with
                // that tool.
                if (_tool == Tool.Panning)
                    return;

                _oldX = e.GetPosition(DrawingArea).X;
                _oldY = e.GetPosition(DrawingArea).Y;
                _shouldPaint = true;
                _elementToDrag = null;

                if (_index < 0)
                    _index = 0;

                // Sway places its whole marker on the press; the following moves drag it.
                if (_tool == Tool.Sway) AddSway(e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y);

                // A press inside an existing hit-testable TextBox adds no new box, so clicking
                // into text lets the user edit it.
                if (_tool == Tool.Text)
                    if (!InTextBound(e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y))
                        AddText("Text...", e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y);

                if (_tool == Tool.Move)
                {
                    // e.Source is the child that was hit, or the canvas itself when the press
                    // lands on empty space; that case is cleared so the canvas is never dragged.
                    _elementToDrag= e.Source as FrameworkElement;
                    if (ReferenceEquals(_elementToDrag, DrawingArea)) _elementToDrag = null;
                    var strokes = DrawingArea.Strokes;
                    // A stroke is chosen when the press falls inside its bounding box, so an
                    // element and a stroke can both be picked up by one press.
                    _strokeToDrag = FindSelectedStroke(strokes, _oldX, _oldY);
                    if (_elementToDrag != null)
                    {
                        // Switches _oldX/_oldY from the press point to the element's left/top; an
                        // unset InkCanvas.Left or Top is NaN and is treated as 0.
                        _oldX = (double)_elementToDrag.GetValue(InkCanvas.LeftProperty);
                        _oldY = (double)_elementToDrag.GetValue(InkCanvas.TopProperty);
                        if (Double.IsNaN(_oldX)) _oldX = 0;
                        if (Double.IsNaN(_oldY)) _oldY = 0;
                        originalShapePos = new Point(_oldX,_oldY);
                        // For example, an element at (100,50) pressed at (120,60) and moved to
                        // (150,90) ends up at (130,80).
                        mouseDownPos = e.GetPosition(sender as UIElement);
                        DrawingArea.Select(null, new UIElement[] { _elementToDrag });
                    }

                    if (_strokeToDrag != null && _strokeToDrag != null)
                    {
                        // A stroke has no left/top, so its smallest stylus X and Y act as its
                        // origin during the drag.
                        _oldX = FindMinXStylusPoint(_strokeToDrag);
                        _oldY = FindMinYStylusPoint(_strokeToDrag);
                        if (Double.IsNaN(_oldX)) _oldX = 0;
                        if (Double.IsNaN(_oldY)) _oldY = 0;
                        originalShapePos = new Point(_oldX, _oldY);
                        mouseDownPos = e.GetPosition(sender as UIElement);
                        var ss = new StrokeCollection();
                        ss.Add(_strokeToDrag);
                        DrawingArea.Select(ss);
                    }

                }

                if (_tool == Tool.MarchingAnts)
                {
                    // Rectangle rubber-band selection
                    var wasdown = DrawingArea.GetSelectedElements().Count;
                    // GetLines gathers every Line child, and InLineAdorner decides whether the
                    // press counts as being on a line's adorner.
                    if (InLineAdorner(GetLines(), _oldX, _oldY))
                    {
                        _elementToDrag = null;
                        _doSelect = false;
                        DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    }
                    else
                    {
                        // The press is tested against the selection bounds, the selected elements
                        // and the selected strokes, each with a 15-unit margin; a press outside
                        // all three starts a new rubber band.
                        var inAntsBounds = RectInBound(DrawingArea.GetSelectionBounds(), _oldX, _oldY);
                        var inAntsBoundsElements = RectInBound(DrawingArea.GetSelectedElements(), _oldX, _oldY);
                        var inAntsBoundsStrokes = RectInBound(DrawingArea.GetSelectedStrokes(), _oldX, _oldY);

                        if (!inAntsBounds && !inAntsBoundsElements && !inAntsBoundsStrokes)
                        {
                            _startDrag = e.GetPosition(DrawingArea);
                            // Raises the rubber-band rectangle above every current child so it is
                            // drawn on top.
                            Panel.SetZIndex(this.drawControl.antsRect, DrawingArea.Children.Count);
                            // Capture keeps mouse moves coming to the canvas during the band drag,
                            // and MouseMove uses IsMouseCaptured to tell a band drag from a
                            // selection drag.
                            if (!DrawingArea.IsMouseCaptured)
                                DrawingArea.CaptureMouse();
                            DrawingArea.Select(new UIElement[] { });
                            _doSelect = true;
                        }
                        else
                        {
                            // With exactly one selected non-RichTextBox element, the controller
                            // records it and its start position so MouseMove can drag it itself.
                            if (DrawingArea.GetSelectedElements().Count == 1)
                            {

                                _elementToDrag = DrawingArea.GetSelectedElements()[0] as FrameworkElement;
                                if (_elementToDrag != null)
                                    if(_elementToDrag.GetType() != typeof(RichTextBox))
                                    {
                                        _oldX = (double)_elementToDrag.GetValue(InkCanvas.LeftProperty);
                                        _oldY = (double)_elementToDrag.GetValue(InkCanvas.TopProperty);
                                        if (Double.IsNaN(_oldX)) _oldX = 0;
                                        if (Double.IsNaN(_oldY)) _oldY = 0;
                                        originalShapePos = new Point(_oldX, _oldY);
                                        mouseDownPos = e.GetPosition(sender as UIElement);
                                        DrawingArea.Select(null, new UIElement[] { _elementToDrag });
                                        _backToAnts = true;
                                    }
                            }
                            // setTool runs ResetTools, which also drops any angle still under
                            // construction.
                            setTool(Tool.Select);
                            _backToAnts = true;
                            _doSelect = false;
                        }
                    }
                }

                // Right after the switch above, _tool is Select and _backToAnts is true, so the
                // tool goes straight back to MarchingAnts; both tools give the canvas Select
                // editing mode, and the canvas moves the selection.
                if (_tool == Tool.Select && _backToAnts)
                    setTool(Tool.MarchingAnts);

                // Erases the strokes whose bounds contain the press and the children under it;
                // lines, paths, labels and ellipses go through the angle and sway lookups so that
                // a whole group is removed together.
                if (_tool == Tool.Delete)
                {
                    // Deleting any element under the mouse
                    var u = DrawingArea.Children;
                    var t = DrawingArea.Strokes;
                    for (var i = 0; i < t.Count; i++)
                    {
                        if (InBound(t[i], _oldX, _oldY))
                            DrawingArea.Strokes.Remove(t[i]);
                    }
                    for (var i = 0; i < u.Count; i++)
                    {
                        if (InBound(u[i], _oldX, _oldY))
                        {
                            var l = u[i] as Line;
                            var p = u[i] as Path;
                            var r = u[i] as RichTextBox;
                            var c = u[i] as Ellipse;

                            if (l != null) DeleteAngleLine(l);
                            if (p != null)
                            {
                                DeleteAngleArc(p);
                                DeleteSwayPath(p);
                            }
                            if (r != null) DeleteAngleText(r);
                            if (c != null) DeleteSwayEllipse(c);
                            if (l == null && p == null && r == null && c == null)
                                DrawingArea.Children.Remove(u[i]);
                        }
                    }
                }

                // In phase None a press sets _toAngleNone, so the release enters ClickOne; in any
                // other phase the press changes nothing here.
                if (_tool == Tool.Angle)
                {
                    if (_anglePhase != Angle.Phase.None)
                        return;

                    _toAngleNone = true;
                }
            }
        }

        private void DrawingArea_MouseMove(object sender, MouseEventArgs e)
        {
            // Saved on every move, even with no button held, because the Shift key handlers redraw
            // the second arm from it.
            _mousePos = e.GetPosition(DrawingArea);

            // Previews are drawn only between a left press and its release.
            if (e.RightButton != MouseButtonState.Pressed && _shouldPaint)
            {
                var a = e.GetPosition(DrawingArea).X;
                var b = e.GetPosition(DrawingArea).Y;

                if (_tool == Tool.Sway && _tempSway != null)
                {
                    // Drags the sway just placed; the circle is kept 15 to the right of and 65
                    // above the lines' left/top.
                    var c = new Point(
                        e.GetPosition(sender as UIElement).X - _tempSway.Lines.Width / 2,
                        e.GetPosition(sender as UIElement).Y + _tempSway.Circle.Height / 2);

                    var a2 = c.X - mouseDownPos.X;
                    var b2 = c.Y - mouseDownPos.Y;

                    if (_tempSway.Lines != null) // These are the lines
                    {
                        _tempSway.Lines.SetValue(InkCanvas.LeftProperty, originalShapePos.X + a2);
                        _tempSway.Lines.SetValue(InkCanvas.TopProperty, originalShapePos.Y + b2);
                    }
                    if (_tempSway.Circle != null) // This is the circle attached to the lines
                    {
                        _tempSway.Circle.SetValue(InkCanvas.LeftProperty, originalShapePos.X + a2 + 15);
                        _tempSway.Circle.SetValue(InkCanvas.TopProperty, originalShapePos.Y + b2 - 65);
                    }
                }
                if (_tool == Tool.Text)
                {
                    // Keeps the canvas out of ink mode while a text box is being placed or
                    // dragged.
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;

                    if (_tempText != null)
                    {
                        var a3 = e.GetPosition(sender as UIElement).X;
                        var b3 = e.GetPosition(sender as UIElement).Y;
                        var c = new Point(a3,b3);

                        var a2 = c.X - mouseDownPos.X;
                        var b2 = c.Y - mouseDownPos.Y;

                        _tempText.SetValue(InkCanvas.LeftProperty, originalShapePos.X + a2);
                        _tempText.SetValue(InkCanvas.TopProperty, originalShapePos.Y + b2);
                    }
                }

                if (_tool == Tool.Ellipse)
                {
                    // The drag box runs from the press to the pointer: its size is the absolute
                    // difference and its left/top are the smaller coordinates, so dragging up or
                    // left also works. For example, a press at (100,100) with the pointer at
                    // (40,160) gives a 60 by 60 ellipse with left 40 and top 100.
                    var el = new Ellipse
                    {
                        Width = Math.Abs(_oldX - a),
                        Height = Math.Abs(_oldY - b),
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                    };
                    el.MouseLeftButtonUp += DrawingArea_MouseUp;

                    el.SetValue(InkCanvas.TopProperty, CalculateTopProperty(b, _oldY));
                    el.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(a, _oldX));

                    // Removes the previous frame's preview, meaning all children from _index on,
                    // before adding the new shape, so the drag leaves exactly one ellipse.
                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(el);

                    // UpdateInkCanvas re-applies InkHelper's editing mode and ink attributes to
                    // the canvas.
                    UpdateInkCanvas();
                }

                if (_tool == Tool.Circle)
                {
                    // The circle is centred on the press and its diameter is twice the
                    // press-to-pointer distance. For example, a press at (100,100) and pointer at
                    // (130,140) give x=60, y=80 and a diameter of 100.
                    var x = 2 * Math.Abs(_oldX - a);
                    var y = 2 * Math.Abs(_oldY - b);
                    var xy = x * x + y * y;
                    var diam = Math.Sqrt(xy);
                    var el = new Ellipse
                    {
                        Width = diam,
                        Height = diam,
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                    };
                    el.MouseLeftButtonUp += DrawingArea_MouseUp;

                    // The second argument is the smaller one, because the diameter is at least
                    // twice each axis offset; top and left are therefore the press point minus the
                    // radius, which is 50 in the example.
                    el.SetValue(InkCanvas.TopProperty, CalculateTopProperty(b + (diam / 2), _oldY - (diam / 2)));
                    el.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(a + (diam / 2), _oldX - (diam / 2)));

                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(el);

                    UpdateInkCanvas();
                }

                if (_tool == Tool.Rectangle)
                {
                    var el = new Rectangle
                    {
                        Width = Math.Abs(_oldX - a),
                        Height = Math.Abs(_oldY - b),
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                        RadiusX = 5,
                        RadiusY = 5,
                    };
                    el.MouseLeftButtonUp += DrawingArea_MouseUp;

                    el.SetValue(InkCanvas.TopProperty, CalculateTopProperty(b, _oldY));
                    el.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(a, _oldX));

                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(el);

                    UpdateInkCanvas();
                }

                if (_tool == Tool.Square)
                {
                    // The side equals the press-to-pointer distance (not doubled); an offset of
                    // (30,40) gives a side of 50.
                    var x = Math.Abs(_oldX - a);
                    var y = Math.Abs(_oldY - b);
                    var xy = x * x + y * y;
                    var side = Math.Sqrt(xy);
                    var el = new Rectangle
                    {
                        Width = side,
                        Height = side,
                        Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                        StrokeThickness = InkHelper.StrokeSize,
                        RadiusX = 5,
                        RadiusY = 5,
                    };
                    el.MouseLeftButtonUp += DrawingArea_MouseUp;

                    // As with the circle, the second argument is the smaller one, so the square is
                    // centred on the press with its top-left at the press minus 25 in the example.
                    el.SetValue(InkCanvas.TopProperty, CalculateTopProperty(b + (side / 2), _oldY - (side / 2)));
                    el.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(a + (side / 2), _oldX - (side / 2)));

                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(el);

                    UpdateInkCanvas();
                }

                if (_tool == Tool.Line)
                {
                    var sl = new Line
                        {
                            Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                            StrokeThickness = InkHelper.StrokeSize,
                            X1 = _oldX,
                            X2 = a,
                            Y1 = _oldY,
                            Y2 = b,
                            Stretch = Stretch.Fill,
                            StrokeStartLineCap = PenLineCap.Round,
                            StrokeEndLineCap = PenLineCap.Round,
                        };

                    // Positioned at the smaller coordinate of each endpoint pair, like the other
                    // shapes.
                    InkCanvas.SetLeft(sl, CalculateLeftProperty(_oldX, a));
                    InkCanvas.SetTop(sl, CalculateTopProperty(_oldY, b));

                    sl.MouseLeftButtonUp += DrawingArea_MouseUp;

                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(sl);

                    UpdateInkCanvas();
                }
                if (_tool == Tool.Move)
                {
                    // The offset is measured from mouseDownPos and added to the position saved on
                    // press, so errors do not build up from move to move.
                    var mouseDelta = e.GetPosition(sender as UIElement);
                    var deltaX = mouseDelta.X - mouseDownPos.X;
                    var deltaY = mouseDelta.Y - mouseDownPos.Y;

                    if (_elementToDrag != null)
                    {
                        _elementToDrag.SetValue(InkCanvas.LeftProperty, originalShapePos.X + deltaX);
                        _elementToDrag.SetValue(InkCanvas.TopProperty, originalShapePos.Y + deltaY);
                    }

                    if (_strokeToDrag != null)
                    {
                        
                        // Moves the stroke with a matrix that maps its current bounds onto a box
                        // of the same size at the target position; the sizes match, so the scale
                        // is 1 and only the translation remains.
                        var boundsToDrag = _strokeToDrag.GetBounds();
                        var boundsDest = new Rect(originalShapePos.X + deltaX, originalShapePos.Y + deltaY,boundsToDrag.Width, boundsToDrag.Height);
                        var m = GetTransformFromRectToRect(boundsToDrag, boundsDest);
                        _strokeToDrag.Transform(m, false);
                    }

                }

                if (_tool == Tool.MarchingAnts)
                {
                    // Capture means a band drag started on press, so the dashed rectangle is
                    // stretched from the press to the pointer; without capture it is fitted around
                    // the current selection.
                    if (DrawingArea.IsMouseCaptured)
                    {
                        var mousePos = e.GetPosition(DrawingArea);
                        // x and y are the band's top-left corner, the smaller of start and pointer
                        // on each axis.
                        var x = (_startDrag.X < mousePos.X) ? _startDrag.X : mousePos.X;
                        var y = (_startDrag.Y < mousePos.Y) ? _startDrag.Y : mousePos.Y;

                        if (drawControl.antsRect.Visibility != Visibility.Visible)
                            drawControl.antsRect.Visibility = Visibility.Visible;

                        drawControl.antsRect.RenderTransform = new TranslateTransform(x, y);
                        drawControl.antsRect.Width = Math.Abs(e.GetPosition(DrawingArea).X - _startDrag.X);
                        drawControl.antsRect.Height = Math.Abs(e.GetPosition(DrawingArea).Y - _startDrag.Y);

                        drawControl.antsRect.SetValue(InkCanvas.TopProperty, y);
                        drawControl.antsRect.SetValue(InkCanvas.LeftProperty, x);

                        _doSelect = true;
                    }
                    else
                    {
                        // GetSelectionBounds is empty when nothing is selected, and then the
                        // rectangle keeps its last size.
                        var tempRect = DrawingArea.GetSelectionBounds();

                        if (!tempRect.IsEmpty)
                        {
                            drawControl.antsRect.Width = tempRect.Width;
                            drawControl.antsRect.Height = tempRect.Height;

                            drawControl.antsRect.SetValue(InkCanvas.TopProperty, tempRect.Y);
                            drawControl.antsRect.SetValue(InkCanvas.LeftProperty, tempRect.X);
                        }
                        _doSelect = false;

                        if (DrawingArea.GetSelectedElements().Count == 1)
                        {
                            // With one selected element and the pointer at least 5 units inside
                            // the selection bounds, the element is dragged here unless it is a
                            // Path or a TextBox.
                            if (_elementToDrag != null
                                && RectInExactBound(DrawingArea.GetSelectionBounds(), a, b)
                                && _elementToDrag.GetType() != typeof (Path)
                                && _elementToDrag.GetType() != typeof (TextBox))
                            {
                                var mouseDelta = e.GetPosition(sender as UIElement);
                                var deltaX = mouseDelta.X - mouseDownPos.X;
                                var deltaY = mouseDelta.Y - mouseDownPos.Y;
                                if (_elementToDrag != null)
                                {
                                    _elementToDrag.SetValue(InkCanvas.LeftProperty,
                                        originalShapePos.X + deltaX);
                                    _elementToDrag.SetValue(InkCanvas.TopProperty, originalShapePos.Y + deltaY);
                                }
                            }
                            else
                            {
                                // Assigned directly instead of through setTool, so the editing
                                // mode stays Select, the angle state is kept and the canvas takes
                                // over the drag; the release then returns to MarchingAnts.
                                _tool = Tool.Select;
                                _backToAnts = true;
                            }
                        }

                    }
                }

                // Repeats the erase from the press at each pointer position, so dragging wipes out
                // everything it passes over.
                if (_tool == Tool.Delete)
                {
                    // Deleting any element under the mouse

                    var u = DrawingArea.Children;
                    var t = DrawingArea.Strokes;

                    for (var i = 0; i < t.Count; i++)
                    {
                        if (InBound(t[i], a, b))
                            DrawingArea.Strokes.Remove(t[i]);
                    }
                    for (var i = 0; i < u.Count; i++)
                    {
                        if (InBound(u[i], a, b))
                        {
                            var l = u[i] as Line;
                            var p = u[i] as Path;
                            var r = u[i] as RichTextBox;
                            var c = u[i] as Ellipse;

                            if (l != null) DeleteAngleLine(l);
                            if (p != null)
                            {
                                DeleteAngleArc(p);
                                DeleteSwayPath(p);
                            }
                            if (r != null) DeleteAngleText(r);
                            if (c != null) DeleteSwayEllipse(c);
                            if (l == null && p == null && r == null && c == null)
                                DrawingArea.Children.Remove(u[i]);
                        }
                    }
                }

                // Pressing and dragging draws the first arm from the press to the pointer; the
                // phase becomes DragClick and the pointer becomes the vertex.
                if (_tool == Tool.Angle && _anglePhase != Angle.Phase.Finish)
                {
                    var ln = new Line
                        {
                            Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                            StrokeThickness = InkHelper.StrokeSize,
                            X1 = _oldX,
                            Y1 = _oldY,
                            X2 = e.GetPosition(DrawingArea).X,
                            Y2 = e.GetPosition(DrawingArea).Y,
                            Stretch = Stretch.Fill,
                            StrokeStartLineCap = PenLineCap.Round,
                            StrokeEndLineCap = PenLineCap.Round,
                        };

                    InkCanvas.SetLeft(ln, CalculateLeftProperty(_oldX, e.GetPosition(DrawingArea).X));
                    InkCanvas.SetTop(ln, CalculateTopProperty(_oldY, e.GetPosition(DrawingArea).Y));

                    ln.MouseLeftButtonUp += DrawingArea_MouseUp;

                    if (DrawingArea.Children.Count - 1 >= 0)
                        DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                    DrawingArea.Children.Add(ln);

                    _anglePhase = Angle.Phase.DragClick;
                    _tempAngle = ln;
                    _angleX = e.GetPosition(DrawingArea).X;
                    _angleY = e.GetPosition(DrawingArea).Y;
                    _tempAngleTwo = ln;

                    UpdateInkCanvas();
                }
            }

            // With no button held, the angle follows the pointer: in ClickOne the first arm trails
            // from the first click, in Finish the second arm trails from the vertex, and in Snap
            // the second arm is snapped to horizontal or vertical.
            if (e.RightButton != MouseButtonState.Pressed && e.LeftButton != MouseButtonState.Pressed)
                if (_tool == Tool.Angle)
                    switch (_anglePhase)
                    {
                        case Angle.Phase.ClickOne:
                            var sl = new Line
                            {
                                Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                                StrokeThickness = InkHelper.StrokeSize,
                                X1 = _oldX,
                                Y1 = _oldY,
                                X2 = e.GetPosition(DrawingArea).X,
                                Y2 = e.GetPosition(DrawingArea).Y,
                                Stretch = Stretch.Fill,
                                StrokeStartLineCap = PenLineCap.Round,
                                StrokeEndLineCap = PenLineCap.Round,
                            };

                            InkCanvas.SetLeft(
                                sl,
                                CalculateLeftProperty(_oldX, e.GetPosition(DrawingArea).X));
                            InkCanvas.SetTop(
                                sl,
                                CalculateTopProperty(_oldY, e.GetPosition(DrawingArea).Y));

                            sl.MouseLeftButtonUp += DrawingArea_MouseUp;

                            if (DrawingArea.Children.Count - 1 >= 0)
                                DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                            DrawingArea.Children.Add(sl);

                            // Tells the next release that a first arm exists, so the phase can
                            // advance to Finish.
                            _phaseUp = true;
                            _tempAngle = sl;
                            _angleX = e.GetPosition(DrawingArea).X;
                            _angleY = e.GetPosition(DrawingArea).Y;
                            break;

                        case Angle.Phase.Finish:
                            _angleFinish = true;

                            var sl2 = new Line
                            {
                                Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                                StrokeThickness = InkHelper.StrokeSize,
                                X1 = _angleX,
                                Y1 = _angleY,
                                X2 = e.GetPosition(DrawingArea).X,
                                Y2 = e.GetPosition(DrawingArea).Y,
                                Stretch = Stretch.Fill,
                                StrokeStartLineCap = PenLineCap.Round,
                                StrokeEndLineCap = PenLineCap.Round,
                            };

                            InkCanvas.SetLeft(
                                sl2,
                                CalculateLeftProperty(_angleX, e.GetPosition(DrawingArea).X));
                            InkCanvas.SetTop(
                                sl2,
                                CalculateTopProperty(_angleY, e.GetPosition(DrawingArea).Y));

                            sl2.MouseLeftButtonUp += DrawingArea_MouseUp;

                            if (DrawingArea.Children.Count - 1 >= 0)
                                DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                            var ah = new AngleHelper();
                            DrawingArea.Children.Add(sl2);

                            var length1 = ah.LineLength(_tempAngle);
                            var length2 = ah.LineLength(sl2);

                            _tempAngleTwo = sl2;

                            // Each move that leaves both arms long enough adds a label and arc for
                            // this preview; the next move's RemoveRange removes them from the
                            // canvas again.
                            if (_tempAngle != null)
                                if (length1 >= CalcMinLength() && length2 >= CalcMinLength())
                                {
                                    AddAngle(
                                        _tempAngle,
                                        sl2,
                                        new Point(_angleX, _angleY));
                                    _angleCleanUp = false;
                                }
                                else _angleCleanUp = true;

                            break;
                        case Angle.Phase.Snap:
                            _angleFinish = true;

                            // SnapPosition takes the first arm and the raw pointer and returns a
                            // point straight across or straight below the vertex.
                            var sl3 = new Line
                            {
                                Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                                StrokeThickness = InkHelper.StrokeSize,
                                X1 = _angleX,
                                Y1 = _angleY,
                                X2 = SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).X,
                                Y2 = SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).Y,
                                Stretch = Stretch.Fill,
                                StrokeStartLineCap = PenLineCap.Round,
                                StrokeEndLineCap = PenLineCap.Round,
                            };

                            InkCanvas.SetLeft(
                                sl3,
                                CalculateLeftProperty(
                                    _angleX,
                                    SnapPosition(
                                        _tempAngle,
                                        e.GetPosition(DrawingArea).X,
                                        e.GetPosition(DrawingArea).Y).X));
                            InkCanvas.SetTop(
                                sl3,
                                CalculateTopProperty(
                                    _angleY,
                                    SnapPosition(
                                        _tempAngle,
                                        e.GetPosition(DrawingArea).X,
                                        e.GetPosition(DrawingArea).Y).Y));

                            sl3.MouseLeftButtonUp += DrawingArea_MouseUp;

                            if (DrawingArea.Children.Count - 1 >= 0)
                                DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count - _index);

                            DrawingArea.Children.Add(sl3);

                            var ah2 = new AngleHelper();

                            var length1_2 = ah2.LineLength(_tempAngle);
                            var length2_2 = ah2.LineLength(sl3);

                            _tempAngleTwo = sl3;

                            if (_tempAngle != null)
                                if (length1_2 >= CalcMinLength() && length2_2 >= CalcMinLength())
                                {
                                    AddAngle(_tempAngle, sl3, new Point(_angleX, _angleY));
                                    _angleCleanUp = false;
                                }
                                else _angleCleanUp = true;

                            break;
                    }

            if (_tool == Tool.Freehand)
            {
                // UpdateInkCanvas runs on every move in Freehand, pressed or not, so a new colour
                // or size reaches the next ink stroke.
                UpdateInkCanvas();
            }
        }

        private void DrawingArea_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (e.ChangedButton != MouseButton.Right)
            {
                // Returns to MarchingAnts after a selection drag that began from it.
                if (_backToAnts && _tool == Tool.Select)
                    setTool(Tool.MarchingAnts);

                // Stops mouse moves from drawing until the next press.
                _shouldPaint = false;

                if (_index < 0)
                    _index = 0;

                if (_tool == Tool.Move)
                {
                    if (_elementToDrag != null)
                    {
                    // Reselects the dragged element so the selection box appears at its new
                    // position.
                    DrawingArea.Select(null, new UIElement[] { _elementToDrag });
                    }

                    if (_strokeToDrag != null)
                    {
                        DrawingArea.Select(new StrokeCollection { _strokeToDrag });
                }

                    setTool(Tool.Move);
                }

                if (_tool == Tool.Sway)
                {
                    setTool(Tool.MarchingAnts);
                    // setTool does not raise ToolChangedEvent, so the event is raised here to
                    // report the switch.
                    InvokeToolChangedEvent(Tool.MarchingAnts);
                    if (_tempSway != null)
                        DrawingArea.Select(_tempSway.UIElements());

                    _tempSway = null;
                }

                if (_tool == Tool.MarchingAnts)
                {
                    // Only a band drag selects here; a press on an existing selection leaves
                    // _doSelect false.
                    if (this._doSelect)
                    {
                        if (DrawingArea.IsMouseCaptured)
                            DrawingArea.ReleaseMouseCapture();

                        var l1 = DrawingArea.Children;
                        var l2 = DrawingArea.Strokes;
                        var selectedShapes = new UIElement[] { };
                        var selectedStrokes = new StrokeCollection();

                        // Select all the shapes that are within the rubber-band
                        for (var i = 0; i < l1.Count; i++)//to see if objects are within the adorner marching ants
                        {
                            // A child counts as covered when its box intersects the band's box, so
                            // partial overlap is enough.
                            if (InBound(drawControl.antsRect, l1[i]))
                            {
                                selectedShapes = AddShapeToArray(selectedShapes, l1[i]);
                            }
                        }

                        for (var i = 0; i < l2.Count; i++)
                        {
                            if (InBound(drawControl.antsRect, l2[i]))
                            {
                                selectedStrokes.Add(l2[i]);
                            }
                        }
                        // SelectShapes appends the other parts of any angle or sway that was
                        // touched, so those groups are selected whole.
                        DrawingArea.Select(selectedStrokes, SelectShapes(selectedShapes));

                        // Hides the band once its selection has been made.
                        drawControl.antsRect.Visibility = Visibility.Collapsed;
                    }
                }

                if (_tool == Tool.Text)
                {
                    setTool(Tool.MarchingAnts);
                    InvokeToolChangedEvent(Tool.MarchingAnts);
                    // The new text box is selected and focused and its placeholder text selected,
                    // so typing replaces that text.
                    if (_tempText != null)
                    {
                        DrawingArea.Select(new UIElement[] { _tempText });
                        _tempText.Focus();
                        _tempText.SelectAll();
                    }

                    _tempText = null;
                }

                if (_tool == Tool.Angle)
                {
                    // Moves _index past everything placed so far, so the next angle preview does
                    // not remove finished arms.
                    _index = DrawingArea.Children.Count;

                    var a = new AngleHelper();

                    // The release advances the angle steps: None goes to ClickOne after a fresh
                    // press, DragClick goes to Finish, ClickOne goes to Finish once a first arm
                    // exists, and Finish or Snap remove too-short previews and reset to None once
                    // a second arm has been drawn.
                    switch (_anglePhase)
                    {
                        case Angle.Phase.None:
                            if (_toAngleNone)
                                _anglePhase = Angle.Phase.ClickOne;
                            _toAngleNone = false;
                            break;

                        case Angle.Phase.DragClick:
                            _anglePhase = Angle.Phase.Finish;
                            // A drag shorter than 10 counts as a click, so the phase becomes
                            // ClickOne and the first arm follows the pointer until the next click;
                            // a 6-unit drag behaves this way.
                            if (a.LineLength(_tempAngle) < 10)
                            {
                                _anglePhase = Angle.Phase.ClickOne;
                                _phaseUp = false;
                            }

                            break;

                        case Angle.Phase.ClickOne:
                            if (_phaseUp)
                                _anglePhase = Angle.Phase.Finish;
                            _angleFinish = false;
                            break;

                        case Angle.Phase.Finish:
                            if (_angleCleanUp)
                            {
                                DeleteAngleLine(_tempAngle);
                                DeleteAngleLine(_tempAngleTwo);
                            }
                            // Resets only after a second arm has been previewed, so a release
                            // without moving leaves the angle open.
                            if (_angleFinish)
                            {
                                _anglePhase = Angle.Phase.None;
                                _tAngle = null;
                                _tempAngle = null;
                                _tempAngleTwo = null;
                                _toAngleNone = false;
                                _angleCleanUp = false;
                            }
                            break;

                        case Angle.Phase.Snap:
                            if (_angleCleanUp)
                            {
                                DeleteAngleLine(_tempAngle);
                                DeleteAngleLine(_tempAngleTwo);
                            }
                            if (_angleFinish)
                            {
                                _anglePhase = Angle.Phase.None;
                                _tAngle = null;
                                _tempAngle = null;
                                _tempAngleTwo = null;
                                _toAngleNone = false;
                                _angleCleanUp = false;
                            }
                            break;
                    }
                }
            }
        }
        
        private static void SetupInkCanvas()
        {
            // Sets the shared defaults (ink mode, red stroke, fill with alpha 0, size 2.5) and
            // passes a folder under the user's application data to InkHelper.ProcessDirectory;
            // each new controller resets these static values.
            InkHelper.EditingMode = InkCanvasEditingMode.Ink;
            InkHelper.StrokeBrush = new SolidColorBrush(Colors.Red);
            InkHelper.FillBrush = new SolidColorBrush { Color = new Color { A = 0 } };
            InkHelper.StrokeSize = 2.5;

            var path = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData) + "\\InkSample";
            InkHelper.ProcessDirectory(path);
        }

        public void UpdateInkCanvas()
        {
            // Builds new ink attributes from InkHelper: its brush colour (black if there is no
            // brush), and its stroke size, or 2 when that size is 0.
            _inkAttributes = new DrawingAttributes { Color = (InkHelper.StrokeBrush != null) ? InkHelper.StrokeBrush.Color : Colors.Black };

            if (InkHelper.StrokeSize != 0)
            {
                _inkAttributes.Height = InkHelper.StrokeSize;
                _inkAttributes.Width = InkHelper.StrokeSize;
            }
            else
            {
                _inkAttributes.Height = 2;
                _inkAttributes.Width = 2;
            }

            // Copies the shared editing mode to the canvas, which is how a tool's mode reaches it
            // during a drag.
            DrawingArea.EditingMode = InkHelper.EditingMode;
            DrawingArea.DefaultDrawingAttributes = _inkAttributes;
            _inkAttributes.FitToCurve = true;
            _inkAttributes.IgnorePressure = true;
        }

        public void UndoDrawing()
        {
        }

        public void RedoDrawing()
        {
        }
        
        public void SetCursor(Cursor c)
        {
            // Takes effect because the constructor sets UseCustomCursor, so the canvas shows this
            // cursor instead of the one for its editing mode.
            DrawingArea.Cursor = c;
        }

        /// <summary>
        /// Each call first runs ResetTools, then stores the tool and sets the matching editing mode
        /// on both InkHelper and the canvas: Ink for Freehand, Select for Select, MarchingAnts and
        /// Eraser, and None for the others; Clear wipes the canvas and leaves the editing mode
        /// unchanged.
        /// </summary>
        private void setTool(Tool t)
        {
            ResetTools();

            _tool = t;

            // Hit testing on the view box is turned back on for every tool and turned off only in
            // the default branch.
            drawControl.viewBox.IsHitTestVisible = true;

            switch (t)
            {
                case Tool.Ellipse:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Circle:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Rectangle:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Square:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Line:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Freehand:
                    InkHelper.EditingMode = InkCanvasEditingMode.Ink;
                    DrawingArea.EditingMode = InkCanvasEditingMode.Ink;
                    break;

                case Tool.Select:
                    InkHelper.EditingMode = InkCanvasEditingMode.Select;
                    DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                    break;

                case Tool.MarchingAnts:
                    InkHelper.EditingMode = InkCanvasEditingMode.Select;
                    DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                    break;

                case Tool.Panning:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;
                case Tool.Move:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Eraser:
                    InkHelper.EditingMode = InkCanvasEditingMode.Select;
                    DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                    break;

                case Tool.Clear:
                    ClearAll();
                    break;

                case Tool.Text:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Delete:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;

                case Tool.Angle:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;
                case Tool.Sway:
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;
                default:
                    drawControl.viewBox.IsHitTestVisible = false;
                    InkHelper.EditingMode = InkCanvasEditingMode.None;
                    DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    break;
            }
        }

        /// <summary>
        /// Drops the angle still under construction: the phase goes back to None, and its arms,
        /// label and arc are removed; once a release has reset the angle state, _tAngle is null and
        /// a finished angle stays.
        /// </summary>
        private void ResetTools()
        {
            _anglePhase = Angle.Phase.None;
            DeleteAngle(_tAngle);
        }

        /// <summary>
        /// Builds the angle annotation at the vertex: a label showing AngleHelper's angle value
        /// with a degree sign, placed at AnglePoint, and a shaded wedge between the points where
        /// each arm crosses a circle of radius 30 around the vertex.
        /// </summary>
        private void AddAngle(Line l1, Line l2, Point point)
        {
            var document = new FlowDocument
                               {
                                   TextAlignment = TextAlignment.Left
                               };

            var textRange = new TextRange(document.ContentStart, document.ContentEnd);

            var a = new AngleHelper();

            var angle = new Angle(a.CalculateSmartIntersectionAngle(point, l1, l2));
            textRange.Text = angle.AngleValue + "°";

            var rd = new RichTextBox(document)
                         {
                             Background = Brushes.Transparent,
                             BorderThickness = new Thickness(0),
                             AcceptsReturn = true,
                             AcceptsTab = true,
                             Width = 50, // Width of TextBox
                             Height = 20, // Height of TextBox
                             FontSize = 14,
                             IsHitTestVisible = false,
                             Foreground = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                         };

            // Labels ignore hit testing, so clicks pass through them to the canvas.
            rd.IsHitTestVisible = false;

            var t = a.AnglePoint(l1, l2, point);

            // The first crossing point of each arm with the radius-30 circle becomes one end of
            // the wedge; an arm that misses the circle sets same, and then nothing is added.
            IntersectionObject i1 = IntersectionMethods.LineSegmentToCircleIntersection(
                (float) l1.X1,
                (float) l1.Y1,
                (float) l1.X2,
                (float) l1.Y2,
                (float) point.X, (float) point.Y, 30);

            IntersectionObject i2 = IntersectionMethods.LineSegmentToCircleIntersection(
                (float) l2.X1,
                (float) l2.Y1,
                (float) l2.X2,
                (float) l2.Y2,
                (float) point.X, (float) point.Y, 30);

            var p1 = new Point(0, 0);
            var p2 = new Point(0, 0);
            var same = false;

            if (i1.Points.Count > 0)
                p1 = new Point(i1.Points[0].X, i1.Points[0].Y);
            else same = true;
            if (i2.Points.Count > 0)
                p2 = new Point(i2.Points[0].X, i2.Points[0].Y);
            else same = true;

            var P = CreateArcPath(
                    p1,
                    p2,
                    point);

            SetProperties(P);

            rd.SetValue(InkCanvas.LeftProperty, t.X);
            rd.SetValue(InkCanvas.TopProperty, t.Y);

            // The label and wedge are added, and the angle recorded in _angles and _tAngle, only
            // when both arms are at least 30 long and both cross the circle.
            if (a.LineLength(l1) >= CalcMinLength() && a.LineLength(l2) >= CalcMinLength())
                if (!same)
                {
                    rd.IsHitTestVisible = false;
                    DrawingArea.Children.Add(rd);
                    if (i2.Points.Count > 0)
                        DrawingArea.Children.Add(P);

                    // Keeps every part on the Angle so that deleting or selecting any one part
                    // finds the whole group.
                    angle.Arc = P;
                    angle.Lines = new List<Line>
                        {
                            l1,
                            l2
                        };
                    angle.TextBox = rd;
                    angle.Point = point;

                    _tAngle = angle;
                    _angles.Add(_tAngle);
                }
        }

        /// <summary>
        /// Builds two closed wedges from the same three points, one arcing clockwise from p2 to p1
        /// and the other clockwise from p1 to p2, each closed back through the vertex;
        /// AngleHelper.ShortestPath decides which one is returned.
        /// </summary>
        private static Path CreateArcPath(Point p1, Point p2, Point point)
        {
            var pathSegmentCollection =
                new List<PathSegment>
                    {
                        new ArcSegment(
                            p1,
                            new Size(50, 50),
                            0,
                            false,
                            SweepDirection.Clockwise,
                            true),
                        new LineSegment(
                            point, // End
                            true)
                    };

            var pathFigure = new PathFigure(
                p2, pathSegmentCollection, // Start
                true);

            var pathFigureCollection = new List<PathFigure> { pathFigure };

            var pathGeometry = new PathGeometry(pathFigureCollection);

            var ret = new Path
            {
                Data = pathGeometry,
                Stroke = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
                Fill = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
                IsHitTestVisible = false
            };

            var pathSegmentCollection2 =
                new List<PathSegment>
                    {
                        new ArcSegment(
                            p2,
                            new Size(50, 50),
                            0,
                            false,
                            SweepDirection.Clockwise,
                            true),
                        new LineSegment(
                            point, // End
                            true)
                    };

            var pathFigure2 = new PathFigure(
                p1, pathSegmentCollection2, // Start
                true);

            var pathFigureCollection2 = new List<PathFigure> { pathFigure2 };

            var pathGeometry2 = new PathGeometry(pathFigureCollection2);

            var ret2 = new Path
            {
                Data = pathGeometry2,
                Stroke = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
                Fill = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
                IsHitTestVisible = false
            };
            var a = new AngleHelper();

            return a.ShortestPath(ret, ret2);
        }

        private static void SetProperties(Path path)
        {
            // Places the path at its geometry's render bounds, taking left/top from the bounds'
            // corner and the size from its width and height, and skips any negative value.
            var area = path.Data;

            var bounds = area.GetRenderBounds(new Pen(Brushes.Yellow, 0.0));

            if (bounds.X >= 0)
                path.SetValue(InkCanvas.LeftProperty, bounds.X);

            if (bounds.Y >= 0)
                path.SetValue(InkCanvas.TopProperty, bounds.Y);

            if (bounds.Width >= 0)
                path.Width = bounds.Width;

            if (bounds.Height >= 0)
                path.Height = bounds.Height;

            // Uniform stretch scales the geometry into that box without distorting it.
            path.Stretch = Stretch.Uniform;
        }

        private void AddText(string s, double x, double y)
        {
            var document = new FlowDocument
                               {
                                   TextAlignment = TextAlignment.Left
                               };

            var textRange = new TextRange(document.ContentStart, document.ContentEnd);
            textRange.Text = s;

            // The box is a sixth of the canvas width and a ninth of its height, about 120 by 53 on
            // a 720 by 480 canvas.
            var rb = new TextBox
                         {
                             Background = Brushes.Transparent,
                             BorderThickness = new Thickness(0),
                             AcceptsReturn = true,
                             AcceptsTab = false,
                             AutoWordSelection = true,
                             Width = DrawingArea.ActualWidth/6, // Width of TextBox
                             Height = DrawingArea.ActualHeight/9, // Height of TextBox
                             FontSize = 18,
                             IsHitTestVisible = true,
                             Foreground = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                             Text = s,
                             TextWrapping = TextWrapping.WrapWithOverflow
                         };

            rb.SetValue(InkCanvas.LeftProperty, x);
            rb.SetValue(InkCanvas.TopProperty, y);

            // TextInput resizes the box as its text changes.
            rb.TextChanged += TextInput;

            DrawingArea.Children.Add(rb);

            // Kept so mouse moves can drag the box until the release.
            _tempText = rb;
        }

        private void AddSway(double x, double y)
        {
            var lines = new Path
            {
                Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                StrokeThickness = InkHelper.StrokeSize,
                Fill = InkHelper.FillBrush,
                Stretch = Stretch.Fill,
            };
            var circle = new Ellipse
            {
                Width = 70,
                Height = 70,
                Stroke = new SolidColorBrush(InkHelper.StrokeBrush.Color),
                StrokeThickness = InkHelper.StrokeSize,
                Fill = InkHelper.FillBrush,
            };

            // Shifts the circle so it is centred on the press point; x and y become its top-left
            // corner.
            x -= circle.Width / 2;
            y -= circle.Height / 2;
            circle.SetValue(InkCanvas.TopProperty, y);
            circle.SetValue(InkCanvas.LeftProperty, x);
            // Two vertical lines, each 200 long, start level with the circle's bottom (y+70): the
            // left one 15 outside the circle's left edge and the right one at x+85, which is 15
            // outside its right edge at x+70.
            var left = new LineGeometry
            {
                StartPoint = new Point(x - 15, y + 70),
                EndPoint = new Point(x - 15, y + 270)
            };
            var right = new LineGeometry
            {
                StartPoint = new Point(x + 85, y + 70),
                EndPoint = new Point(x + 85, y + 270)
            };

            var group = new GeometryGroup();
            group.Children.Add(left);
            group.Children.Add(right);

            lines.Data = group;
            // The path's box spans both lines, 100 wide (from x-15 to x+85) and 200 high, and is
            // placed at the left line's top.
            lines.Width = Math.Abs(left.StartPoint.X - right.EndPoint.X);
            lines.Height = Math.Abs(left.StartPoint.Y - right.EndPoint.Y);
            lines.SetValue(InkCanvas.LeftProperty, left.StartPoint.X);
            lines.SetValue(InkCanvas.TopProperty, left.StartPoint.Y);
            lines.SetValue(InkCanvas.RightProperty, double.NaN);
            lines.SetValue(InkCanvas.BottomProperty, double.NaN);
            lines.StrokeEndLineCap = PenLineCap.Round;
            lines.StrokeStartLineCap = PenLineCap.Round;
            lines.Fill = InkHelper.FillBrush;

            DrawingArea.Children.Add(lines);
            DrawingArea.Children.Add(circle);

            // Recorded in _sways so that delete and select treat the circle and lines as one item.
            _tempSway = new Sway {Circle = circle, Lines = lines};

            _sways.Add(_tempSway);
        }

        /// <summary>
        /// Reads and writes InkHelper's static size, so the value is shared with every controller;
        /// new shapes use it at once, and ink uses it after the next UpdateInkCanvas.
        /// </summary>
        public double DrawingThickness
        {
            get
            {
                return InkHelper.StrokeSize;
            }

            set
            {
                InkHelper.StrokeSize = value;
            }
        }

        public Color DrawingColor
        {
            get
            {
                return InkHelper.StrokeBrush.Color;
            }

            set
            {
                // Changes the colour on the existing shared brush instead of replacing the brush.
                InkHelper.StrokeBrush.Color = value;
            }
        }

        public Tool DrawingTool
        {
            get
            {
                return _tool;
            }

            set
            {
                // Goes through setTool, so setting the same tool again still resets any angle
                // under construction.
                setTool(value);
            }
        }

        public bool AngleSnap
        {
            get
            {
                return _snapAngle;
            }
            set
            {
                _snapAngle = value;
            }
        }

        public InkCanvas Drawing
        {
            get { return DrawingArea; }
            set { DrawingArea = value; }
        }

        /// <summary>
        /// Snaps the second arm's end to a horizontal or vertical line through the vertex, which is
        /// the first arm's end (X2, Y2). For example, with the vertex at (100,100) and the pointer
        /// at (110,180), 10 &lt; 80, so the result is (100,180), a vertical arm.
        /// </summary>
        private static Point SnapPosition(Line line, double currentX, double currentY)
        {
            var diffWidth = Math.Abs(line.X2 - currentX);
            var diffHeight = Math.Abs(line.Y2 - currentY);

            if (diffWidth < diffHeight)
                return new Point(line.X2, currentY);
            else
                return new Point(currentX, line.Y2);
        }

        /// <summary>
        /// Minimum arm length, in canvas units, for an angle to be labelled.
        /// </summary>
        private static double CalcMinLength()
        {
            return 30;
        }

        public void ClearAll()
        {

            // Removes all strokes and children, forgets every recorded angle and sway, and resets
            // _index to 0 so later previews start from the beginning.
            DrawingArea.Strokes.Clear();
            DrawingArea.Children.RemoveRange(0, DrawingArea.Children.Count);
            _index = 0;
            _angles.Clear();
            _sways.Clear();
        }

        #region Helper Methods

        /// <summary>
        /// Intersection test between two boxes built from each element's InkCanvas left/top and
        /// size; for a line, the size is the span between its endpoints.
        /// </summary>
        private static bool InBound(Rectangle r, UIElement s)
        {
            var shapeRectangle = new Rect(
               (double)s.GetValue(InkCanvas.LeftProperty),
               (double)s.GetValue(InkCanvas.TopProperty),
               ElementWidth(s),
               ElementHeight(s));

            var rectangle = new Rect(
               (double)r.GetValue(InkCanvas.LeftProperty),
               (double)r.GetValue(InkCanvas.TopProperty),
               ElementWidth(r),
               ElementHeight(r));

            return rectangle.IntersectsWith(shapeRectangle);
        }

        private static bool InBound(Rectangle r, Stroke s)
        {
            var shapeRectangle = new Rect(
               (double)r.GetValue(InkCanvas.LeftProperty),
               (double)r.GetValue(InkCanvas.TopProperty),
               ElementWidth(r),
               ElementHeight(r));

            // The stroke's geometry is measured with a pen of the current shared size, so the box
            // includes the stroke's width.
            var bounds = s.GetGeometry().GetRenderBounds(new Pen(InkHelper.StrokeBrush, InkHelper.StrokeSize));

            return shapeRectangle.IntersectsWith(bounds);
        }

        /// <summary>
        /// Tests the stroke's bounding box, not the ink itself, so a diagonal stroke also catches
        /// presses in the empty corners of its box.
        /// </summary>
        private static bool InBound(Stroke s, double x, double y)
        {
            return s.GetBounds().Contains(x, y);
        }

        /// <summary>
        /// Point-in-box test that depends on the element's kind: a RichTextBox uses its box widened
        /// by 15 on each side, a non-line element its exact left/top/Width/Height box, and a Line
        /// the box spanned by its endpoints placed at its left/top.
        /// </summary>
        private static bool InBound(UIElement s, double x, double y)
        {
            var line = s as Line;
            var path = s as Path;
            var rtb = s as RichTextBox;

            if (rtb != null)
            {
                var shapeRectangle = new Rect(
               (double)s.GetValue(InkCanvas.LeftProperty),
               (double)s.GetValue(InkCanvas.TopProperty),
               ElementWidth(s),
               ElementHeight(s));

                return RectInBound(shapeRectangle, x, y);
            }
            if (line == null)
            {
                var rectangle = new Rect(
               (double)s.GetValue(InkCanvas.LeftProperty),
               (double)s.GetValue(InkCanvas.TopProperty),
               (double)s.GetValue(FrameworkElement.WidthProperty),
               (double)s.GetValue(FrameworkElement.HeightProperty));

                return rectangle.Contains(x, y);
            }
            if (path != null)
                InPathBound(path, x, y);
            else
            {
                var shapeRectangle = new Rect(
               (double)s.GetValue(InkCanvas.LeftProperty),
               (double)s.GetValue(InkCanvas.TopProperty),
               ElementWidth(s),
               ElementHeight(s));

                return shapeRectangle.Contains(x, y);
            }
            return false;
        }

        private static bool RectInAdornerBound(Rect rect, double x, double y)
        {
            var top = rect.Y - 10;
            var left = rect.X - 10;

            var width = rect.Width + 20;
            var height = rect.Height + 20;
            var rectangle = new Rect(left, top, width, height);

            return rectangle.Contains(x, y);
        }

        private static bool InPathBound(Path p, double x, double y)
        {
            return p.Data.Bounds.Contains(x, y);
        }

        private static bool InLineAdorner(List<UIElement> elements, double x, double y)
        {
            return false;
        }

        private static bool RectInBound(ReadOnlyCollection<UIElement> r, double x, double y)
        {
            if (r.Count > 0)
            {
                var top = (double)r[0].GetValue(InkCanvas.TopProperty);
                var left = (double)r[0].GetValue(InkCanvas.LeftProperty);
                var width = ElementWidth(r[0]);
                var height = ElementHeight(r[0]);

                for (var i = 0; i < r.Count; i++)
                {
                    if (top > (double)r[i].GetValue(InkCanvas.TopProperty))
                        top = (double)r[0].GetValue(InkCanvas.TopProperty);
                    if (left > (double)r[i].GetValue(InkCanvas.LeftProperty))
                        left = (double)r[0].GetValue(InkCanvas.LeftProperty);
                    if (width > ElementHeight(r[i]))
                        width = ElementHeight(r[i]);

                    if (height > ElementWidth(r[i]))
                        height = ElementWidth(r[i]);
                    else
                    {
                        width = 0;
                        height = 0;
                    }
                }
                top -= 15;
                left -= 15;

                width = width + 30;
                height = height + 30;

                if (x > left && x < left + width)
                    if (y > top && y < top + height)
                        return true;
            }
            return false;
        }

        private static bool RectInBound(Rect rect, double x, double y)
        {
            // Point strictly inside the box grown by 15 on every side; a box at (100,100) of 50 by
            // 50 accepts x values between 85 and 165, exclusive.
            var top = rect.Y - 15;
            var left = rect.X - 15;

            var width = rect.Width + 30;
            var height = rect.Height + 30;

            if (x > left && x < left + width)
                if (y > top && y < top + height)
                    return true;
            return false;
        }

        private static bool RectInExactBound(Rect rect, double x, double y)
        {
            // Point strictly inside the box shrunk by 5 on every side; a box at (100,100) of 50 by
            // 50 accepts x values between 105 and 145, exclusive.
            var top = rect.Y + 5;
            var left = rect.X + 5;

            var width = rect.Width - 10;
            var height = rect.Height - 10;

            if (x > left && x < left + width)
                if (y > top && y < top + height)
                    return true;
            return false;
        }

        public bool RectInBound(StrokeCollection collection, double x, double y)
        {
            if (collection.Count > 0)
            {
                var top = FindMinYStylusPoint(collection[0]);
                var left = FindMinXStylusPoint(collection[0]);
                var bot = FindMaxYStylusPoint(collection[0]);
                var right = FindMaxXStylusPoint(collection[0]);

                for (var i = 0; i < collection.Count; i++)
                {
                    if (top > FindMinYStylusPoint(collection[0]))
                        top = FindMinYStylusPoint(collection[0]);
                    if (left > FindMinXStylusPoint(collection[0]))
                        left = FindMinXStylusPoint(collection[0]);
                    if (bot > FindMaxYStylusPoint(collection[0]))
                        bot = FindMaxYStylusPoint(collection[0]);
                    if (right > FindMaxXStylusPoint(collection[0]))
                        right = FindMaxXStylusPoint(collection[0]);
                }
                var a = left-15 ;
                var b = top-15;

                var w = Math.Abs(left-bot)+30;
                var h = Math.Abs(left-right)+30;

                if (x > a && x < a + h)
                    if (y > b && y < b + w)
                        return true;
            }
            return false;
        }

        private static double FindMinXStylusPoint(Stroke s)
        {
            // Smallest X over the stroke's stylus points; with no points the result stays positive
            // infinity, and the three helpers below follow the same pattern for max X and min and
            // max Y.
            var minX = double.PositiveInfinity;

            for (var i = 0; i < s.StylusPoints.Count; i++)
            {
                var one = s.StylusPoints[i];

                if (one.X < minX)
                    minX = s.StylusPoints[i].X;
            }

            return minX;
        }

        private static double FindMaxXStylusPoint(Stroke s)
        {
            var maxX = double.NegativeInfinity;

            for (var i = 0; i < s.StylusPoints.Count; i++)
            {
                var one = s.StylusPoints[i];

                if (one.X > maxX)
                    maxX = s.StylusPoints[i].X;
            }

            return maxX;
        }

        private static double FindMinYStylusPoint(Stroke s)
        {
            var minY = double.PositiveInfinity;

            for (var i = 0; i < s.StylusPoints.Count; i++)
            {
                var one = s.StylusPoints[i];

                if (one.Y < minY)
                    minY = s.StylusPoints[i].Y;
            }

            return minY;
        }

        private static double FindMaxYStylusPoint(Stroke s)
        {
            var maxY = double.NegativeInfinity;

            for (var i = 0; i < s.StylusPoints.Count; i++)
            {
                var one = s.StylusPoints[i];

                if (one.Y > maxY)
                    maxY = s.StylusPoints[i].Y;
            }

            return maxY;
        }

        private static UIElement[] AddShapeToArray(UIElement[] shapes, UIElement element)
        {
            // Returns a new array one element longer with element at the end, leaving the input
            // array unchanged.
            var newShapes = new UIElement[shapes.Length + 1];
            for (var i = 0; i < shapes.Length; i++)
            {
                newShapes[i] = shapes[i];
            }
            newShapes[newShapes.Length - 1] = element;

            return newShapes;
        }

        private static double CalculateTopProperty(double y1, double y2)
        {
            // Returns the smaller value, used as the top (or, below, the left) of a shape that
            // spans both values.
            if (y1 < y2)
                return y1;
            return y2;
        }

        private static double CalculateLeftProperty(double x1, double x2)
        {
            if (x1 < x2)
                return x1;
            return x2;
        }

        private static Matrix GetTransformFromRectToRect(Rect src, Rect dst)
        {
            // Maps src onto dst by moving src's corner to the origin, scaling by the size ratio
            // and then moving to dst's corner. For example, (10,10,20,20) to (50,60,20,20) gives a
            // scale of 1 and a shift of (40,50); a src with zero width or height gives an infinite
            // or NaN scale.
            var matrix = Matrix.Identity;
            matrix.Translate(-src.X, -src.Y);
            matrix.Scale(dst.Width / src.Width, dst.Height / src.Height);
            matrix.Translate(dst.X, dst.Y);
            return matrix;
        }

        private static Stroke FindSelectedStroke(IList<Stroke> strokes, double x, double y)
        {
            // Returns the first stroke, in collection order, whose bounding box contains the
            // point, or null if none does.
            for (var i = 0; i < strokes.Count; i++)
            {
                var st = InBound(strokes[i], x, y);

                if (st)
                    return strokes[i];
            }
            return null;
        }

        private static double ElementHeight(UIElement a)
        {
            var line = a as Line;

            // A line reports the span between its endpoints; any other element reports its Height
            // property, which is NaN when unset.
            if (line != null)
            {
                var l = line;
                return Math.Abs(l.Y1 - l.Y2);
            }
            return (double)a.GetValue(FrameworkElement.HeightProperty);
        }

        private static double ElementWidth(UIElement a)
        {
            var line = a as Line;

            if (line != null)
            {
                var l = line;
                return Math.Abs(l.X1 - l.X2);
            }
            return (double)a.GetValue(FrameworkElement.WidthProperty);
        }

        private bool InTextBound(double x, double y)
        {
            var list = new List<TextBox>();

            foreach (var o in DrawingArea.Children)
            {
                // Exact type match, so RichTextBox angle labels and any TextBox subclass are
                // excluded.
                if (o.GetType() == typeof(TextBox))
                    list.Add((TextBox)o);
            }
            foreach (var txtBox in list)
            {
                if (txtBox.IsHitTestVisible)
                    if (InBound(txtBox, x, y))
                        return true;
            }
            return false;
        }

        /// <summary>
        /// If the line is an arm of a recorded angle, the whole angle is removed (both arms, label
        /// and arc); otherwise just this line is removed if it is still on the canvas. When several
        /// angles hold the line, the last one found is used.
        /// </summary>
        private void DeleteAngleLine(Line ln)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                foreach (var l in angle.Lines)
                {
                    if (l.Equals(ln))
                        del = angle;
                }
            }

            if (del != null)
            {
                DeleteAngle(del);
            }
            else
            {
                if (DrawingArea.Children.Contains(ln))
                    DrawingArea.Children.Remove(ln);
            }
        }

        /// <summary>
        /// Same as DeleteAngleLine but matches the angle's arc.
        /// </summary>
        private void DeleteAngleArc(Path p)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                if (angle.Arc.Equals(p))
                    del = angle;
            }

            if (del != null)
            {
                DeleteAngle(del);
            }
            else
            {
                if (DrawingArea.Children.Contains(p))
                    DrawingArea.Children.Remove(p);
            }
        }

        /// <summary>
        /// Same as DeleteAngleLine but matches the angle's label.
        /// </summary>
        private void DeleteAngleText(RichTextBox r)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                if (angle.TextBox.Equals(r))
                    del = angle;
            }

            if (del != null)
            {
                DeleteAngle(del);
            }
            else
            {
                if (DrawingArea.Children.Contains(r))
                    DrawingArea.Children.Remove(r);
            }
        }

        /// <summary>
        /// Removes the angle's arc, label and arms from the canvas and drops it from _angles; a
        /// null angle does nothing.
        /// </summary>
        private void DeleteAngle(Angle a)
        {
            if (a == null)
                return;

            if (a.Arc != null)
                DrawingArea.Children.Remove(a.Arc);
            if (a.TextBox != null)
                DrawingArea.Children.Remove(a.TextBox);
            foreach (var l in a.Lines)
            {
                if (l != null)
                    DrawingArea.Children.Remove(l);
            }

            _angles.Remove(a);
        }

        /// <summary>
        /// Removes the whole sway whose circle is this ellipse, or just the ellipse if it belongs
        /// to no sway.
        /// </summary>
        private void DeleteSwayEllipse(Ellipse e)
        {
            Sway del = null;

            foreach (var sway in _sways)
            {
                if (sway.Circle.Equals(e))
                    del = sway;
            }

            if (del != null)
            {
                DeleteSway(del);
            }
            else
            {
                if (DrawingArea.Children.Contains(e))
                    DrawingArea.Children.Remove(e);
            }
        }

        /// <summary>
        /// Removes the whole sway whose lines are this path, or just the path if it belongs to no
        /// sway.
        /// </summary>
        private void DeleteSwayPath(Path p)
        {
            Sway del = null;

            foreach (var sway in _sways)
            {
                if (sway.Lines.Equals(p))
                    del = sway;
            }

            if (del != null)
            {
                DeleteSway(del);
            }
            else
            {
                if (DrawingArea.Children.Contains(p))
                    DrawingArea.Children.Remove(p);
            }
        }

        private void DeleteSway(Sway s)
        {
            if (s == null)
                return;

            if (s.Circle != null)
                DrawingArea.Children.Remove(s.Circle);
            if (s.Lines != null)
                DrawingArea.Children.Remove(s.Lines);

            // Forgetting the sway stops later selections from pulling in its removed parts.
            _sways.Remove(s);
        }

        /// <summary>
        /// The same search as DeleteAngleLine without removing anything; returns the last matching
        /// angle or null.
        /// </summary>
        private Angle FindAngle(Line ln)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                foreach (var l in angle.Lines)
                {
                    if (l.Equals(ln))
                        del = angle;
                }
            }

            if (del != null)
            {
                return del;
            }
            return null;
        }

        private Angle FindAngle(RichTextBox rtb)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                if (angle.TextBox.Equals(rtb))
                    del = angle;
            }

            if (del != null)
            {
                return del;
            }
            return null;
        }

        private Angle FindAngle(Path p)
        {
            Angle del = null;

            foreach (var angle in _angles)
            {
                if (angle.Arc.Equals(p))
                    del = angle;
            }

            if (del != null)
            {
                return del;
            }
            return null;
        }

        /// <summary>
        /// Returns the last sway whose circle is this ellipse, or null.
        /// </summary>
        private Sway FindSway(Ellipse e)
        {
            Sway del = null;

            foreach (var sway in _sways)
            {
                if (sway.Circle.Equals(e))
                    del = sway;
            }
            return del;
        }

        private Sway FindSway(Path p)
        {
            Sway del = null;

            foreach (var sway in _sways)
            {
                if (sway.Lines.Equals(p))
                    del = sway;
            }
            return del;
        }

        /// <summary>
        /// Extends a selection so that any angle or sway part pulls in its whole group; the group's
        /// parts are appended, and for a sway both its circle and its lines are added even if one
        /// is already in the array.
        /// </summary>
        private UIElement[] SelectShapes(UIElement[] shapes)
        {
            var newShapes = shapes;

            for (var i = 0; i < shapes.Length; i++)
            {
                var ln = shapes[i] as Line;
                var rtb = shapes[i] as RichTextBox;
                var p = shapes[i] as Path;

                Angle ang = null;

                if (ln != null)
                    ang = FindAngle(ln);
                else if (rtb != null)
                    ang = FindAngle(rtb);
                else if (p != null)
                    ang = FindAngle(p);

                if (ang != null)
                {
                    foreach (var r in ang.UIElements())
                    {
                        if (r != null)
                        {
                            newShapes = AddShapeToArray(newShapes, r);
                        }
                    }
                }
            }

            // A second pass over the original array, so elements appended for angles are not
            // checked for sways.
            for (var i = 0; i < shapes.Length; i++)
            {
                var e = shapes[i] as Ellipse;
                var p = shapes[i] as Path;

                Sway sw = null;

                if (e != null)
                    sw = FindSway(e);
                else if (p != null)
                    sw = FindSway(p);

                if (sw != null)
                {
                    newShapes = AddShapeToArray(newShapes, sw.Circle);
                    newShapes = AddShapeToArray(newShapes, sw.Lines);
                }
            }

            return newShapes;
        }

        /// <summary>
        /// Returns every Line child on the canvas, in child order.
        /// </summary>
        private List<UIElement> GetLines()
        {
            var lines = new List<UIElement>();

            for (var i = 0; i < DrawingArea.Children.Count; i++)
            {
                var l = DrawingArea.Children[i] as Line;
                if (l != null)
                    lines.Add(l);
            }

            return lines;
        }

        /// <summary>
        /// Counts canvas children only, not strokes.
        /// </summary>
        public int Count()
        {
            return DrawingArea.Children.Count;
        }

        public void ClearSelection()
        {
            // Replaces the selection with an empty set of elements.
            DrawingArea.Select(new UIElement[] { });
        }

        #endregion
    }
}
