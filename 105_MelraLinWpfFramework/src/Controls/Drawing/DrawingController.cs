/*
 * Turns mouse and key input on a WPF InkCanvas into annotations: freehand ink, circles,
 * rectangles, straight and arrowed lines, text boxes, sway markers, two-arm angles with an arc and
 * a degree label, and measurements scaled by a reference line. The current tool, changed only
 * through SetTool or the DrawingTool property, picks the branch that each mouse-down, mouse-move
 * and mouse-up takes. Mouse-down records the press point and sets _shouldPaint, mouse-move grows
 * or moves the element held in fields such as _currentLine, and mouse-up finishes it and clears
 * those fields. Additions and removals made through AddDrawing, AddDrawings, DeleteDrawing and
 * AddMeasurementDrawing can raise UndoEntryAdded with a closure that reverses them. Angles and
 * sways are kept in lists so that deleting or selecting any one part acts on the whole group.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Math;
using Line = System.Windows.Shapes.Line;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

#endregion

namespace MelraLin.WpfFramework.Controls.Drawing;
#nullable enable
/// <summary>
/// All state lives in instance fields, several of them declared at the end of the class, and it is
/// changed only from the canvas event handlers and the public members, all of which run on the
/// canvas's dispatcher thread.
/// </summary>
public sealed class DrawingController
{
    /// <summary>
    /// Despite its name, this value is only used by TextInput as the height given to each line of a
    /// text box: a box showing three lines is made 75 high.
    /// </summary>
    private const int defaultStrokeSize = 25;
    /// <summary>
    /// Raised at the end of every SetTool call, including the internal switches between Cursor and
    /// Select during a drag. Assigning _tool directly, as the Cursor branch of the move handler
    /// does, does not raise it.
    /// </summary>
    public event ToolChangedEventHandler? ToolChangedEvent;
    /// <summary>
    /// Raised by AddUndo with a display name, usually the element's type name, and an action that
    /// reverses the change. The subscriber keeps the undo stack; the controller holds none.
    /// </summary>
    public event UndoEntryAddedEventHandler? UndoEntryAdded;


    /// <summary>
    /// Starts as an empty handler, so it can be invoked without a null check. It is raised with
    /// _refMissingWarning when a measurement finishes before a reference length exists.
    /// </summary>
    public event Action<string> ShowNotification = _ => { };
    /// <summary>
    /// The canvas taken from drawControl. Its Children hold every shape, text box, label and arc,
    /// while freehand ink lives separately in its Strokes.
    /// </summary>
    private readonly InkCanvas DrawingArea;

    private void InvokeToolChangedEvent(DrawingTool tool) {
        this.ToolChangedEvent?.Invoke(tool);
    }
    readonly DrawControl drawControl;
    /// <summary>
    /// Real length the user gave to the reference line; measured values are pixel length × this
    /// value ÷ _referenceMeasurementPixels.
    /// </summary>
    private double _referenceMeasurementNum;
    /// <summary>
    /// Pixel length of the reference line. Zero means no reference is set, and the measure code
    /// checks it before it divides by it. Example: a 200-pixel reference line given 50 makes a
    /// 120-pixel arrow read 30.
    /// </summary>
    private double _referenceMeasurementPixels;
    /// <summary>
    /// Press point of the current measure drag. SetMeasureTextPosition compares the cursor with it
    /// to choose which side of the cursor the label goes.
    /// </summary>
    private double _measureTextStartX;
    private double _measureTextStartY;
    /// <summary>
    /// Message raised through ShowNotification when a measurement is finished before a reference
    /// length is set.
    /// </summary>
    private readonly string _refMissingWarning;
    /// <summary>
    /// Canvas point where the reference line was released; SetMeasure places the reference label
    /// relative to it.
    /// </summary>
    private Point _referenceMeasurementTextPoint;
    /// <summary>
    /// The reference line currently on the canvas. It is replaced on each ReferenceMeasure release
    /// and removed by MeasureReset and ClearAll.
    /// </summary>
    private UIElement? _referenceLineMeasure;
    private UIElement? _referenceMeasurementText;
    /// <summary>
    /// Pairs the reference line with its label once SetMeasure runs. UpdateMeasures skips it, and
    /// removing it through DeleteDrawing clears the reference values.
    /// </summary>
    private Measurement? _referenceMeasurement;
    /// <summary>
    /// Live label of a measure drag. Each mouse-move removes it and builds a new one, and mouse-up
    /// hands the last one to a Measurement.
    /// </summary>
    private UIElement? _tempMeasurementText;
    /// <summary>
    /// Every finished measurement, as a drawing paired with its label. Dragging a drawing moves its
    /// label by the same amount, and deleting either part removes both.
    /// </summary>
    private readonly List<Measurement> _measurementDrawings;

    /// <summary>
    /// Hooks the preview (tunnelling) mouse and key events of the canvas, so these handlers see
    /// presses before the InkCanvas handles them itself. StrokeCollected and SelectionChanged cover
    /// ink and the Delete tool. The rubber-band rectangle antsRect sends its own left-button
    /// release to the same mouse-up handler.
    /// </summary>
    public DrawingController(DrawControl drawControl, UnitSystemType unitSetting) {
        this._yellowPen = new Pen(Brushes.Yellow, 0);
        // Frozen, so it cannot change. It is used only to measure arc geometry in SetProperties.
        this._yellowPen.Freeze();
        this._unitSetting = unitSetting;

        this._refMissingWarning = "Reference measurement not set";
        this.drawControl = drawControl;
        this.DrawingArea = drawControl.InkCanvas;
        // Neither inking nor selecting is possible until a tool is chosen.
        this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
        this.DrawingArea.PreviewMouseLeftButtonDown += this.DrawingArea_MouseDown;
        this.DrawingArea.PreviewMouseLeftButtonUp += this.DrawingArea_MouseUp;
        this.DrawingArea.PreviewMouseMove += this.DrawingArea_MouseMove;
        this.DrawingArea.PreviewKeyDown += this.DrawingArea_KeyDown;
        this.DrawingArea.StrokeCollected += this.DrawingArea_StrokeCollected;
        this.DrawingArea.SelectionChanged += this.MyInkCanvas_SelectionChanged;
        // Angle state starts at phase None with _toAngleNone set, so the first release with the
        // Angle tool moves straight to ClickOne.
        this._index = 0;
        this._toAngleNone = true;
        this._anglePhase = Angle.Phase.None;
        this._shouldPaint = false;
        this.DrawingArea.UseCustomCursor = true;
        this._angles = new List<Angle>();
        this._sways = new List<Sway>();
        this.drawControl.antsRect.MouseLeftButtonUp += this.DrawingArea_MouseUp;
        _measurementDrawings = new();
    }

    /// <summary>
    /// Ink strokes are added by the InkCanvas itself and never pass through AddDrawing, so their
    /// undo entry is made here. The closure removes exactly the collected stroke.
    /// </summary>
    private void DrawingArea_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e) {
        this.AddUndo("Stroke", () => { _ = this.DrawingArea.Strokes.Remove(e.Stroke); });
    }

    /// <summary>
    /// Resizes a text box while the user types. Under 10 characters the box is 100 wide, from 11 to
    /// 29 it is 10 per character (15 characters give 150), and from 30 on it is 300. A length of
    /// exactly 10 matches no case, so the width stays as it was.
    /// </summary>
    private static void TextInput(object sender, TextChangedEventArgs e) {
        if (e.Source is not TextBox textBox) {
            return;
        }

        switch (textBox.Text.Length) {
            case < 10:
                textBox.Width = 100;
                break;
            case > 10 and < 30:
                textBox.Width = textBox.Text.Length * 10.0;
                break;
            case >= 30:
                textBox.Width = 300;
                break;
        }

        // Once the text wraps or breaks onto a second line, the height grows by defaultStrokeSize
        // per line: three lines give 75.
        if (textBox.LineCount >= 2) {
            textBox.Height = textBox.LineCount * defaultStrokeSize;
        }
    }

    /// <summary>
    /// With the Delete tool, anything the InkCanvas selects is removed at once. The removed
    /// elements and strokes are kept in locals so the undo closure can put the same objects back.
    /// Elements are taken straight out of Children here, not through DeleteDrawing, so measurement,
    /// angle and sway records are not updated.
    /// </summary>
    private void MyInkCanvas_SelectionChanged(object? sender, EventArgs e) {
        if (this._tool == DrawingTool.Delete) {
            var elements = this.DrawingArea.GetSelectedElements();
            var strokes = this.DrawingArea.GetSelectedStrokes();
            foreach (var element in elements) {
                this.DrawingArea.Children.Remove(element);
            }

            foreach (var stroke in strokes) {
                _ = this.DrawingArea.Strokes.Remove(stroke);
            }

            this.AddUndo("Delete drawing(s)", () => {
                foreach (var element in elements) {
                    this.DrawingArea.Children.Add(element);
                }
                foreach (var stroke in strokes) {
                    this.DrawingArea.Strokes.Add(stroke);
                }
            });
        }
    }

    /// <summary>
    /// Acts only on the Delete key while the canvas itself has focus, so Delete typed inside a
    /// focused text box still edits the text.
    /// </summary>
    private void DrawingArea_KeyDown(object sender, KeyEventArgs e) {
        if (e.Key != Key.Delete || !this.DrawingArea.IsFocused) {
            return;
        }

        // Both the selection and the children are copied into arrays first, because DeleteDrawing
        // changes Children while the loops run.
        var selectedElements = new UIElement[this.DrawingArea.GetSelectedElements().Count];
        this.DrawingArea.GetSelectedElements().CopyTo(selectedElements, 0);
        var drawingElements = new UIElement[this.DrawingArea.Children.Count];
        this.DrawingArea.Children.CopyTo(drawingElements, 0);

        if (selectedElements.Length == 0) {
            return;
        }

        // Each selected element that is still a child is deleted, and _index is lowered by one for
        // each, but never below zero.
        for (var i = 0; i < selectedElements.Length; i++) {
            for (var j = 0; j < drawingElements.Length; j++) {
                if (!selectedElements[i].Equals(drawingElements[j])) {
                    continue;
                }

                switch (selectedElements[i]) {
                    case Line l:
                        this.DeleteDrawing(l);
                        break;
                    // Angle labels are RichTextBoxes and are left in place by the Delete key.
                    case RichTextBox:
                        // do nothing
                        break;
                    default:
                        this.DeleteDrawing(selectedElements[i]);
                        break;
                }

                if (this._index > 0) {
                    this._index--;
                }
            }
        }
    }

    /// <summary>
    /// Marks the child count at the press. Elements added from here on lie at or above _index, and
    /// ReplaceDrawing trims back to it while an angle arm is being previewed.
    /// </summary>
    private void DrawingArea_MouseDown(object sender, MouseButtonEventArgs e) {
        this._index = this.DrawingArea.Children.Count;
        // Right-button presses and Ctrl-clicks start nothing; _shouldPaint stays as it was.
        if (e.RightButton == MouseButtonState.Pressed || (Keyboard.Modifiers & ModifierKeys.Control) != 0) {
            return;
        }

        // These two tools do not draw, so a press with them is ignored.
        if (this._tool == DrawingTool.AngleClear || this._tool == DrawingTool.SaveBackground) {
            return;
        }

        this._oldX = e.GetPosition(this.DrawingArea).X;
        this._oldY = e.GetPosition(this.DrawingArea).Y;

        // Measure and reference drags also note their start point for label placement.
        if (this._tool == DrawingTool.MeasureCircle || this._tool == DrawingTool.MeasureArrow || this._tool == DrawingTool.ReferenceMeasure) {
            this._measureTextStartX = this._oldX;
            this._measureTextStartY = this._oldY;
        }

        // Clearing _elementToDrag makes the Cursor branch work out again whether this press starts
        // an element drag.
        this._shouldPaint = true;
        this._elementToDrag = null;
        if (this._index < 0) {
            this._index = 0;
        }

        switch (this._tool) {
            // The sway marker is created at the press; mouse-move then slides it, with
            // mouseDownPos and originalShapePos both set to the press point as the base of the
            // offset.
            case DrawingTool.Sway:
                this.AddSway(e.GetPosition(this.DrawingArea).X, e.GetPosition(this.DrawingArea).Y);
                this.mouseDownPos = e.GetPosition((IInputElement)sender);
                this.originalShapePos = this.mouseDownPos;
                break;
            case DrawingTool.Text:
                // A new text box is created only when the press is not inside an existing
                // hit-testable text box, so clicking a box edits it instead of adding another.
                if (!this.InTextBound(e.GetPosition(this.DrawingArea).X, e.GetPosition(this.DrawingArea).Y)) {
                    this.AddText("Text...", e.GetPosition(this.DrawingArea).X, e.GetPosition(this.DrawingArea).Y);
                    this.mouseDownPos = e.GetPosition((IInputElement)sender);
                    this.originalShapePos = this.mouseDownPos;
                }
                break;
            // The press is tested against the selection bounds, the selected elements and the
            // selected strokes, each widened by a 15-pixel margin, to decide between starting a
            // rubber-band selection and dragging the selection.
            case DrawingTool.Cursor: {
                var foundRect = RectInBound(this.DrawingArea.GetSelectionBounds(), this._oldX, this._oldY);
                var foundElements = RectInBound(this.DrawingArea.GetSelectedElements(), this._oldX, this._oldY);
                var foundStrokes = this.RectInBound(this.DrawingArea.GetSelectedStrokes(), this._oldX, this._oldY);

                // Outside the selection a rubber band starts: the start point is stored, antsRect
                // is raised to the top of the z-order, the mouse is captured so moves and the
                // release reach the canvas even off its edge, the selection is cleared and
                // _doSelect is set.
                if (!foundRect && !foundElements && !foundStrokes) {
                    this._startDrag = e.GetPosition(this.DrawingArea);
                    Panel.SetZIndex(this.drawControl.antsRect, this.DrawingArea.Children.Count);

                    if (!this.DrawingArea.IsMouseCaptured) {
                        _ = this.DrawingArea.CaptureMouse();
                    }

                    this.DrawingArea.Select(Array.Empty<UIElement>());
                    this._doSelect = true;
                } else {
                    // With exactly one selected element that is not a RichTextBox, its InkCanvas
                    // Left and Top become the drag origin. A position that was never set reads as
                    // NaN and is treated as 0.
                    if (this.DrawingArea.GetSelectedElements().Count == 1) {
                        this._elementToDrag = this.DrawingArea.GetSelectedElements()[0] as FrameworkElement;
                        if (this._elementToDrag != null
                            && this._elementToDrag.GetType() != typeof(RichTextBox)) {
                            this._oldX = (double?)this._elementToDrag.GetValue(InkCanvas.LeftProperty) ?? 0;
                            this._oldY = (double?)this._elementToDrag.GetValue(InkCanvas.TopProperty) ?? 0;
                            if (double.IsNaN(this._oldX)) {
                                this._oldX = 0;
                            }

                            if (double.IsNaN(this._oldY)) {
                                this._oldY = 0;
                            }

                            this.originalShapePos = new Point(this._oldX, this._oldY);
                            this.mouseDownPos = e.GetPosition((IInputElement)sender);

                            this.DrawingArea.Select(null, [this._elementToDrag]);
                            this._backToAnts = true;
                        }
                    }

                    // Switching to Select with _backToAnts set makes the check after the switch
                    // turn the tool straight back to Cursor. Both SetTool calls run ResetTools and
                    // raise ToolChangedEvent.
                    this.SetTool(DrawingTool.Select);
                    this._backToAnts = true;
                    this._doSelect = false;
                }

                break;
            }
        }

        if (this._tool == DrawingTool.Select && this._backToAnts) {
            this.SetTool(DrawingTool.Cursor);
        }

        // The Delete tool erases at the press point itself as well as along the drag.
        if (this._tool == DrawingTool.Delete) {
            this.DeleteShapesAndStrokes(this._oldX, this._oldY);
        }

        // ReSharper disable once InvertIf
        if (this._tool == DrawingTool.Angle && this._anglePhase == Angle.Phase.None) {
            this._toAngleNone = true;
        }
    }

    /// <summary>
    /// Drawing happens only between a left press and its release (_shouldPaint) and never while the
    /// right button is held.
    /// </summary>
    private void DrawingArea_MouseMove(object sender, MouseEventArgs e) {
        if (e.RightButton != MouseButtonState.Pressed && this._shouldPaint) {
            var tempX = e.GetPosition(this.DrawingArea).X;
            var tempY = e.GetPosition(this.DrawingArea).Y;

            switch (this._tool) {
                case DrawingTool.Sway when this._tempSway != null: {
                    var p = new Point(
                        e.GetPosition((UIElement)sender).X - this._tempSway.Lines.Width / 2,
                        e.GetPosition((UIElement)sender).Y + this._tempSway.Circle.Height / 2);
                    var offsetX = p.X - this.mouseDownPos.X;
                    var offsetY = p.Y - this.mouseDownPos.Y;
                    this._tempSway.Lines?.SetValue(InkCanvas.LeftProperty, this.originalShapePos.X + offsetX);
                    this._tempSway.Lines?.SetValue(InkCanvas.TopProperty, this.originalShapePos.Y + offsetY);
                    this._tempSway.Circle?.SetValue(InkCanvas.LeftProperty, this.originalShapePos.X + offsetX + 15);
                    this._tempSway.Circle?.SetValue(InkCanvas.TopProperty, this.originalShapePos.Y + offsetY - 65);
                    break;
                }
                // Moves the text box created by this press; _tempText is set only by AddText, so a
                // press on an existing box moves nothing.
                case DrawingTool.Text: {
                    this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                    this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                    if (this._tempText != null) {
                        var p = new Point(
                            e.GetPosition((UIElement)sender).X,
                            e.GetPosition((UIElement)sender).Y);
                        var offsetX = p.X - this.mouseDownPos.X;
                        var offsetY = p.Y - this.mouseDownPos.Y;
                        this._tempText.SetValue(InkCanvas.LeftProperty, this.originalShapePos.X + offsetX);
                        this._tempText.SetValue(InkCanvas.TopProperty, this.originalShapePos.Y + offsetY);
                    }
                    break;
                }
                // The press point is the centre and the cursor lies on the rim: the width and
                // height are twice the distance between them. Example: a cursor 30 right and 40
                // below the press gives dX 60, dY 80 and a diameter of √(3600+6400) = 100.
                case DrawingTool.Circle or DrawingTool.MeasureCircle: {
                    var dX = 2 * Math.Abs(this._oldX - tempX);
                    var dY = 2 * Math.Abs(this._oldY - tempY);
                    var dHypotenuse = dX * dX + dY * dY;

                    var dW = Math.Sqrt(dHypotenuse);
                    var dH = Math.Sqrt(dHypotenuse);
                    Ellipse current;
                    // The first move creates the ellipse. A MeasureCircle is added without undo
                    // because AddMeasurementDrawing registers its undo at release.
                    if (this._currentCircle == null) {
                        current = new Ellipse {
                            Width = dW,
                            Height = dH,
                            Stroke = this._inkHelper.CloneStrokeBrush(),
                            StrokeThickness = this._inkHelper.StrokeSize
                        };

                        if (this._tool == DrawingTool.MeasureCircle) {
                            current.Stretch = Stretch.Uniform;
                        }

                        this._currentCircle = current;
                        current.MouseLeftButtonUp += this.DrawingArea_MouseUp;

                        this.AddDrawing(current, undo: this._tool != DrawingTool.MeasureCircle);
                        this.UpdateInkCanvas();
                    } else {
                        current = this._currentCircle;
                        current.Width = dW;
                        current.Height = dH;

                        // With a reference set, the label is rebuilt on every move from the
                        // ellipse width. Example: width 100 with a 200-pixel reference worth 50
                        // shows 25.
                        if (this._tool == DrawingTool.MeasureCircle && this._referenceMeasurementPixels > 0.0) {
                            this.DeleteDrawing(this._tempMeasurementText!, false);
                            var radius = current.Width * this._referenceMeasurementNum / this._referenceMeasurementPixels;
                            var tb = this.CreateTextBox(this.MeasureTextWithUnit(radius), true, false);
                            this.SetMeasureTextPosition(tb, 45, 15, e.GetPosition(this.DrawingArea));
                            this.AddDrawing(tb, false);
                            this._tempMeasurementText = tb;
                        }
                    }

                    // Since the cursor is never more than half a diameter from the press, the
                    // smaller of the two arguments is always press − diameter/2, so the circle
                    // stays centred on the press point.
                    current.SetValue(InkCanvas.TopProperty, CalculateTopProperty(tempY + dW / 2, this._oldY - dW / 2));
                    current.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(tempX + dW / 2, this._oldX - dW / 2));

                    break;
                }
                // Spans from the press corner to the cursor. Example: press (100,100) and cursor
                // (60,130) give width 40, height 30, Left 60 and Top 100.
                case DrawingTool.Rectangle: {
                    double dW;
                    double dH;

                    if (this._tool == DrawingTool.Rectangle) {
                        dW = Math.Abs(this._oldX - tempX);
                        dH = Math.Abs(this._oldY - tempY);
                    } else {
                        var dX = Math.Abs(this._oldX - tempX);
                        var dY = Math.Abs(this._oldY - tempY);
                        dW = dH = Math.Sqrt((dX * dX) + (dY * dY));
                    }

                    Rectangle current;
                    if (this._currentRectangle == null) {
                        current = new Rectangle {
                            Width = dW,
                            Height = dH,
                            Stroke = this._inkHelper.CloneStrokeBrush(),
                            StrokeThickness = this._inkHelper.StrokeSize,
                            RadiusX = 5,
                            RadiusY = 5
                        };
                        this._currentRectangle = current;
                        current.MouseLeftButtonUp += this.DrawingArea_MouseUp;

                        this.AddDrawing(current);
                        this.UpdateInkCanvas();
                    } else {
                        current = this._currentRectangle;
                        current.Width = dW;
                        current.Height = dH;
                    }

                    if (this._tool == DrawingTool.Rectangle) {
                        current.SetValue(InkCanvas.TopProperty, CalculateTopProperty(tempY, this._oldY));
                        current.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(tempX, this._oldX));
                    } else {
                        current.SetValue(InkCanvas.TopProperty, CalculateTopProperty(tempY + dW / 2, this._oldY - dW / 2));
                        current.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(tempX + dW / 2, this._oldX - dW / 2));
                    }

                    this.UpdateInkCanvas();

                    break;
                }
                case DrawingTool.Line or DrawingTool.Arrow or DrawingTool.ThinLine or DrawingTool.MeasureArrow or DrawingTool.ReferenceMeasure or DrawingTool.DashedLine or DrawingTool.DoubleEnded or DrawingTool.DoubleArrow: {
                    // ThinLine and DoubleArrow keep the press X, which makes the line vertical;
                    // DashedLine and DoubleEnded keep the press Y, which makes it horizontal.
                    // Every other line tool follows the cursor freely.
                    var X2 = this._tool == DrawingTool.ThinLine || this._tool == DrawingTool.DoubleArrow
                        ? this._oldX
                        : tempX;
                    var Y2 = this._tool == DrawingTool.DashedLine || this._tool == DrawingTool.DoubleEnded
                        ? this._oldY
                        : tempY;

                    ArrowLine? current;
                    if (this._currentLine == null) {
                        current = new ArrowLine {
                            Stroke = this._inkHelper.CloneStrokeBrush(),
                            StrokeThickness = this._inkHelper.StrokeSize,
                            X1 = this._oldX,
                            X2 = X2,
                            Y1 = this._oldY,
                            Y2 = Y2,
                            Stretch = Stretch.Fill,
                            StrokeStartLineCap = PenLineCap.Round,
                            StrokeEndLineCap = PenLineCap.Round,
                            ArrowEnds = ArrowEnds.None
                        };

                        // The reference line is drawn half transparent so it stands apart from
                        // ordinary lines.
                        if (this._tool == DrawingTool.ReferenceMeasure) {
                            current.Opacity = 0.5;
                        }

                        // These tools get an arrow head at the end point whose length grows with
                        // the stroke: 10 plus the stroke size.
                        if (this._tool == DrawingTool.Arrow || this._tool == DrawingTool.DoubleEnded || this._tool == DrawingTool.DoubleArrow) {
                            current.ArrowEnds = ArrowEnds.End;
                            current.ArrowLength = 10 + this._inkHelper.StrokeSize;
                        }

                        this._currentLine = current;
                        current.MouseLeftButtonUp += this.DrawingArea_MouseUp;

                        // Measure and reference lines are added without undo here. A measure arrow
                        // gets its undo through AddMeasurementDrawing at release, and the
                        // reference line through SetMeasure.
                        if (this._tool == DrawingTool.ReferenceMeasure || this._tool == DrawingTool.MeasureArrow) {
                            this.AddDrawing(current, false);
                        } else {
                            this.AddDrawing(current);
                        }
                        this.UpdateInkCanvas();
                    } else {
                        current = this._currentLine;
                        if (current != null) {
                            current.X2 = X2;
                            current.Y2 = Y2;
                        }

                        // The measure label is rebuilt from the line length. Example: a 120-pixel
                        // arrow with a 200-pixel reference worth 50 reads 30cm under the metric
                        // setting.
                        if (this._tool == DrawingTool.MeasureArrow && this._referenceMeasurementPixels > 0.0) {
                            this.DeleteDrawing(this._tempMeasurementText!, false);
                            var length = AngleHelper.LineLength(this._currentLine) * this._referenceMeasurementNum / this._referenceMeasurementPixels;
                            var tb = this.CreateTextBox(this.MeasureTextWithUnit(length), true, false);
                            this.SetMeasureTextPosition(tb, 30, 20, e.GetPosition(this.DrawingArea));
                            this.AddDrawing(tb, false);
                            this._tempMeasurementText = tb;
                        }
                    }

                    // The line uses Stretch.Fill, so its position on the canvas is the top-left
                    // corner of the box spanned by its two end points.
                    if (current != null) {
                        InkCanvas.SetLeft(current, CalculateLeftProperty(this._oldX, X2));
                        InkCanvas.SetTop(current, CalculateTopProperty(this._oldY, Y2));
                    }

                    break;
                }
                // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
                case DrawingTool.Cursor: {
                    // While the mouse is captured a rubber band is being drawn: antsRect spans
                    // from the start point to the cursor, whichever way the drag goes. Example:
                    // start (200,150) and cursor (120,190) give x 120, y 150, width 80 and height
                    // 40.
                    if (this.DrawingArea.IsMouseCaptured) {
                        var posEnd = e.GetPosition(this.DrawingArea);
                        var x = this._startDrag.X < posEnd.X ? this._startDrag.X : posEnd.X;
                        var y = this._startDrag.Y < posEnd.Y ? this._startDrag.Y : posEnd.Y;
                        if (this.drawControl.antsRect.Visibility != Visibility.Visible) {
                            this.drawControl.antsRect.Visibility = Visibility.Visible;
                        }

                        this.drawControl.antsRect.RenderTransform = new TranslateTransform(x, y);
                        this.drawControl.antsRect.Width = Math.Abs(e.GetPosition(this.DrawingArea).X - this._startDrag.X);
                        this.drawControl.antsRect.Height = Math.Abs(e.GetPosition(this.DrawingArea).Y - this._startDrag.Y);
                        this.drawControl.antsRect.SetValue(InkCanvas.TopProperty, y);
                        this.drawControl.antsRect.SetValue(InkCanvas.LeftProperty, x);

                        this._doSelect = true;
                    } else {
                        // Without capture, antsRect is fitted to the current selection bounds; an
                        // empty selection leaves it where it is.
                        var tempRect = this.DrawingArea.GetSelectionBounds();
                        if (!tempRect.IsEmpty) {
                            this.drawControl.antsRect.Width = tempRect.Width;
                            this.drawControl.antsRect.Height = tempRect.Height;
                            this.drawControl.antsRect.SetValue(InkCanvas.TopProperty, tempRect.Y);
                            this.drawControl.antsRect.SetValue(InkCanvas.LeftProperty, tempRect.X);
                        }

                        this._doSelect = false;

                        if (this.DrawingArea.GetSelectedElements().Count == 1) {
                            // A single element is dragged only while the pointer is inside the
                            // selection bounds shrunk by 5 pixels and the element is neither a
                            // Path nor a TextBox. It moves by the offset from the press point,
                            // measured from originalShapePos.
                            if (this._elementToDrag != null
                                && RectInExactBound(this.DrawingArea.GetSelectionBounds(), tempX, tempY)
                                && this._elementToDrag.GetType() != typeof(Path)
                                && this._elementToDrag.GetType() != typeof(TextBox)
                                ) {
                                var p = e.GetPosition(sender as IInputElement);
                                var offsetX = p.X - this.mouseDownPos.X;
                                var offsetY = p.Y - this.mouseDownPos.Y;

                                // Quick and VERY dirty fix for the issue the selected item can be null
                                if (this._elementToDrag != null) {
                                    this._elementToDrag.SetValue(InkCanvas.LeftProperty, this.originalShapePos.X + offsetX);
                                    this._elementToDrag.SetValue(InkCanvas.TopProperty, this.originalShapePos.Y + offsetY);
                                    // Labels of measurements drawn on the dragged element move by
                                    // the same offset from their stored MeasureTextPoint, which
                                    // mouse-up refreshes, so they stay beside their drawing.
                                    foreach (var measurement in this._measurementDrawings) {
                                        if (Equals(measurement.Drawing, this._elementToDrag)) {
                                            measurement.MeasurementText.SetValue(InkCanvas.LeftProperty, measurement.MeasureTextPoint.X + offsetX);
                                            measurement.MeasurementText.SetValue(InkCanvas.TopProperty, measurement.MeasureTextPoint.Y + offsetY);
                                        }
                                    }
                                }
                            } else {
                                // Any other case hands the drag to the InkCanvas selection by
                                // setting _tool directly. This skips SetTool and its event, and
                                // _backToAnts makes the release return to Cursor.
                                this._tool = DrawingTool.Select;
                                this._backToAnts = true;
                            }
                        }
                    }

                    break;
                }
                // Erases whatever lies under the pointer while the button stays down.
                case DrawingTool.Delete:
                    this.DeleteShapesAndStrokes(tempX, tempY);
                    break;
                // Dragging out the first arm: each move builds a fresh line from the press to the
                // cursor, and ReplaceDrawing drops the previous preview. The cursor end becomes
                // the vertex (_angleX, _angleY), and the phase moves to DragClick.
                case DrawingTool.Angle when this._anglePhase != Angle.Phase.Finish: {
                    Line? current = new() {
                        Stroke = this._inkHelper.CloneStrokeBrush(),
                        StrokeThickness = this._inkHelper.StrokeSize,
                        X1 = this._oldX,
                        Y1 = this._oldY,
                        X2 = e.GetPosition(this.DrawingArea).X,
                        Y2 = e.GetPosition(this.DrawingArea).Y,
                        Stretch = Stretch.Fill,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round
                    };
                    InkCanvas.SetLeft(current, CalculateLeftProperty(this._oldX, e.GetPosition(this.DrawingArea).X));
                    InkCanvas.SetTop(current, CalculateTopProperty(this._oldY, e.GetPosition(this.DrawingArea).Y));
                    current.MouseLeftButtonUp += this.DrawingArea_MouseUp;
                    this.ReplaceDrawing(current);

                    this._anglePhase = Angle.Phase.DragClick;
                    this._tempAngle = current;
                    this._angleX = e.GetPosition(this.DrawingArea).X;
                    this._angleY = e.GetPosition(this.DrawingArea).Y;
                    this._tempAngleTwo = current;
                    this.UpdateInkCanvas();
                    break;
                }
            }
        }

        // Ink attributes are rebuilt on every move, so a change of colour or size reaches the next
        // stroke.
        if (this._tool == DrawingTool.Ink) {
            this.UpdateInkCanvas();
        }

        // The rest handles the click-click style of angle, so it runs only for the Angle tool
        // while no button is held, while the mouse merely hovers.
        if (e.RightButton == MouseButtonState.Pressed || e.LeftButton == MouseButtonState.Pressed || this._tool != DrawingTool.Angle) {
            return;
        }

        switch (this._anglePhase) {
            // After a first click with no drag, the preview arm follows the hovering cursor from
            // the press point, and its end becomes the vertex. _phaseUp records that this arm
            // exists, so the next release can move on to Finish.
            case Angle.Phase.ClickOne: {
                Line? current = new() {
                    Stroke = this._inkHelper.CloneStrokeBrush(),
                    StrokeThickness = this._inkHelper.StrokeSize,
                    X1 = this._oldX,
                    Y1 = this._oldY,
                    X2 = e.GetPosition(this.DrawingArea).X,
                    Y2 = e.GetPosition(this.DrawingArea).Y,
                    Stretch = Stretch.Fill,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
                InkCanvas.SetLeft(current, CalculateLeftProperty(this._oldX, e.GetPosition(this.DrawingArea).X));
                InkCanvas.SetTop(current, CalculateTopProperty(this._oldY, e.GetPosition(this.DrawingArea).Y));
                current.MouseLeftButtonUp += this.DrawingArea_MouseUp;
                this.ReplaceDrawing(current);

                this._phaseUp = true;
                this._tempAngle = current;
                this._angleX = e.GetPosition(this.DrawingArea).X;
                this._angleY = e.GetPosition(this.DrawingArea).Y;

                break;
            }
            // Previews the second arm from the vertex to the cursor and builds the arc and label
            // through AddAngle when both arms are at least 30 pixels long. Otherwise _angleCleanUp
            // marks both arms for removal at the next release.
            case Angle.Phase.Finish: {
                this._angleFinish = true;
                Line? current = new() {
                    Stroke = this._inkHelper.CloneStrokeBrush(),
                    StrokeThickness = this._inkHelper.StrokeSize,
                    X1 = this._angleX,
                    Y1 = this._angleY,
                    X2 = e.GetPosition(this.DrawingArea).X,
                    Y2 = e.GetPosition(this.DrawingArea).Y,
                    Stretch = Stretch.Fill,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round
                };
                InkCanvas.SetLeft(current, CalculateLeftProperty(this._angleX, e.GetPosition(this.DrawingArea).X));
                InkCanvas.SetTop(current, CalculateTopProperty(this._angleY, e.GetPosition(this.DrawingArea).Y));
                current.MouseLeftButtonUp += this.DrawingArea_MouseUp;
                this.ReplaceDrawing(current);

                var length1 = AngleHelper.LineLength(this._tempAngle);

                var length2 = AngleHelper.LineLength(current);

                this._tempAngleTwo = current;

                if (this._tempAngle != null && current != null) {
                    if (length1 >= CalcMinLength() && length2 >= CalcMinLength()) {
                        this.AddAngle(this._tempAngle, current, new Point(this._angleX, this._angleY));
                        this._angleCleanUp = false;
                    } else {
                        this._angleCleanUp = true;
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Point eraser. The first loop removes a stroke whose bounding box contains the point, once
    /// per pass over the stroke count. The second dispatches each child containing the point by
    /// type, so hitting any part of an angle or a sway deletes the whole group.
    /// </summary>
    private void DeleteShapesAndStrokes(double x, double y) {
        var children = this.DrawingArea.Children;
        var strokes = this.DrawingArea.Strokes;

        for (var i = 0; i < strokes.Count; i++) {
            var selectedStroke = FindSelectedStroke(strokes, x, y);
            _ = strokes.Remove(selectedStroke);
        }

        for (var i = 0; i < children.Count; i++) {
            if (!InBound(children[i], x, y)) {
                continue;
            }

            // ReSharper disable once ExtractCommonBranchingCode
            switch (children[i]) {
                case Line l:
                    this.DeleteAngleLine(l);
                    break;
                case Path path:
                    this.DeleteAngleArc(path);
                    this.DeleteSwayPath(path);
                    break;
                case RichTextBox richTextBox:
                    this.DeleteAngleText(richTextBox);
                    break;
                case Ellipse ellipse:
                    this.DeleteSwayEllipse(ellipse);
                    break;
                case ArrowLine arrowLine:
                    this.DeleteDrawing(arrowLine);
                    break;
                case ArcShape arcShape:
                    this.DeleteDrawing(arcShape);
                    break;
                default:
                    this.DeleteDrawing(children[i]);
                    break;
            }
        }
    }


    /// <summary>
    /// Removes every child at or above _index and adds the new element without undo, which swaps
    /// one preview for the next. _index must not exceed the child count, or RemoveRange throws.
    /// Example: with 5 children and _index 5 the first call removes nothing and adds one, and each
    /// later call removes that one first.
    /// </summary>
    private void ReplaceDrawing(UIElement newElement) {
        this.DrawingArea.Children.RemoveRange(this._index, this.DrawingArea.Children.Count - this._index);
        this.AddDrawing(newElement, false);
    }

    /// <summary>
    /// Runs for any button but the right one and finishes whatever the current tool was drawing.
    /// </summary>
    private void DrawingArea_MouseUp(object sender, MouseButtonEventArgs e) {
        if (e.ChangedButton != MouseButton.Right) {
            switch (this._tool) {
                // The circle and its live label become one Measurement. AddMeasurementDrawing
                // removes both and adds them back with undo, or drops them with a warning when no
                // reference is set.
                case DrawingTool.MeasureCircle:
                    this.AddMeasurementDrawing(new Measurement(this._currentCircle, this._tempMeasurementText));
                    this._tempMeasurementText = null;
                    this._currentCircle = null;
                    break;
                case DrawingTool.MeasureArrow:
                    this.AddMeasurementDrawing(new Measurement(this._currentLine, this._tempMeasurementText));
                    this._tempMeasurementText = null;
                    this._currentLine = null;
                    break;
                // A released reference line replaces any earlier reference line and label, without
                // undo. Its pixel length becomes the new scale and the release point becomes the
                // label anchor; the real length is set later through SetMeasure.
                case DrawingTool.ReferenceMeasure:
                    if (this._currentLine != null) {
                        this.DeleteDrawing(this._referenceMeasurementText!, false);
                        this.DeleteDrawing(this._referenceLineMeasure!, false);
                        this._referenceLineMeasure = this._currentLine;
                        this._referenceMeasurementPixels = AngleHelper.LineLength(this._currentLine);
                        this._referenceMeasurementTextPoint = e.GetPosition(this.DrawingArea);
                        this.drawControl.ShowMeasurePopup(this._referenceLineMeasure);
                    }

                    this._currentLine = null;
                    break;
                case DrawingTool.Arrow or DrawingTool.ThinLine or DrawingTool.DashedLine or DrawingTool.Line or DrawingTool.DoubleEnded or DrawingTool.DoubleArrow:
                    this._currentLine = null;
                    break;
                case DrawingTool.Circle:
                    this._currentCircle = null;
                    break;
                case DrawingTool.Rectangle:
                    this._currentRectangle = null;
                    break;
            }

            // Ends a selection drag that was handed to the InkCanvas by switching back to Cursor.
            if (this._backToAnts && this._tool == DrawingTool.Select) {
                this.SetTool(DrawingTool.Cursor);
            }

            this._shouldPaint = false;
            if (this._index < 0) {
                this._index = 0;
            }

            // A freshly placed sway marker is selected under the Cursor tool right away, so it can
            // be moved or recoloured without another click.
            if (this._tool == DrawingTool.Sway) {
                this.SetTool(DrawingTool.Cursor);
                if (this._tempSway != null) {
                    this.DrawingArea.Select(this._tempSway.UIElements());
                }

                this._tempSway = null;
            }

            switch (this._tool) {
                case DrawingTool.Cursor: {
                    // Each measurement label's current position is stored as its MeasureTextPoint,
                    // so the next drag offsets it from where it now sits.
                    foreach (var d in this._measurementDrawings) {
                        d.MeasureTextPoint = new Point(
                            (double?)d.MeasurementText.GetValue(InkCanvas.LeftProperty) ?? 0,
                            (double?)d.MeasurementText.GetValue(InkCanvas.TopProperty) ?? 0);
                    }

                    // Finishing a rubber band: the capture is released, and every child
                    // intersecting antsRect is gathered along with the labels of any measurement
                    // drawings among them.
                    if (this._doSelect) {
                        if (this.DrawingArea.IsMouseCaptured) {
                            this.DrawingArea.ReleaseMouseCapture();
                        }

                        var children = this.DrawingArea.Children;
                        var strokes = this.DrawingArea.Strokes;
                        UIElement[] shapes = [];
                        var selectStrokes = new StrokeCollection();

                        for (var i = 0; i < children.Count; i++) {
                            if (InBound(this.drawControl.antsRect, children[i])) {
                                shapes = AddShapeToArray(shapes, children[i]);
                                foreach (var m in this._measurementDrawings) {
                                    if (Equals(m.Drawing, children[i])) {
                                        shapes = AddShapeToArray(shapes, m.MeasurementText);
                                    }
                                }
                            }
                        }

                        // Strokes are tested against antsRect using their rendered bounds at the
                        // current stroke width.
                        for (var i = 0; i < strokes.Count; i++) {
                            if (this.InBound(this.drawControl.antsRect, strokes[i])) {
                                selectStrokes.Add(strokes[i]);
                            }
                        }

                        // SelectShapes widens the list to every part of any angle or sway that was
                        // touched, so a partial rubber band still selects whole groups.
                        this.DrawingArea.Select(selectStrokes, this.SelectShapes(shapes));

                        this.drawControl.antsRect.Visibility = Visibility.Collapsed;
                    }

                    break;
                }
                // The new text box is selected and focused with its text selected, so the user's
                // first keystroke replaces the "Text..." placeholder.
                case DrawingTool.Text: {
                    this.SetTool(DrawingTool.Cursor);
                    if (this._tempText != null) {
                        this.DrawingArea.Select([this._tempText]);
                        _ = this._tempText.Focus();
                        this._tempText.SelectAll();
                    }

                    this._tempText = null;
                    break;
                }
                case DrawingTool.Angle: {
                    // Resetting _index keeps everything already on the canvas out of reach of the
                    // next ReplaceDrawing.
                    this._index = this.DrawingArea.Children.Count;

                    switch (this._anglePhase) {
                        case Angle.Phase.None when this._toAngleNone:
                            this._anglePhase = Angle.Phase.ClickOne;
                            this._toAngleNone = false;
                            break;
                        // An arm dragged out shorter than 10 pixels counts as a click, so the tool
                        // falls back to the click-click path at ClickOne with _phaseUp cleared.
                        case Angle.Phase.DragClick:
                            this._anglePhase = Angle.Phase.Finish;
                            if (AngleHelper.LineLength(this._tempAngle) < 10) {
                                this._anglePhase = Angle.Phase.ClickOne;
                                this._phaseUp = false;
                            }

                            break;
                        case Angle.Phase.ClickOne:
                            if (this._phaseUp) {
                                this._anglePhase = Angle.Phase.Finish;
                            }

                            this._angleFinish = false;

                            break;
                        // This is the click that ends the second arm. Arms flagged as too short
                        // are removed, and if the hover step completed an angle, one undo entry
                        // removing all its parts is registered and the state is reset for the next
                        // angle.
                        case Angle.Phase.Finish:
                            if (this._angleCleanUp) {
                                this.DeleteAngleLine(this._tempAngle!);
                                this.DeleteAngleLine(this._tempAngleTwo!);
                            }

                            if (this._angleFinish) {
                                // The angle is captured in a local because _tAngle is cleared just
                                // below, before any undo could run.
                                var completedAngle = this._tAngle; // Capture for undo
                                if (completedAngle != null) {
                                    this.AddUndo("Angle", () => {
                                        foreach (var element in completedAngle.UIElements()) {
                                            this.DrawingArea.Children.Remove(element);
                                        }
                                    });
                                }

                                this._anglePhase = Angle.Phase.None;
                                this._tAngle = null;
                                this._tempAngle = null;
                                this._tempAngleTwo = null;
                                this._toAngleNone = false;
                                this._angleCleanUp = false;
                            }

                            break;
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds new ink attributes from the helper: smoothed curves, pressure ignored, and the
    /// current colour. A stroke size of zero falls back to 2 by 2. The helper's editing mode is
    /// copied to the canvas as well.
    /// </summary>
    public void UpdateInkCanvas() {
        this._inkAttributes = new DrawingAttributes {
            FitToCurve = true,
            IgnorePressure = true,
            Color = this._inkHelper.StrokeColor
        };

        if (Math.Abs(this._inkHelper.StrokeSize) > double.Epsilon) {
            this._inkAttributes.Height = this._inkHelper.StrokeSize;
            this._inkAttributes.Width = this._inkHelper.StrokeSize;
        } else {
            this._inkAttributes.Height = 2;
            this._inkAttributes.Width = 2;
        }

        this.DrawingArea.EditingMode = this._inkHelper.EditingMode;
        this.DrawingArea.DefaultDrawingAttributes = this._inkAttributes;
    }

    /// <summary>
    /// ResetTools runs first, so any angle still being built is discarded on every tool change. The
    /// view box stays hit-testable for every tool named in the switch and stops being so for any
    /// tool that falls to the default case.
    /// </summary>
    private void SetTool(DrawingTool t) {
        this.ResetTools();
        this._tool = t;
        this.drawControl.viewBox.IsHitTestVisible = true;
        switch (t) {
            default:
                this.drawControl.viewBox.IsHitTestVisible = false;
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Arrow:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Line:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Circle:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Rectangle:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Ink:
                this._inkHelper.EditingMode = InkCanvasEditingMode.Ink;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.Ink;
                break;
            case DrawingTool.Cursor:
                this._inkHelper.EditingMode = InkCanvasEditingMode.Select;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                break;
            case DrawingTool.Move:
                this._inkHelper.EditingMode = InkCanvasEditingMode.Select;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                break;
            case DrawingTool.Angle:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Delete:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            // Clear wipes the canvas and leaves the editing mode as the previous tool set it.
            case DrawingTool.Clear:
                this.ClearAll();
                break;
            case DrawingTool.Select:
                this._inkHelper.EditingMode = InkCanvasEditingMode.Select;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.Select;
                break;
            case DrawingTool.AngleClear:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Text:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.Sway:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
            case DrawingTool.MeasureArrow:
            case DrawingTool.ReferenceMeasure:
            case DrawingTool.MeasureCircle:
            case DrawingTool.SaveBackground:
            case DrawingTool.ThinLine:
            case DrawingTool.DashedLine:
            case DrawingTool.DoubleEnded:
            case DrawingTool.DoubleArrow:
                this._inkHelper.EditingMode = InkCanvasEditingMode.None;
                this.DrawingArea.EditingMode = InkCanvasEditingMode.None;
                break;
        }

        this.InvokeToolChangedEvent(t);
    }

    /// <summary>
    /// Sets the angle phase back to None and deletes _tAngle. That field holds an angle only
    /// between AddAngle and the release that finishes it, so a finished angle is never removed
    /// here.
    /// </summary>
    private void ResetTools() {
        this._anglePhase = Angle.Phase.None;
        this.DeleteAngle(this._tAngle);
    }

    /// <summary>
    /// Builds the visible parts of an angle from two arms that share a vertex. The degree value
    /// comes from AngleHelper and the label is placed at AngleHelper.AnglePoint. The arc runs
    /// between the points where each arm crosses a circle of radius 30 around the vertex.
    /// </summary>
    private void AddAngle(Line l1, Line l2, Point point) {
        var fd = new FlowDocument {
            TextAlignment = TextAlignment.Left
        };
        var angleValue = new TextRange(fd.ContentStart, fd.ContentEnd);
        var angle = new Angle(AngleHelper.CalculateSmartIntersectionAngle(point, l1, l2));
        angleValue.Text = angle.AngleValue + "°";
        var angleLabel = new RichTextBox(fd) {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            AcceptsReturn = true,
            AcceptsTab = true,
            Width = 50,
            Height = 20,
            FontSize = 14,
            IsHitTestVisible = false
        };

        angleLabel.Foreground = this._inkHelper.CloneStrokeBrush();
        angleLabel.IsHitTestVisible = false;
        var p = AngleHelper.AnglePoint(l1, l2, point);
        var o = IntersectionMethods.LineSegmentToCircleIntersection((float)l1.X1, (float)l1.Y1, (float)l1.X2, (float)l1.Y2, (float)point.X, (float)point.Y, 30);
        var o2 = IntersectionMethods.LineSegmentToCircleIntersection((float)l2.X1, (float)l2.Y1, (float)l2.X2, (float)l2.Y2, (float)point.X, (float)point.Y, 30);
        var p1 = new Point(0, 0);
        var p2 = new Point(0, 0);
        var invalid = false;
        // An arm that never meets that circle leaves its arc end unset and marks the angle
        // invalid, so nothing is added.
        if (o.Points.Count > 0) {
            p1 = new Point(o.Points[0].X, o.Points[0].Y);
        } else {
            invalid = true;
        }

        if (o2.Points.Count > 0) {
            p2 = new Point(o2.Points[0].X, o2.Points[0].Y);
        } else {
            invalid = true;
        }

        var completArc = CreateArcPath(p1, p2, point);
        this.SetProperties(completArc);
        angleLabel.SetValue(InkCanvas.LeftProperty, p.X);
        angleLabel.SetValue(InkCanvas.TopProperty, p.Y);

        // Only with both arms at least 30 long and both crossings found are the label and arc
        // added, without undo; the finishing release registers one undo entry for the whole angle.
        // The angle becomes _tAngle and joins _angles so deletion and selection can find its
        // parts.
        if (!(AngleHelper.LineLength(l1) < CalcMinLength()) && !(AngleHelper.LineLength(l2) < CalcMinLength()) &&
            !invalid) {
            angleLabel.IsHitTestVisible = false;
            this.AddDrawing(angleLabel, false);
            if (o2.Points.Count > 0) {
                this.AddDrawing(completArc, false);
            }

            angle.Arc = completArc;
            angle.Lines = [l1, l2];
            angle.TextBox = angleLabel;
            angle.Point = point;
            this._tAngle = angle;
            this._angles.Add(this._tAngle);
        }
    }

    /// <summary>
    /// Builds two closed wedges: one arcs clockwise from p2 to p1 and the other from p1 to p2, each
    /// closing back through the vertex. AngleHelper.ShortestPath picks one of them. Both are filled
    /// with translucent yellow and ignore hit testing.
    /// </summary>
    private static Path CreateArcPath(Point p1, Point p2, Point point) {
        List<PathSegment> pathSegmentCollection1 =
        [
            new ArcSegment(p1, new Size(50, 50), 0, false, SweepDirection.Clockwise, true),
            new LineSegment(point, true)
        ];
        var pathFigure1 = new PathFigure(p2, pathSegmentCollection1, true);
        PathGeometry pathGeometry1 = new([pathFigure1]);
        var result1 = new Path {
            Data = pathGeometry1,
            Stroke = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
            Fill = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
            IsHitTestVisible = false
        };

        List<PathSegment> pathSegmentCollection2 =
        [
            new ArcSegment(p2, new Size(50, 50), 0, false, SweepDirection.Clockwise, true),
            new LineSegment(point, true)
        ];
        var pathFigure2 = new PathFigure(p1, pathSegmentCollection2, true);
        PathGeometry pathGeometry2 = new([pathFigure2]);
        var result2 = new Path {
            Data = pathGeometry2,
            Stroke = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
            Fill = new SolidColorBrush(new Color { A = 50, R = 255, G = 255 }),
            IsHitTestVisible = false
        };
        return AngleHelper.ShortestPath(result1, result2);
    }

    /// <summary>
    /// Places and sizes the path on the canvas from the render bounds of its geometry. Negative
    /// coordinates or sizes are skipped, and Stretch.Uniform then scales the geometry into that
    /// box.
    /// </summary>
    private void SetProperties(Path path) {
        Rect rect = path.Data.GetRenderBounds(this._yellowPen);
        if (rect.X >= 0) {
            path.SetValue(InkCanvas.LeftProperty, rect.X);
        }

        if (rect.Y >= 0) {
            path.SetValue(InkCanvas.TopProperty, rect.Y);
        }

        if (rect.Width >= 0) {
            path.Width = rect.Width;
        }

        if (rect.Height >= 0) {
            path.Height = rect.Height;
        }
        path.Stretch = Stretch.Uniform;
    }

    /// <summary>
    /// Transparent, borderless, multi-line text in the current stroke colour. Only when isEnabled
    /// is true does the box get a size from the canvas: a sixth of its width and a ninth of its
    /// height, so a 1200 by 900 canvas gives 200 by 100. The flag is not applied to the box's
    /// IsEnabled.
    /// </summary>
    private TextBox CreateTextBox(string text, bool readOnly = false, bool isEnabled = true) {
        var textBox = new TextBox {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            AcceptsReturn = true,
            AcceptsTab = false,
            AutoWordSelection = true,
            FontSize = 18,
            Foreground = this._inkHelper.CloneStrokeBrush(),
            Text = text,
            TextWrapping = TextWrapping.WrapWithOverflow,
            IsReadOnly = readOnly
        };

        if (isEnabled) {
            textBox.Width = this.DrawingArea.ActualWidth / 6;
            textBox.Height = this.DrawingArea.ActualHeight / 9;
        }

        return textBox;
    }

    /// <summary>
    /// The box's top-left corner sits at the click. It resizes as the user types, is added with
    /// undo, and stays in _tempText so mouse-move can drag it until the release.
    /// </summary>
    private void AddText(string s, double x, double y) {
        var textBox = this.CreateTextBox(s);
        textBox.SetValue(InkCanvas.LeftProperty, x);
        textBox.SetValue(InkCanvas.TopProperty, y);
        textBox.TextChanged += TextInput;

        this.AddDrawing(textBox);
        this._tempText = textBox;
    }

    private void AddSway(double x, double y) {
        var lines = new Path {
            Stroke = this._inkHelper.CloneStrokeBrush(),
            StrokeThickness = this._inkHelper.StrokeSize,
            Stretch = Stretch.Fill
        };
        var circle = new Ellipse {
            Width = 70,
            Height = 70,
            Stroke = this._inkHelper.CloneStrokeBrush(),
            StrokeThickness = this._inkHelper.StrokeSize,
            Fill = this._inkHelper.CloneFillBrush()
        };
        x -= circle.Width / 2;
        y -= circle.Height / 2;
        circle.SetValue(InkCanvas.TopProperty, y);
        circle.SetValue(InkCanvas.LeftProperty, x);

        LineGeometry lg1 = new() {
            StartPoint = new Point(x - 15, y + 70), EndPoint = new Point(x - 15, y + 270)
        };

        LineGeometry lg2 = new() {
            StartPoint = new Point(x + 85, y + 70), EndPoint = new Point(x + 85, y + 270)
        };
        GeometryGroup gg = new();
        gg.Children.Add(lg1);
        gg.Children.Add(lg2);
        lines.Data = gg;
        lines.Width = Math.Abs(lg1.StartPoint.X - lg2.EndPoint.X);
        lines.Height = Math.Abs(lg1.StartPoint.Y - lg2.EndPoint.Y);
        lines.SetValue(InkCanvas.LeftProperty, lg1.StartPoint.X);
        lines.SetValue(InkCanvas.TopProperty, lg1.StartPoint.Y);
        // Right and Bottom are set to NaN so that only Left and Top place the lines.
        lines.SetValue(InkCanvas.RightProperty, double.NaN);
        lines.SetValue(InkCanvas.BottomProperty, double.NaN);
        lines.StrokeEndLineCap = PenLineCap.Round;
        lines.StrokeStartLineCap = PenLineCap.Round;
        lines.Fill = this._inkHelper.CloneFillBrush();

        // Both parts go in as a single undo entry, and _tempSway lets mouse-move slide them until
        // the release.
        this.AddDrawings("Sway tool", lines, circle);
        this._tempSway = new Sway { Circle = circle, Lines = lines };
        this._sways.Add(this._tempSway);
    }

    /// <summary>
    /// A null action throws ArgumentNullException; with no subscriber the entry is simply dropped.
    /// </summary>
    private void AddUndo(string name, Action action) {
        ArgumentNullException.ThrowIfNull(action, nameof(action));
        this.UndoEntryAdded?.Invoke(this, name, action);
    }

    /// <summary>
    /// Removes both parts first without undo, so live previews are never added twice. Without a
    /// reference it raises the warning and leaves them off the canvas. Otherwise both are added
    /// back and recorded, and the undo removes them again, resetting the reference when the drawing
    /// is the reference line.
    /// </summary>
    private void AddMeasurementDrawing(Measurement measurement, bool undo = true) {
        this.DeleteDrawing(measurement.Drawing, false);
        this.DeleteDrawing(measurement.MeasurementText, false);
        if (Math.Abs(this._referenceMeasurementPixels) < double.Epsilon) {
            this.ShowNotification.Invoke(this._refMissingWarning);
            return;
        }

        if (measurement.Drawing == null || measurement.MeasurementText == null) {
            return;
        }

        this.DrawingArea.Children.Add(measurement.Drawing);
        this.DrawingArea.Children.Add(measurement.MeasurementText);
        this._measurementDrawings.Add(measurement);

        if (undo) {
            this.AddUndo(measurement.Drawing.GetType().Name, () => {
                this.DrawingArea.Children.Remove(measurement.Drawing);
                this.DrawingArea.Children.Remove(measurement.MeasurementText);
                this._measurementDrawings.Remove(measurement);
                if (measurement.Drawing == this._referenceLineMeasure) {
                    this.MeasureReset();
                }
            });
        }
    }

    /// <summary>
    /// A null drawing is ignored. The undo entry is named after the element's type, for example
    /// Ellipse.
    /// </summary>
    private void AddDrawing(UIElement? drawing, bool undo = true) {
        if (drawing == null) {
            return;
        }

        this.DrawingArea.Children.Add(drawing);

        if (undo) {
            this.AddUndo(drawing.GetType().Name, () => {
                this.DrawingArea.Children.Remove(drawing);
            });
        }
    }

    /// <summary>
    /// All the elements share one undo entry, which removes them together.
    /// </summary>
    private void AddDrawings(string name, params UIElement[] drawings) {
        foreach (var drawing in drawings) {
            this.DrawingArea.Children.Add(drawing);
        }

        this.AddUndo(name, () => {
            foreach (var drawing in drawings) {
                this.DrawingArea.Children.Remove(drawing);
            }
        });
    }

    /// <summary>
    /// Null elements and elements no longer on the canvas are ignored, so calling it twice does
    /// nothing the second time. If the element is either part of a recorded measurement, both parts
    /// and the record are removed together.
    /// </summary>
    private void DeleteDrawing(UIElement? drawing, bool undo = true) {
        if (drawing == null) {
            return;
        }

        if (!this.DrawingArea.Children.Contains(drawing)) {
            return;
        }

        foreach (var measurement in this._measurementDrawings) {
            if (Equals(drawing, measurement.Drawing) || Equals(drawing, measurement.MeasurementText)) {
                this.DrawingArea.Children.Remove(measurement.Drawing);
                this.DrawingArea.Children.Remove(measurement.MeasurementText);
                this._measurementDrawings.Remove(measurement);

                // The reference values are saved before they may be cleared below, so the undo can
                // bring back the scale along with the measurement.
                var savedMeasureNum = this._referenceMeasurementNum;
                var savedMeasurePixels = this._referenceMeasurementPixels;
                var savedRefMeasure = this._referenceMeasurement;

                if (undo) {
                    this.AddUndo(drawing.GetType().Name, () => {
                        this.DrawingArea.Children.Add(measurement.Drawing);
                        this.DrawingArea.Children.Add(measurement.MeasurementText);
                        this._measurementDrawings.Add(measurement);

                        if (Equals(measurement, savedRefMeasure)) {
                            this._referenceMeasurementNum = savedMeasureNum;
                            this._referenceMeasurementPixels = savedMeasurePixels;
                            this._referenceMeasurement = savedRefMeasure;
                            this.UpdateMeasures();
                        }
                    });
                }

                // Losing the reference measurement zeroes the scale, and UpdateMeasures then shows
                // -- on every other label.
                if (Equals(measurement, this._referenceMeasurement)) {
                    this._referenceMeasurementNum = 0;
                    this._referenceMeasurementPixels = 0;
                    this._referenceMeasurement = null;
                    this.UpdateMeasures();
                }
                // Returning right after removing from _measurementDrawings keeps the foreach from
                // moving on over a changed list.
                return;
            }
        }

        this.DrawingArea.Children.Remove(drawing);

        if (undo) {
            this.AddUndo(drawing.GetType().Name, () => {
                this.DrawingArea.Children.Add(drawing);
            });
        }
    }

    /// <summary>
    /// Feeds the helper's stroke size. It affects elements drawn after the change, and ink after
    /// the next UpdateInkCanvas; selected items keep their thickness.
    /// </summary>
    public double DrawingThickness {
        get => this._inkHelper.StrokeSize;
        set => this._inkHelper.StrokeSize = value;
    }

    /// <summary>
    /// Unlike the thickness, a new colour is also applied at once to whatever is selected.
    /// </summary>
    public Color DrawingColor {
        get => this._inkHelper.StrokeColor;
        set {
            this._inkHelper.StrokeColor = value;
            this.ChangeSelectionsColor(value);
        }
    }

    /// <summary>
    /// Selected strokes take the colour through their drawing attributes, and text boxes through
    /// Foreground. Every other selected element must be a Shape, since it is cast directly; all of
    /// them share one new brush.
    /// </summary>
    private void ChangeSelectionsColor(Color newColor) {
        var selectedStrokes = this.DrawingArea.GetSelectedStrokes();
        if (!selectedStrokes.IsNullOrEmpty()) {
            foreach (var s in selectedStrokes) {
                s.DrawingAttributes.Color = newColor;
            }
        }

        var selectedElements = this.DrawingArea.GetSelectedElements();
        if (!selectedElements.IsNullOrEmpty()) {
            var brush = new SolidColorBrush(newColor);

            foreach (var e in selectedElements) {
                switch (e) {
                    case RichTextBox rtb:
                        rtb.Foreground = brush;
                        break;
                    case TextBox tb:
                        tb.Foreground = brush;
                        break;
                    default:
                        ((Shape)e).Stroke = brush;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The setter always goes through SetTool, so setting even the current tool discards an
    /// unfinished angle and raises ToolChangedEvent.
    /// </summary>
    public DrawingTool DrawingTool {
        get => this._tool;
        set => this.SetTool(value);
    }

    /// <summary>
    /// Minimum length, in canvas units, that both arms of an angle need before the angle is kept.
    /// </summary>
    private static double CalcMinLength() {
        return 30;
    }

    /// <summary>
    /// The strokes are cleared through Dispatcher.BeginInvoke, so that happens after this method
    /// returns, while the children, measurement records, reference scale, angle and sway lists are
    /// cleared at once. No undo entry is made.
    /// </summary>
    public void ClearAll() {
        this.DrawingArea.Dispatcher.BeginInvoke(this.DrawingArea.Strokes.Clear);
        this.DrawingArea.Children.Clear();
        this._measurementDrawings.Clear();
        this.drawControl.HideMeasurePopup();
        this._referenceLineMeasure = null;
        this._referenceMeasurementNum = 0;
        this._referenceMeasurementPixels = 0;
        this._index = 0;
        this._angles.Clear();
        this._sways.Clear();
    }

    /// <summary>
    /// Rubber-band hit test: the element's box is built from its Left and Top and from ElementWidth
    /// and ElementHeight, and it counts if it overlaps antsRect at all.
    /// </summary>
    private static bool InBound(Rectangle r, UIElement s) {
        var shapeBounds = new Rect(
            (double?)s.GetValue(InkCanvas.LeftProperty) ?? 0,
            (double?)s.GetValue(InkCanvas.TopProperty) ?? 0,
                ElementWidth(s),
                ElementHeight(s));

        var rectBounds = new Rect(
            (double?)r.GetValue(InkCanvas.LeftProperty) ?? 0,
            (double?)r.GetValue(InkCanvas.TopProperty) ?? 0,
                ElementWidth(r),
                ElementHeight(r));

        return rectBounds.IntersectsWith(shapeBounds);
    }

    /// <summary>
    /// The stroke's box is its geometry rendered with a pen at the current stroke size, so thicker
    /// settings widen the hit area.
    /// </summary>
    private bool InBound(Rectangle r, Stroke? s) {
        // reset the selection box bounds
        var rectBounds = new Rect(
            (double?)r.GetValue(InkCanvas.LeftProperty) ?? 0,
            (double?)r.GetValue(InkCanvas.TopProperty) ?? 0,
            ElementWidth(r),
            ElementHeight(r));

        var pen = new Pen(
            this._inkHelper.CloneStrokeBrush(),
            this._inkHelper.StrokeSize);
        pen.Freeze();

        // reset the stroke, ie line bounds
        Rect shapeBounds = s!.GetGeometry()
            .GetRenderBounds(pen);

        return rectBounds.IntersectsWith(shapeBounds);
    }

    /// <summary>
    /// Plain bounding-box test, so a point in an empty corner of a curved stroke's box still
    /// counts.
    /// </summary>
    private static bool InBound(Stroke s, double x, double y) {
        return s.GetBounds().Contains(x, y);
    }

    /// <summary>
    /// Point hit test by element kind. RichTextBoxes get a 15-pixel margin through RectInBound.
    /// Lines and ArrowLines use ElementWidth and ElementHeight, which give a flat arrow a 25-pixel
    /// band. Everything else uses its Width and Height properties as set.
    /// </summary>
    private static bool InBound(UIElement s, double x, double y) {
        Rect rect;
        if (s is RichTextBox) {
            rect = new Rect(
                (double?)s.GetValue(InkCanvas.LeftProperty) ?? 0,
                (double?)s.GetValue(InkCanvas.TopProperty) ?? 0,
                ElementWidth(s),
                ElementHeight(s)
            );
            return RectInBound(rect, x, y);
        } else if (s is not Line and not ArrowLine) {
            rect = new Rect(
                (double?)s.GetValue(InkCanvas.LeftProperty) ?? 0,
                (double?)s.GetValue(InkCanvas.TopProperty) ?? 0,
                (double?)s.GetValue(FrameworkElement.WidthProperty) ?? 0,
                (double?)s.GetValue(FrameworkElement.HeightProperty) ?? 0
            );
            return rect.Contains(x, y);
        } else {
            rect = new Rect(
                (double?)s.GetValue(InkCanvas.LeftProperty) ?? 0,
                (double?)s.GetValue(InkCanvas.TopProperty) ?? 0,
                ElementWidth(s),
                ElementHeight(s)
            );
            return rect.Contains(x, y);
        }
    }

    private static bool InPathBound(Path p, double x, double y) {
        return p.Data.Bounds.Contains(x, y);
    }

    /// <summary>
    /// Tests the point against a box derived from the selected elements, then widened by 15 on
    /// every side; an empty or null selection never hits.
    /// </summary>
    private static bool RectInBound(ReadOnlyCollection<UIElement>? r, double x, double y) {
        if (r is not { Count: > 0 }) {
            return false;
        }

        var top = (double?)r[0].GetValue(InkCanvas.TopProperty) ?? 0;
        var left = (double?)r[0].GetValue(InkCanvas.LeftProperty) ?? 0;
        var width = ElementWidth(r[0]);
        var height = ElementHeight(r[0]);
        
        for (var i = 0; i < r.Count; i++) {
            if (top > ((double?)r[i].GetValue(InkCanvas.TopProperty) ?? 0)) {
                top = (double?)r[0].GetValue(InkCanvas.TopProperty) ?? 0;
            }
        
            if (left > ((double?)r[i].GetValue(InkCanvas.LeftProperty) ?? 0)) {
                left = (double?)r[0].GetValue(InkCanvas.LeftProperty) ?? 0;
            }
        
            if (width > ElementHeight(r[i])) {
                width = ElementHeight(r[i]);
            }

            if (height > ElementWidth(r[i])) {
                height = ElementWidth(r[i]);
            } else {
                width = 0;
                height = 0;
            }
        }
        
        top -= 15;
        left -= 15;
        width += 30;
        height += 30;
        
        return x > left && x < left + width && y > top && y < top + height;
    }

    /// <summary>
    /// Widens the box by 15 on every side with strict bounds. Example: the box (100,100,50,40)
    /// accepts x between 85 and 165 and y between 85 and 155, edges excluded.
    /// </summary>
    private static bool RectInBound(Rect rect, double x, double y) {
        var top = rect.Y - 15;
        var left = rect.X - 15;
        var width = rect.Width + 30;
        var height = rect.Height + 30;

        return x > left && x < left + width && y > top && y < top + height;
    }

    /// <summary>
    /// Shrinks the box by 5 on every side, so a drag starts only well inside the selection.
    /// Example: the box (100,100,50,40) accepts x between 105 and 145 and y between 105 and 135.
    /// </summary>
    private static bool RectInExactBound(Rect rect, double x, double y) {
        var top = rect.Y + 5;
        var left = rect.X + 5;
        var width = rect.Width - 10;
        var height = rect.Height - 10;

        return x > left && x < left + width && y > top && y < top + height;
    }

    /// <summary>
    /// Tests the point against a box derived from stylus-point extremes of the strokes, padded by
    /// 15 to the left and above and 30 in total size; an empty or null collection never hits.
    /// </summary>
    public bool RectInBound(StrokeCollection? collection, double x, double y) {
        if (collection is not { Count: > 0 }) {
            return false;
        }

        var top = FindMinYStylusPoint(collection[0]);
        var left = FindMinXStylusPoint(collection[0]);
        var right = FindMaxYStylusPoint(collection[0]);
        var bottom = FindMaxXStylusPoint(collection[0]);

        for (var i = 0; i < collection.Count; i++) {
            if (top > FindMinYStylusPoint(collection[0])) {
                top = FindMinYStylusPoint(collection[0]);
            }

            if (left > FindMinXStylusPoint(collection[0])) {
                left = FindMinXStylusPoint(collection[0]);
            }

            if (right > FindMaxYStylusPoint(collection[0])) {
                right = FindMaxYStylusPoint(collection[0]);
            }

            if (bottom > FindMaxXStylusPoint(collection[0])) {
                bottom = FindMaxXStylusPoint(collection[0]);
            }
        }

        var width = Math.Abs(left - bottom) + 30;
        var height = Math.Abs(left - right) + 30;
        top -= 15;
        left -= 15;

        return x > left && x < left + width && y > top && y < top + height;
    }

    /// <summary>
    /// A stroke with no points returns positive infinity; the other three finders likewise return
    /// an infinity of the matching sign.
    /// </summary>
    private static double FindMinXStylusPoint(Stroke s) {
        var minX = double.PositiveInfinity;
        for (var i = 0; i < s.StylusPoints.Count; i++) {
            if (s.StylusPoints[i].X < minX) {
                minX = s.StylusPoints[i].X;
            }
        }

        return minX;
    }

    private static double FindMaxXStylusPoint(Stroke s) {
        var maxX = double.NegativeInfinity;
        for (var i = 0; i < s.StylusPoints.Count; i++) {
            if (s.StylusPoints[i].X > maxX) {
                maxX = s.StylusPoints[i].X;
            }
        }

        return maxX;
    }

    private static double FindMinYStylusPoint(Stroke s) {
        var minY = double.PositiveInfinity;
        for (var i = 0; i < s.StylusPoints.Count; i++) {
            if (s.StylusPoints[i].Y < minY) {
                minY = s.StylusPoints[i].Y;
            }
        }

        return minY;
    }

    private static double FindMaxYStylusPoint(Stroke s) {
        var maxY = double.NegativeInfinity;
        for (var i = 0; i < s.StylusPoints.Count; i++) {
            if (s.StylusPoints[i].Y > maxY) {
                maxY = s.StylusPoints[i].Y;
            }
        }

        return maxY;
    }

    /// <summary>
    /// Returns a new array one longer with the element last. Duplicates are not filtered, and the
    /// caller must use the returned array.
    /// </summary>
    private static UIElement[] AddShapeToArray(UIElement[] shapes, UIElement element) {
        var result = new UIElement[shapes.Length + 1];
        for (var i = 0; i < shapes.Length; i++) {
            result[i] = shapes[i];
        }

        result[^1] = element;
        return result;
    }

    /// <summary>
    /// The top edge of the box spanned by two points is the smaller Y; CalculateLeftProperty does
    /// the same with X.
    /// </summary>
    private static double CalculateTopProperty(double y1, double y2) {
        return y1 < y2 ? y1 : y2;
    }

    private static double CalculateLeftProperty(double x1, double x2) {
        return x1 < x2 ? x1 : x2;
    }

    /// <summary>
    /// Returns the first stroke whose bounding box holds the point, or null when none does.
    /// </summary>
    private static Stroke? FindSelectedStroke(StrokeCollection strokes, double x, double y) {
        for (var i = 0; i < strokes.Count; i++) {
            if (InBound(strokes[i], x, y)) {
                return strokes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// An ArrowLine's height is its vertical span, and a span of 0.1 or less becomes 25 so a
    /// horizontal arrow can still be hit. Other elements report their Height property, which is NaN
    /// when never set; ElementWidth works the same way horizontally.
    /// </summary>
    private static double ElementHeight(UIElement a) {
        switch (a) {
            case ArrowLine myArrow: {
                var arrowElementHeight = Math.Abs(myArrow.Y1 - myArrow.Y2);
                return Math.Abs(arrowElementHeight) > 0.1 ? arrowElementHeight : 25;
            }
            default:
                return (double?)a.GetValue(FrameworkElement.HeightProperty) ?? 0;
        }
    }

    private static double ElementWidth(UIElement a) {
        switch (a) {
            case ArrowLine myArrow: {
                var arrowElementWidth = Math.Abs(myArrow.X1 - myArrow.X2);
                return Math.Abs(arrowElementWidth) > 0.1 ? arrowElementWidth : 25;
            }
            default:
                return (double?)a.GetValue(FrameworkElement.WidthProperty) ?? 0;
        }
    }

    /// <summary>
    /// Only children whose type is exactly TextBox and which take hit tests are checked, using
    /// their unpadded Width and Height.
    /// </summary>
    private bool InTextBound(double x, double y) {
        List<TextBox> textBoxes = [];

        foreach (var c in this.DrawingArea.Children) {
            if (c.GetType() == typeof(TextBox)) {
                textBoxes.Add((TextBox)c);
            }
        }

        foreach (var t in textBoxes) {
            if (t.IsHitTestVisible) {
                if (InBound(t, x, y)) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps the last angle that owns the line. An owned line takes its whole angle with it, and a
    /// line that no angle owns is deleted alone.
    /// </summary>
    private void DeleteAngleLine(Line ln) {
        Angle? toDelete = null;
        foreach (var angle in this._angles) {
            foreach (var angleLine in angle.Lines) {
                if (angleLine.Equals(ln)) {
                    toDelete = angle;
                }
            }
        }

        if (toDelete != null) {
            this.DeleteAngle(toDelete);
            return;
        }

        this.DeleteDrawing(ln);
    }

    /// <summary>
    /// Same as DeleteAngleLine, matching on the angle's arc.
    /// </summary>
    private void DeleteAngleArc(Path p) {
        Angle? toDelete = null;
        foreach (var angle in this._angles) {
            if (angle.Arc.Equals(p)) {
                toDelete = angle;
            }
        }

        if (toDelete != null) {
            this.DeleteAngle(toDelete);
            return;
        }

        this.DeleteDrawing(p);
    }

    /// <summary>
    /// Same as DeleteAngleLine, matching on the angle's label.
    /// </summary>
    private void DeleteAngleText(RichTextBox r) {
        Angle? toDelete = null;
        foreach (var angle in this._angles) {
            if (angle.TextBox.Equals(r)) {
                toDelete = angle;
            }
        }

        if (toDelete != null) {
            this.DeleteAngle(toDelete);
            return;
        }

        this.DeleteDrawing(r);
    }

    /// <summary>
    /// Each part goes through DeleteDrawing with undo, so every part gets its own undo entry,
    /// before the angle leaves _angles.
    /// </summary>
    private void DeleteAngle(Angle? a) {
        if (a == null) {
            return;
        }

        if (a.Arc != null) {
            this.DeleteDrawing(a.Arc);
        }

        if (a.TextBox != null) {
            this.DeleteDrawing(a.TextBox);
        }

        foreach (var line in a.Lines) {
            if (line != null) {
                this.DeleteDrawing(line);
            }
        }

        _ = this._angles.Remove(a);
    }

    /// <summary>
    /// Deletes the whole sway when the ellipse is its circle, otherwise only the ellipse.
    /// </summary>
    private void DeleteSwayEllipse(Ellipse e) {
        Sway? toDelete = null;
        foreach (var sway in this._sways) {
            if (sway.Circle.Equals(e)) {
                toDelete = sway;
            }
        }

        if (toDelete != null) {
            this.DeleteSway(toDelete);
            return;
        }

        this.DeleteDrawing(e);
    }

    /// <summary>
    /// Deletes the whole sway when the path is its pair of lines, otherwise only the path.
    /// </summary>
    private void DeleteSwayPath(Path p) {
        Sway? toDelete = null;
        foreach (var sway in this._sways) {
            if (sway.Lines.Equals(p)) {
                toDelete = sway;
            }
        }

        if (toDelete != null) {
            this.DeleteSway(toDelete);
            return;
        }

        this.DeleteDrawing(p);
    }

    /// <summary>
    /// Both parts go through DeleteDrawing with undo, each as its own entry, and the sway then
    /// leaves _sways.
    /// </summary>
    private void DeleteSway(Sway? s) {
        if (s == null) {
            return;
        }

        this.DeleteDrawing(s.Circle);
        this.DeleteDrawing(s.Lines);

        _ = this._sways.Remove(s);
    }

    /// <summary>
    /// Returns the last angle owning the line, or null.
    /// </summary>
    private Angle? FindAngle(Line ln) {
        Angle? found = null;
        foreach (var angle in this._angles) {
            foreach (var angleLine in angle.Lines) {
                if (angleLine.Equals(ln)) {
                    found = angle;
                }
            }
        }

        return found;
    }

    private Angle? FindAngle(RichTextBox rtb) {
        Angle? found = null;
        foreach (var angle in this._angles) {
            if (angle.TextBox.Equals(rtb)) {
                found = angle;
            }
        }

        return found;
    }

    private Angle? FindAngle(Path p) {
        Angle? found = null;
        foreach (var angle in this._angles) {
            if (angle.Arc.Equals(p)) {
                found = angle;
            }
        }

        return found;
    }

    private Sway? FindSway(Ellipse e) {
        Sway? found = null;
        foreach (var sway in this._sways) {
            if (sway.Circle.Equals(e)) {
                found = sway;
            }
        }

        return found;
    }

    private Sway? FindSway(Path p) {
        Sway? found = null;
        foreach (var sway in this._sways) {
            if (sway.Lines.Equals(p)) {
                found = sway;
            }
        }

        return found;
    }

    /// <summary>
    /// Appends every part of each angle or sway touched by the given shapes. The shapes themselves
    /// are appended again, so the result can hold duplicates.
    /// </summary>
    private UIElement[] SelectShapes(UIElement[] shapes) {
        var result = shapes;
        foreach (var t in shapes) {
            Angle? angle = null;
            switch (t) {
                case Line l:
                    angle = this.FindAngle(l);
                    break;
                case RichTextBox richTextBox:
                    angle = this.FindAngle(richTextBox);
                    break;
                case Path path:
                    angle = this.FindAngle(path);
                    break;
            }

            if (angle != null) {
                foreach (var element in angle.UIElements()) {
                    if (element != null) {
                        result = AddShapeToArray(result, element);
                    }
                }
            }
        }

        foreach (var t in shapes) {
            Sway? sway = null;
            switch (t) {
                case Ellipse ellipse:
                    sway = this.FindSway(ellipse);
                    break;
                case Path path:
                    sway = this.FindSway(path);
                    break;
            }

            if (sway == null) {
                continue;
            }

            result = AddShapeToArray(result, sway.Circle);
            result = AddShapeToArray(result, sway.Lines);
        }

        return result;
    }

    /// <summary>
    /// Removes the reference line and its label with undo entries and zeroes the scale, so later
    /// measurements need a new reference.
    /// </summary>
    public void MeasureReset() {
        this.DeleteDrawing(this._referenceMeasurementText!);
        this.DeleteDrawing(this._referenceLineMeasure!);
        this._referenceMeasurementNum = 0;
        this._referenceMeasurementPixels = 0;
    }

    /// <summary>
    /// Puts the label on the far side of the cursor from the drag start: before it by negOffset
    /// when the cursor has moved back, after it by posOffset otherwise. Example: start (100,100),
    /// cursor (60,140) and offsets 30/20 give Left 30 and Top 160.
    /// </summary>
    private void SetMeasureTextPosition(TextBox tb, double negOffset, double posOffset, Point p) {
        if (this._measureTextStartX - p.X > 0) {
            tb.SetValue(InkCanvas.LeftProperty, p.X - negOffset);
        } else {
            tb.SetValue(InkCanvas.LeftProperty, p.X + posOffset);
        }

        if (this._measureTextStartY - p.Y > 0) {
            tb.SetValue(InkCanvas.TopProperty, p.Y - negOffset);
        } else {
            tb.SetValue(InkCanvas.TopProperty, p.Y + posOffset);
        }
    }

    /// <summary>
    /// Takes the real length of the last reference line. It builds a half-transparent label at the
    /// release point, stores the value and registers line and label as the reference measurement
    /// with undo, then relabels the other measurements. With no reference line,
    /// AddMeasurementDrawing adds nothing.
    /// </summary>
    public void SetMeasure(double referenceMeasure) {
        this.DeleteDrawing(this._referenceMeasurementText!);
        var tb = this.CreateTextBox(this.MeasureTextWithUnit(referenceMeasure), true, false);
        tb.Opacity = 0.5;
        this.SetMeasureTextPosition(tb, 30, 20, this._referenceMeasurementTextPoint);
        this._referenceMeasurementText = tb;
        this._referenceMeasurementNum = referenceMeasure;
        this._referenceMeasurement = new Measurement(this._referenceLineMeasure, tb);
        this.AddMeasurementDrawing(this._referenceMeasurement);
        this.UpdateMeasures();
    }

    /// <summary>
    /// Fixed at construction; it picks the unit suffix of every label.
    /// </summary>
    private readonly UnitSystemType _unitSetting;

    /// <summary>
    /// Math.Round uses banker's rounding, so 2.5 shows as 2 and 3.5 as 4. Metric appends cm and any
    /// other setting appends in.
    /// </summary>
    private string MeasureTextWithUnit(double length) {
        length = Math.Round(length);
        return length + (this._unitSetting == UnitSystemType.Metric ? "cm" : "in");
    }

    /// <summary>
    /// Relabels every measurement except the reference: -- without a reference, otherwise the
    /// scaled size. An ArrowLine is measured by its length and any other drawing is cast to Ellipse
    /// and measured by its Width. Example: a 300-pixel width with a 200-pixel reference worth 50
    /// gives 75.
    /// </summary>
    private void UpdateMeasures() {
        foreach (var measurement in this._measurementDrawings) {
            if (Equals(measurement, this._referenceMeasurement)) {
                continue;
            }
            
            var tbMeasurement = measurement.MeasurementText as TextBox;
            if (this._referenceMeasurement == null) {
                if (tbMeasurement is not null) {
                    tbMeasurement.Text = "--";
                }
            } else {
                var measurementValue = measurement.Drawing switch {
                    ArrowLine a => AngleHelper.LineLength(a) * this._referenceMeasurementNum / this._referenceMeasurementPixels,
                    _ => ((Ellipse)measurement.Drawing).Width * this._referenceMeasurementNum / this._referenceMeasurementPixels
                };
                if (tbMeasurement != null) {
                    tbMeasurement.Text = this.MeasureTextWithUnit(measurementValue);
                }
            }
        }
    }

    /// <summary>
    /// Press point of the current gesture; for a single-element drag under the Cursor tool it holds
    /// the element's starting Left and Top instead.
    /// </summary>
    private double _oldX;
    private double _oldY;
    /// <summary>
    /// Vertex of the angle being built: the end of the first arm and the start of the second.
    /// </summary>
    private double _angleX;
    private double _angleY;
    /// <summary>
    /// True from a left press to its release; mouse-move draws only while it is set.
    /// </summary>
    private bool _shouldPaint;
    private readonly List<Angle> _angles;
    private readonly List<Sway> _sways;
    private readonly Pen _yellowPen;
    /// <summary>
    /// Writing this field directly skips SetTool, so the editing mode, the view box and
    /// ToolChangedEvent stay as they were.
    /// </summary>
    private DrawingTool _tool { get; set; }
    /// <summary>
    /// Source of the stroke colour, size, fill brush and editing mode for every new element.
    /// </summary>
    private readonly InkHelper _inkHelper = new();

    /// <summary>
    /// Child count taken at the last press or angle release; ReplaceDrawing removes everything at
    /// or above it.
    /// </summary>
    private int _index = 0;

    private DrawingAttributes? _inkAttributes;

    /// <summary>
    /// First arm of the angle in progress; _tempAngleTwo holds the latest preview of the second
    /// arm.
    /// </summary>
    private Line? _tempAngle;
    private FrameworkElement? _elementToDrag;
    /// <summary>
    /// Pointer position at the press and the element position it maps to; drag code adds the
    /// pointer's offset from the first to the second.
    /// </summary>
    Point mouseDownPos;
    Point originalShapePos;

    /// <summary>
    /// Corner where the current rubber band started.
    /// </summary>
    Point _startDrag;
    /// <summary>
    /// Set when a press hands dragging to the Select tool, so the tool returns to Cursor at the
    /// next check; _doSelect is set while a rubber band is being drawn.
    /// </summary>
    private bool _backToAnts;
    private bool _doSelect;

    /// <summary>
    /// Angle built by AddAngle and not yet finished; ResetTools deletes it.
    /// </summary>
    private Angle? _tAngle;
    /// <summary>
    /// Angle state machine: _phaseUp says the click-click arm exists, _anglePhase is the current
    /// step, _angleFinish says a complete angle was built, _toAngleNone arms the first step, and
    /// _angleCleanUp marks short arms for removal.
    /// </summary>
    private bool _phaseUp;
    private Angle.Phase _anglePhase;
    private bool _angleFinish;
    private bool _toAngleNone;
    private bool _angleCleanUp;
    private Line? _tempAngleTwo;
    /// <summary>
    /// Elements being drawn or dragged by the current gesture; mouse-up clears each of them for its
    /// tool.
    /// </summary>
    private Sway? _tempSway;
    private TextBox? _tempText;
    private ArrowLine? _currentLine;
    private Ellipse? _currentCircle;
    private Rectangle? _currentRectangle;
}
