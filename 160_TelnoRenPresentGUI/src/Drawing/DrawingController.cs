/*
 * Turns mouse and keyboard input on a WPF InkCanvas into annotations: ellipses, circles,
 * rectangles, squares, lines, text boxes, measured angles and sway markers, plus freehand ink,
 * rubber-band selection, moving and deleting. The canvas's Preview mouse handlers drive everything
 * from the current Tool. Mouse-down records the start point and the child count in _index. Each
 * drag move removes children from _index onward and adds a fresh preview. Mouse-up commits the
 * gesture and often switches tool. Angles and sways are groups of several elements, recorded in
 * _angles and _sways so that deleting or selecting one part reaches the others, and tool changes
 * go through setTool, which resets angle state and copies InkHelper's editing mode onto the
 * canvas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Video.Drawing.WPF;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using TelnoRen.Utilities.Math;
using InkCanvas = System.Windows.Controls.InkCanvas;
namespace TelnoRen.Present.GUI.Drawing
{
    #region Imports
    #endregion
	/// <summary>
	/// Holds all drawing state for one DrawControl. Fields such as oldX/oldY, mouseDownPos and
	/// originalShapePos are shared by several tools, so what they hold depends on which tool set
	/// them last.
	/// </summary>
	public class DrawingController
	{
		/// <summary>
		/// Clear is not a lasting mode: choosing it through setTool empties the canvas at once.
		/// Select and MarchingAnts put the canvas in WPF's own Select editing mode, Freehand in Ink
		/// mode, and the rest in None so this class draws the shapes itself.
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
		public event ToolChanged ToolChangedEvent;
        /// <summary>
        /// Starts with an empty handler so the InteractionCaptured setter can raise it without a
        /// null check.
        /// </summary>
        public event Action<bool> InteractionCapturedChanged = a => { };
        private bool _interactionCaptured;
	
        /// <summary>
        /// Raised on every set, even when the value is unchanged; becomes true only when the
        /// selection is exactly one TextBox.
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
			// Copying the delegate to a local keeps the null check and the call on the same
			// handler list if a subscriber detaches in between.
			var handler = ToolChangedEvent;
			if (handler != null) handler(tool);
		}
		

		/// <summary>
		/// Changed through setTool everywhere except the MarchingAnts drag in MouseMove, which
		/// assigns Select directly so ResetTools and the editing-mode update are skipped.
		/// </summary>
		private Tool _tool { get; set; }

		/// <summary>
		/// Angle most recently built by AddAngle; reset to null when an angle is completed, and
		/// removed from the canvas by ResetTools if the tool changes before then.
		/// </summary>
		Angle _tAngle = null;
		/// <summary>
		/// Start of the current gesture in canvas coordinates; Move and MarchingAnts overwrite it
		/// with the dragged element's Left/Top or the stroke's smallest stylus X/Y.
		/// </summary>
		double oldX;
		double oldY;
		/// <summary>
		/// Vertex of the angle being drawn: the end of the first arm, where the second arm starts.
		/// </summary>
		double _angleX;
		double _angleY;
		/// <summary>
		/// True from left mouse-down to mouse-up; every drag preview in MouseMove is gated on it.
		/// </summary>
		bool _shouldPaint;
		/// <summary>
		/// Set once a ClickOne preview arm has been drawn, letting the next mouse-up move the phase
		/// on to Finish.
		/// </summary>
		bool _phaseUp;
		/// <summary>
		/// Angle tool state: None, then ClickOne (click-click) or DragClick (press-drag), then
		/// Finish, with Shift switching between Finish and Snap.
		/// </summary>
		Angle.Phase _anglePhase;
		/// <summary>
		/// When true, a release in Finish or Snap clears the angle state so the next press starts a
		/// new angle.
		/// </summary>
		bool _angleFinish;
		/// <summary>
		/// Arms the None to ClickOne transition; set by a press in phase None and cleared by the
		/// following release.
		/// </summary>
		bool _toAngleNone;
		/// <summary>
		/// Set when either arm is shorter than CalcMinLength; the next release in Finish or Snap
		/// then removes both arm lines.
		/// </summary>
		bool _angleCleanUp;
		/// <summary>
		/// First arm of the angle in progress; its X2/Y2 is the vertex.
		/// </summary>
		Line _tempAngle;
		/// <summary>
		/// Second arm of the angle in progress, replaced on every preview update.
		/// </summary>
		Line _tempAngleTwo;
		bool _snapAngle;
		/// <summary>
		/// Last canvas position seen by MouseMove; the Shift key handlers have no mouse position of
		/// their own and redraw the arm here.
		/// </summary>
		Point _mousePos;
		/// <summary>
		/// Sway placed by the current press; it follows the pointer until mouse-up selects it and
		/// clears this field.
		/// </summary>
		Sway _tempSway;
		/// <summary>
		/// Text box placed by the current press; dragged with the pointer and focused on mouse-up.
		/// </summary>
		TextBox _tempText;
		/// <summary>
		/// Element being dragged by Move or MarchingAnts, or null when the press hit bare canvas.
		/// </summary>
		FrameworkElement _elementToDrag;
		/// <summary>
		/// Press position relative to the event sender; drags add the pointer's offset from here to
		/// originalShapePos.
		/// </summary>
		Point mouseDownPos;
		Point originalShapePos;
        /// <summary>
        /// Fixed corner of the rubber-band rectangle while a MarchingAnts selection is being
        /// dragged out.
        /// </summary>
        Point _startDrag;
		/// <summary>
		/// Records that Select was entered from MarchingAnts, so mouse-down and mouse-up switch
		/// back to MarchingAnts.
		/// </summary>
		bool _backToAnts;
		/// <summary>
		/// True while a rubber-band selection is active, telling mouse-up to collect the shapes
		/// under antsRect.
		/// </summary>
		bool _doSelect;
		/// <summary>
		/// Stroke picked by a Move press, translated each move by rebuilding its bounds at the new
		/// origin.
		/// </summary>
		Stroke _strokeToDrag;
		/// <summary>
		/// Every angle group committed by AddAngle; the Delete*, Find* and SelectShapes helpers
		/// search it to treat arms, arc and label as one unit.
		/// </summary>
		readonly List<Angle> _angles;
		readonly List<Sway> _sways;
		/// <summary>
		/// Child count at the start of the current gesture; previews sit at and after this index
		/// and are replaced on each update.
		/// </summary>
		int _index;

		private DrawingAttributes _inkAttributes;

		private InkCanvas DrawingArea;
		readonly DrawControl drawControl;

		/// <summary>
		/// Hooks the canvas's Preview (tunnelling) input events, so these handlers see presses
		/// before any child element handles them.
		/// </summary>
		public DrawingController(DrawControl drawControl)
		{
			this.drawControl = drawControl;
			DrawingArea = drawControl.InkCanvas;
			// Keeps the canvas from inking on its own until a tool chooses a mode; SetupInkCanvas
			// only changes InkHelper, not the canvas.
			DrawingArea.EditingMode = InkCanvasEditingMode.None;

			SetupInkCanvas();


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

			// Starting armed means the first release with the Angle tool moves the phase from None
			// to ClickOne.
			_toAngleNone = true;
			_anglePhase = Angle.Phase.None;

			_shouldPaint = false;
			// Lets the cursor given to SetCursor show instead of the InkCanvas's default cursor.
			DrawingArea.UseCustomCursor = true;
			_angles = new List<Angle>();
			_sways = new List<Sway>();

			// A rubber-band drag released over the rectangle itself still reaches the mouse-up
			// logic.
			drawControl.antsRect.MouseLeftButtonUp += DrawingArea_MouseUp;

		}

		/// <summary>
		/// Releasing Shift while snapping redraws the second arm so it ends exactly at the pointer,
		/// returns to Finish, and measures the angle again if both arms are long enough.
		/// </summary>
		void DrawingArea_KeyUp(object sender, KeyEventArgs e)
		{
			if(e.Key==Key.LeftShift||e.Key==Key.RightShift)
			{
				if (_anglePhase == Angle.Phase.Snap)
				{
					_anglePhase = Angle.Phase.Finish;
					_angleFinish = true;
					Line tAngle = new Line()
					{
						Stroke = InkHelper.StrokeBrush,
						StrokeThickness = InkHelper.StrokeSize,
						X1 = _angleX,
						Y1 = _angleY,
						X2 = _mousePos.X,
						Y2 = _mousePos.Y,
						Stretch = Stretch.Fill,
						StrokeStartLineCap = PenLineCap.Round,
						StrokeEndLineCap = PenLineCap.Round
					};
					// The line uses Stretch.Fill, so its box is placed at the smaller X and Y of
					// its two ends and the drawn segment still spans them.
					InkCanvas.SetLeft(tAngle, CalculateLeftProperty(_angleX, _mousePos.X));
					InkCanvas.SetTop(tAngle, CalculateTopProperty(_angleY, _mousePos.Y));
					tAngle.MouseLeftButtonUp += DrawingArea_MouseUp;
					// True whenever the canvas has at least one child.
					if (DrawingArea.Children.Count - 1 >= 0)
					{
						// Removes every child from _index on, which drops the previous second-arm
						// preview along with any arc and label that AddAngle added after it.
						DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
					}
					AngleHelper a = new AngleHelper();
					DrawingArea.Children.Add(tAngle);
					var len1 = a.LineLength(_tempAngle);
					var len2 = a.LineLength(tAngle);

					_tempAngleTwo = tAngle;
					if (_tempAngle != null)
					{
						// Both arms must reach 30 units; otherwise _angleCleanUp marks them for
						// removal on the next release.
						if (len1>=CalcMinLength()&&len2>=CalcMinLength())
						{
							AddAngle(_tempAngle, tAngle, new Point(_angleX, _angleY));
							_angleCleanUp = false;
						}
						else
						{
							_angleCleanUp = true;	
						}
					}
				}
			}
		}

		/// <summary>
		/// Resizes a text box as its text changes: fewer than 10 characters gives width 100, 11 to
		/// 29 gives 10 per character (20 characters gives 200), and 30 or more gives 300. A length
		/// of exactly 10 matches no branch and keeps the current width. From two lines up, the
		/// height is 25 per line, so 3 lines gives 75.
		/// </summary>
		static void TextInput(object sender, TextChangedEventArgs e)
		{
			var t = e.Source as TextBox;
			if (t != null)
			{
				if (t.Text.Length<10)
				{
					t.Width = 100;
				}
				else if (t.Text.Length>10&&t.Text.Length<30)
				{
					t.Width = t.Text.Length * 10;
				}
				else if(t.Text.Length>=30)
				{
					t.Width = 300;
				}
				if (t.LineCount>=2)
				{
					t.Height = t.LineCount * 25;
				}
			}
		}

		/// <summary>
		/// In Delete mode, anything that gets selected is removed at once: all selected strokes,
		/// and the selected children other than Line and RichTextBox. InteractionCaptured is then
		/// recalculated from the new selection.
		/// </summary>
		void MyInkCanvas_SelectionChanged(object sender, EventArgs e)
		{
			if(_tool==Tool.Delete)
			{
				ReadOnlyCollection<UIElement> elements = DrawingArea.GetSelectedElements();
				StrokeCollection strokes = DrawingArea.GetSelectedStrokes();
				for (int i=0; i<elements.Count;i++)
				{
					var l = elements[i] as Line;
					var t = elements[i] as RichTextBox;
					if (l == null&&t==null)
					{
						DrawingArea.Children.Remove(elements[i]);
					}
					
				}


				for(int i = 0; i < strokes.Count; i++)
				{
					DrawingArea.Strokes.Remove(strokes[i]);
				}
			}
            InteractionCaptured = false;

			ReadOnlyCollection<UIElement> selectedElements = DrawingArea.GetSelectedElements();
		    // Compares the exact type, so only a plain TextBox counts, and only when it is the
		    // sole selected element.
		    if(selectedElements.Count==1&&selectedElements[0].GetType()==typeof(TextBox))
            {
                InteractionCaptured = true;
            }
		}

		static void MyInkCanvas_SelectionMovingOrResizing(object sender, InkCanvasSelectionEditingEventArgs e)
		{
		}

		static void Strokes_StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Pressing Shift during Finish redraws the second arm snapped horizontal or vertical
		/// through SnapPosition and enters Snap. Delete, with the canvas itself focused, removes
		/// the selected children that are on the canvas, leaving RichTextBox angle labels in place.
		/// </summary>
		void DrawingArea_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
			{
				if (_anglePhase == Angle.Phase.Finish)
				{
					_anglePhase = Angle.Phase.Snap;
					_angleFinish = true;
					Line tAngle = new Line()
					{
						Stroke = InkHelper.StrokeBrush,
						StrokeThickness = InkHelper.StrokeSize,
						X1 = _angleX,
						Y1 = _angleY,
						X2 = SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).X,
						Y2 = SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).Y,
						Stretch = Stretch.Fill,
						StrokeStartLineCap = PenLineCap.Round,
						StrokeEndLineCap = PenLineCap.Round
					};
					InkCanvas.SetLeft(tAngle, CalculateLeftProperty(_angleX, SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).X));
					InkCanvas.SetTop(tAngle, CalculateTopProperty(_angleY, SnapPosition(_tempAngle, _mousePos.X, _mousePos.Y).Y));
					tAngle.MouseLeftButtonUp += DrawingArea_MouseUp;
					if (DrawingArea.Children.Count - 1 >= 0)
					{
						DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
					}
					DrawingArea.Children.Add(tAngle);
					AngleHelper a = new AngleHelper();
					var len1 = a.LineLength(_tempAngle);
					var len2 = a.LineLength(tAngle);

					_tempAngleTwo = tAngle;
					if (_tempAngle != null)
					{
						if (len1 >= CalcMinLength() && len2 >= CalcMinLength())
						{
							AddAngle(_tempAngle, tAngle, new Point(_angleX, _angleY));

							_angleCleanUp = false;
						}
						else
						{
							_angleCleanUp = true;
						}
					}

				}
			}
			// Requiring the canvas to have focus means Delete typed inside a text box edits the
			// text instead of removing shapes.
			if(e.Key==Key.Delete&&DrawingArea.IsFocused)
			{
				// Both arrays are copies, so removing children inside the loops does not change
				// what is being iterated.
				UIElement[] selectedShapes = new UIElement[DrawingArea.GetSelectedElements().Count];
				DrawingArea.GetSelectedElements().CopyTo(selectedShapes, 0);
				UIElement[] allShapes = new UIElement[DrawingArea.Children.Count];
				DrawingArea.Children.CopyTo(allShapes, 0);
				
				if (selectedShapes.Length > 0)
				{
					for (int i = 0; i < selectedShapes.Length; i++)
					{
						for (int j = 0; j < allShapes.Length; j++)
						{
							if (selectedShapes[i].Equals(allShapes[j]))
							{
								var tLine = selectedShapes[i] as Line;
								var tText = selectedShapes[i] as RichTextBox;
								if (tLine != null)
								{
									DrawingArea.Children.Remove(tLine);
								}
								else if (tText == null)
								{
									DrawingArea.Children.Remove(selectedShapes[i]);
								}
								// Lowers _index once per removed child but never below zero.
								if (_index>0)
								{
									_index--;
								}
							}
						}
					}
				}
			}
		}



		/// <summary>
		/// Starts a gesture for the current tool. _index is taken first, before any tool adds
		/// elements, so later previews go after everything already on the canvas.
		/// </summary>
		void DrawingArea_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_index = DrawingArea.Children.Count;
			// This handler runs on a left press; if the right button is held as well, the press is
			// ignored.
			if (e.RightButton != MouseButtonState.Pressed)
			{
				oldX = e.GetPosition(DrawingArea).X;
				oldY = e.GetPosition(DrawingArea).Y;
				_shouldPaint = true;
				_elementToDrag = null;

				if (_index < 0)
				{
					_index = 0;
				}
				if (_tool == Tool.Sway)
				{
					// AddSway centres the new circle on the press point.
					AddSway(e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y);
					mouseDownPos = e.GetPosition((IInputElement)sender);
					originalShapePos = mouseDownPos;
				}

				if (_tool == Tool.Text)
				{
					// Pressing inside an existing visible TextBox leaves it to be edited instead
					// of placing a new one.
					if (!InTextBound(e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y))
					{
						AddText("Text...", e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y);
						mouseDownPos = e.GetPosition((IInputElement)sender);
						originalShapePos = mouseDownPos;
					}
				}
				// Picks the element under the pointer and, separately, the first stroke whose
				// bounds contain the press. Both can be picked at once, and then originalShapePos
				// ends up holding the stroke's origin.
				if (_tool == Tool.Move)
				{
					_elementToDrag = e.Source as FrameworkElement;
					// A press on bare canvas reports the canvas itself as the source, and the
					// canvas is never dragged.
					if (ReferenceEquals(_elementToDrag, DrawingArea))
					{
						_elementToDrag = null;
					}
					var strokes = DrawingArea.Strokes;
					_strokeToDrag = FindSelectedStroke(strokes, oldX, oldY);
					if (_elementToDrag != null)
					{
						// The drag starts from the element's Left/Top; NaN, meaning the property
						// was never set, is treated as 0.
						oldX = (double)_elementToDrag.GetValue(InkCanvas.LeftProperty);
						oldY = (double)_elementToDrag.GetValue(InkCanvas.TopProperty);
						
						if (Double.IsNaN(oldX))
						{
							oldX = 0;
						}
						if (Double.IsNaN(oldY))
						{
							oldY = 0;
						}
						originalShapePos = new Point(oldX, oldY);

						mouseDownPos = e.GetPosition((IInputElement)sender);
						// Passing null strokes selects only this element, so the selection adorner
						// follows it.
						DrawingArea.Select(null, new UIElement[] { _elementToDrag });
					}
					if (_strokeToDrag != null)
					{
						// The stroke's origin is its smallest stylus X and Y; MouseMove moves the
						// stroke bounds so they start at this origin plus the pointer offset.
						oldX = FindMinXStylusPoint(_strokeToDrag);
						oldY = FindMinYStylusPoint(_strokeToDrag);
						if (Double.IsNaN(oldX))
						{
							oldX = 0;
						}
						if (Double.IsNaN(oldY))
						{
							oldY = 0;
						}
						originalShapePos = new Point(oldX, oldY);

						mouseDownPos = e.GetPosition((IInputElement)sender);
						var strokeCollection = new StrokeCollection { _strokeToDrag };
						DrawingArea.Select(strokeCollection);
					}
				}
				// Decides between starting a rubber-band selection and dragging the existing
				// selection. A press outside the selection bounds, the selected elements and the
				// selected strokes (each with a 15-unit margin) starts a rubber band; a press
				// inside hands the drag to WPF's Select mode.
				if (_tool == Tool.MarchingAnts)
				{
					// set up for dragging a shape around
					var selection = DrawingArea.GetSelectedElements().Count;
					//The InkCanvas's EditingMode must be set to None or Select
					//to move elements
					if (InLineAdorner(GetLines(), oldX, oldY))
					{
						// Don't override when in the original Adorner since it overwrites the drag made
						_elementToDrag = null;
						_doSelect = false;
						DrawingArea.EditingMode = InkCanvasEditingMode.None;
					}
					else
					{
						var rect1 = RectInBound(DrawingArea.GetSelectionBounds(), oldX, oldY);
						var rect2 = RectInBound(DrawingArea.GetSelectedElements(), oldX, oldY);
						var rect3 = RectInBound(DrawingArea.GetSelectedStrokes(), oldX, oldY);

						if (!rect1 && !rect2 && !rect3)
						{
							_startDrag = e.GetPosition(DrawingArea);
							// Raises antsRect above the current children so the band is drawn over
							// the shapes.
							Panel.SetZIndex(drawControl.antsRect, DrawingArea.Children.Count);
							if (!DrawingArea.IsMouseCaptured)
							{
								// Capturing the mouse keeps move events coming when the pointer
								// leaves the canvas, and MouseMove uses the capture to tell a
								// rubber band from a drag.
								DrawingArea.CaptureMouse();
							}
							DrawingArea.Select(new UIElement[] { });
							_doSelect = true;
						}
						else
						{
							// A single selected element other than a RichTextBox is also set up
							// for the manual drag done in MouseMove.
							if (DrawingArea.GetSelectedElements().Count == 1)
							{
								_elementToDrag = DrawingArea.GetSelectedElements()[0] as FrameworkElement;
								if (_elementToDrag != null&&_elementToDrag.GetType()!=typeof(RichTextBox))
								{
									oldX = (double)_elementToDrag.GetValue(InkCanvas.LeftProperty);
									oldY = (double)_elementToDrag.GetValue(InkCanvas.TopProperty);

									if (Double.IsNaN(oldX))
									{
										oldX = 0;
									}
									if (Double.IsNaN(oldY))
									{
										oldY = 0;
									}
									originalShapePos = new Point(oldX, oldY);

									mouseDownPos = e.GetPosition((IInputElement)sender);
									DrawingArea.Select(null, new UIElement[] { _elementToDrag });
									_backToAnts = true;
								}
							}
							// Switching to Select lets WPF's selection adorner handle the press;
							// _backToAnts makes sure MarchingAnts comes back.
							setTool(Tool.Select);

							_backToAnts = true;
							_doSelect = false;
						}
					}
				}

				// Within this same press, the Select set above is turned straight back into
				// MarchingAnts because _backToAnts is true; both tools leave the canvas in Select
				// editing mode.
				if (_tool == Tool.Select)
				{
					if (_backToAnts)
					{
						setTool(Tool.MarchingAnts);
					}
				}
				// Erases what lies under the press: strokes whose bounds contain it, and children
				// passed to the Delete* helpers so that all parts of an angle or sway go together.
				if (_tool == Tool.Delete)
                {
					var children = DrawingArea.Children;
					var strokes = DrawingArea.Strokes;
					for (int i = 0; i < strokes.Count; i++)
					{
						if (InBound(strokes[i],oldX,oldY))
						{
							DrawingArea.Strokes.Remove(strokes[i]);
						}
					}
					for(int i=0;i<children.Count;i++)
					{
						if (InBound(children[i],oldX,oldY))
						{
							var tLine = children[i] as Line;
							var tPath = children[i] as Path;
							var tText = children[i] as RichTextBox;
							var tEllipse = children[i] as Ellipse;
							if (tLine!=null)
							{
								DeleteAngleLine(tLine);
							}
							if (tPath != null)
                            {
								DeleteAngleArc(tPath);
								DeleteSwayPath(tPath);
                            }
							if (tText!=null)
							{
								DeleteAngleText(tText);
							}
							if (tEllipse != null)
							{
								DeleteSwayEllipse(tEllipse);
							}
							// Any other kind of child is removed on its own.
							if (tLine==null&&tPath==null&&tText==null&&tEllipse==null)
							{
								DrawingArea.Children.Remove(children[i]);
							}
						}
					}
				}
				if (_tool == Tool.Angle)
				{
					// A press in phase None arms the release that starts ClickOne; a press in
					// DragClickFinish changes nothing.
					switch (_anglePhase)
					{
						case Angle.Phase.None:
							_toAngleNone = true;
							break;
						case Angle.Phase.DragClickFinish:
							break;
					}
				}
			}
		}


		/// <summary>
		/// Does two separate jobs. While the left button drags (_shouldPaint), the current tool's
		/// preview or move is updated. When no button is held, the Angle tool's rubber-band arm
		/// follows the pointer for click-click drawing. _mousePos is stored first for the Shift
		/// handlers.
		/// </summary>
		void DrawingArea_MouseMove(object sender, MouseEventArgs e)
		{
			_mousePos = e.GetPosition(DrawingArea);
			if (e.RightButton != MouseButtonState.Pressed)
			{
				if (_shouldPaint)
				{
					var x = e.GetPosition(DrawingArea).X;
					var y = e.GetPosition(DrawingArea).Y;

					// originalShapePos equals mouseDownPos for this tool, so the offsets cancel.
					// With the 100-wide lines and 70-high circle, a pointer at (400,300) puts the
					// lines at Left 350, Top 335 and the circle at Left 365, Top 270, centred
					// horizontally on the pointer.
					if (_tool == Tool.Sway)
					{
						if (_tempSway != null)
						{
							var point = e.GetPosition((IInputElement)sender);
							var tLines = point.X - _tempSway.Lines.Width / 2;
							var point2 = e.GetPosition((IInputElement)sender);
							var translate = new Point(tLines, point2.Y + _tempSway.Circle.Height / 2);
							var x2 = translate.X - mouseDownPos.X;
							var y2 = translate.Y - mouseDownPos.Y;
							if (_tempSway.Lines != null)
							{
								_tempSway.Lines.SetValue(InkCanvas.LeftProperty, (originalShapePos.X + x2));
								_tempSway.Lines.SetValue(InkCanvas.TopProperty, (originalShapePos.Y + y2));
							}
							if (_tempSway.Circle != null)
							{
								_tempSway.Circle.SetValue(InkCanvas.LeftProperty, (originalShapePos.X + x2 + 15));
								_tempSway.Circle.SetValue(InkCanvas.TopProperty, (originalShapePos.Y + y2 - 65));
							}
						}
					}
					// Drags the text box placed on this press; as with Sway the offsets cancel, so
					// its top-left corner follows the pointer.
					if (_tool == Tool.Text)
					{
						InkHelper.EditingMode = InkCanvasEditingMode.None;
						DrawingArea.EditingMode = InkCanvasEditingMode.None;
						if (_tempText != null)
						{
							var point = e.GetPosition((IInputElement)sender);
							var x2 = point.X;
							var point2 = e.GetPosition((IInputElement)sender);
							var translate = new Point(x2, point2.Y);
							var x3 = translate.X - mouseDownPos.X;
							var y2 = translate.Y - mouseDownPos.Y;
							_tempText.SetValue(InkCanvas.LeftProperty, (originalShapePos.X + x3));
							_tempText.SetValue(InkCanvas.TopProperty, (originalShapePos.Y + y2));
						}
					}
					// Width and height are the drag distances and the corner is the smaller X and
					// Y: a press at (100,50) dragged to (40,90) gives a 60×40 ellipse at (40,50).
					if (_tool == Tool.Ellipse)
					{
						var newE = new Ellipse
						{
							Width = Math.Abs(oldX - x),
							Height = Math.Abs(oldY - y),
						    Stroke = InkHelper.StrokeBrush,
							StrokeThickness = InkHelper.StrokeSize
						};
						newE.MouseLeftButtonUp += DrawingArea_MouseUp;
						newE.SetValue(InkCanvas.TopProperty, CalculateTopProperty(y, oldY));
						newE.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(x, oldX));
						if (DrawingArea.Children.Count - 1 >= 0)
						{
							DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
						}
						DrawingArea.Children.Add(newE);
						// Called on every preview so the canvas keeps InkHelper's editing mode and
						// current colour and size.
						UpdateInkCanvas();

					}
					// The diameter is the diagonal of a box twice the drag distances, so the
					// radius equals the drag length and the circle is centred on the press. A
					// press at (100,100) dragged to (130,140) gives dx 60, dy 80, diameter 100,
					// and the top-left corner at (50,50).
					if (_tool == Tool.Circle)
					{
						var xDiff = 2 * Math.Abs(oldX - x);
						var yDiff = 2 * Math.Abs(oldY - y);
						var pythagXYSq = (xDiff * xDiff) + (yDiff * yDiff);
						var pythagXY = Math.Sqrt(pythagXYSq);
						var newCircle = new Ellipse
						{
							Width = pythagXY,
							Height = pythagXY,
						    Stroke = InkHelper.StrokeBrush,
							StrokeThickness = InkHelper.StrokeSize
						};
						// Update the top left point, in relative terms
						newCircle.MouseLeftButtonUp += DrawingArea_MouseUp;
						// The second argument is always the smaller one here, so Top is always
						// oldY minus the radius.
						newCircle.SetValue(InkCanvas.TopProperty, CalculateTopProperty(y + pythagXY / 2, oldY - pythagXY / 2));
						newCircle.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(x + pythagXY / 2, oldX - pythagXY / 2));
						if (DrawingArea.Children.Count - 1 >= 0)
						{
							DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
						}
						DrawingArea.Children.Add(newCircle);
						UpdateInkCanvas();

					}
					if (_tool == Tool.Rectangle)
					{
						var newRect = new Rectangle
						{
							Width = Math.Abs(oldX - x),
							Height = Math.Abs(oldY - y),
						    Stroke = InkHelper.StrokeBrush,
							StrokeThickness = InkHelper.StrokeSize,
							RadiusX = 5,
							RadiusY = 5
						};
						// Update the top left point, in relative terms
						newRect.MouseLeftButtonUp += DrawingArea_MouseUp;
						newRect.SetValue(InkCanvas.TopProperty, CalculateTopProperty(y, oldY));
						newRect.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(x, oldX));
						if (DrawingArea.Children.Count - 1 >= 0)
						{
							DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
						}
						DrawingArea.Children.Add(newRect);
						UpdateInkCanvas();

					}
					// The side equals the plain drag length, not doubled, and the square is
					// centred on the press: a press at (100,100) dragged to (130,140) gives side
					// 50 at (75,75).
					if (_tool == Tool.Square)
					{
						var xDiff = Math.Abs(oldX - x);
						var yDiff = Math.Abs(oldY - y);
						var pythagXYSq = (xDiff * xDiff) + (yDiff * yDiff);
						var pythagXY = Math.Sqrt(pythagXYSq);
						var newSquare = new Rectangle
						{
							Width = pythagXY,
							Height = pythagXY,
						    Stroke = InkHelper.StrokeBrush,
							StrokeThickness = InkHelper.StrokeSize,
							RadiusX = 5,
							RadiusY = 5
						};
						newSquare.MouseLeftButtonUp += DrawingArea_MouseUp;
						newSquare.SetValue(InkCanvas.TopProperty, CalculateTopProperty(y + pythagXY / 2, oldY - pythagXY / 2));
						newSquare.SetValue(InkCanvas.LeftProperty, CalculateLeftProperty(x + pythagXY / 2, oldX - pythagXY / 2));
						if (DrawingArea.Children.Count - 1 >= 0)
						{
							DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
						}
						DrawingArea.Children.Add(newSquare);
						UpdateInkCanvas();

					}
					// Draws a straight line from the press to the pointer; Stretch.Fill plus
					// Left/Top at the smaller coordinates draws the segment where its end points
					// lie.
					if (_tool == Tool.Line)
					{
						var tempLine = new Line();
						tempLine.Stroke = InkHelper.StrokeBrush;
						tempLine.StrokeThickness = InkHelper.StrokeSize;
						tempLine.X1 = oldX;
						tempLine.X2 = x;
						tempLine.Y1 = oldY;
						tempLine.Y2 = y;
						tempLine.Stretch = Stretch.Fill;
						tempLine.StrokeStartLineCap = PenLineCap.Round;
						tempLine.StrokeEndLineCap = PenLineCap.Round;

						InkCanvas.SetLeft(tempLine, CalculateLeftProperty(oldX, x));
						InkCanvas.SetTop(tempLine, CalculateTopProperty(oldY, y));


						tempLine.MouseLeftButtonUp += DrawingArea_MouseUp;
						if (DrawingArea.Children.Count - 1 >= 0)
						{
							DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
						}
						DrawingArea.Children.Add(tempLine);
						UpdateInkCanvas();

					}


					// The new position is the original corner plus the pointer's offset from the
					// press: corner (50,80) with the pointer moved by (30,-10) gives Left 80, Top
					// 70.
					if (_tool == Tool.Move)
					{
						var pos = e.GetPosition((IInputElement)sender);
						double dX = pos.X - mouseDownPos.X;
						double dY = pos.Y - mouseDownPos.Y;

						if (_elementToDrag != null)
						{
							_elementToDrag.SetValue(InkCanvas.LeftProperty, (originalShapePos.X + dX));
							_elementToDrag.SetValue(InkCanvas.TopProperty, (originalShapePos.Y + dY));
						}

						if (_strokeToDrag != null)
						{
							Rect bounds = _strokeToDrag.GetBounds();

							var rect = new Rect(originalShapePos.X + dX, originalShapePos.Y + dY, bounds.Width, bounds.Height);
							// Source and target rectangles have the same size, so the matrix is a
							// pure translation of the stroke.
							var matrix = GetTransformFromRectToRect(bounds, rect);
							
							// False leaves the stylus tip shape untransformed, so only the points
							// move.
							_strokeToDrag.Transform(matrix, false);
						}
					}

					if (_tool == Tool.MarchingAnts)
					{
						// A captured mouse means a rubber band is being dragged; otherwise WPF is
						// moving the selection.
						if (DrawingArea.IsMouseCaptured)
						{
							// Shrink/expand the rectangle based on the movement of the mouse.
							var point = e.GetPosition(DrawingArea);
							// The band's corner is the smaller X and Y of the anchor and the
							// pointer, so dragging in any direction gives a positive size.
							var x2 = _startDrag.X < point.X ? _startDrag.X : point.X;
							var y2 = _startDrag.Y < point.Y ? _startDrag.Y : point.Y;

							// Display the adorner.
							if (drawControl.antsRect.Visibility != Visibility.Visible)
							{
								drawControl.antsRect.Visibility = Visibility.Visible;
							}

							drawControl.antsRect.RenderTransform = new TranslateTransform(x2, y2);
							drawControl.antsRect.Width = Math.Abs(e.GetPosition(DrawingArea).X - _startDrag.X);
							drawControl.antsRect.Height = Math.Abs(e.GetPosition(DrawingArea).Y - _startDrag.Y);

							drawControl.antsRect.SetValue(InkCanvas.TopProperty, y2);
							drawControl.antsRect.SetValue(InkCanvas.LeftProperty, x2);
							_doSelect = true;
						}
						else
						{
							// Without capture, the ants rectangle follows the live selection
							// bounds so it stays over the selection while it moves.
							var selectionBounds = DrawingArea.GetSelectionBounds();
							if (!selectionBounds.IsEmpty)
							{
								drawControl.antsRect.Width = selectionBounds.Width;
								drawControl.antsRect.Height = selectionBounds.Height;
								drawControl.antsRect.SetValue(InkCanvas.TopProperty, selectionBounds.Y);
								drawControl.antsRect.SetValue(InkCanvas.LeftProperty, selectionBounds.X);
							}
							_doSelect = false;
							if (DrawingArea.GetSelectedElements().Count == 1)
							{
								// A lone element other than a Path or TextBox is dragged by hand
								// only while the pointer stays inside the selection bounds shrunk
								// by 5 on each side. Otherwise the tool drops to Select without
								// setTool, and the next mouse-up restores MarchingAnts through
								// _backToAnts.
								if (_elementToDrag != null && RectInExactBound(DrawingArea.GetSelectionBounds(), x, y) && _elementToDrag.GetType() != typeof(Path) && _elementToDrag.GetType() != typeof(TextBox))
								{
									var pos = e.GetPosition((IInputElement)sender);
									var dX = pos.X - mouseDownPos.X;
									var dY = pos.Y - mouseDownPos.Y;

									if (_elementToDrag != null)
									{
										_elementToDrag.SetValue(InkCanvas.LeftProperty, (originalShapePos.X + dX));
										_elementToDrag.SetValue(InkCanvas.TopProperty, (originalShapePos.Y + dY));
									}
								}
								else
								{
									_tool = Tool.Select;
									_backToAnts = true;
								}
							}
						}
					}


					// Works like the Delete press but at the current pointer, so a drag erases
					// everything it passes over.
					if (_tool==Tool.Delete)
                    {
						var children = DrawingArea.Children;
						var strokes = DrawingArea.Strokes;
						for (int i = 0; i < strokes.Count; i++)
						{
							if (InBound(strokes[i],x,y))
							{
								DrawingArea.Strokes.Remove(strokes[i]);
							}
						}
						for(int i=0;i<children.Count;i++)
						{
							if (InBound(children[i],x,y))
							{
								var tLine = children[i] as Line;
								var tPath = children[i] as Path;
								var tText = children[i] as RichTextBox;
								var tEllipse = children[i] as Ellipse;
								if (tLine!=null)
								{
									DeleteAngleLine(tLine);
								}
								if (tPath!=null)
								{
									DeleteAngleArc(tPath);
									DeleteSwayPath(tPath);
								}
								if (tText!=null)
								{
									DeleteAngleText(tText);
								}
								if (tEllipse!=null)
								{
									DeleteSwayEllipse(tEllipse);
								}
								if (tLine==null&&tPath==null&&tText==null&&tEllipse==null)
								{
									DrawingArea.Children.Remove(children[i]);
								}
							}
						}
					}


					if (_tool==Tool.Angle)
					{
						// Dragging draws the first arm from the press to the pointer and enters
						// DragClick, with the vertex following the pointer. The step is skipped in
						// Finish so the second arm drawn by the no-button branch is not replaced.
						if (_anglePhase != Angle.Phase.Finish)
						{


							var line = new Line();
							line.Stroke = InkHelper.StrokeBrush;
							line.StrokeThickness = InkHelper.StrokeSize;
							line.X1 = oldX;
							line.Y1 = oldY;
							line.X2 = e.GetPosition(DrawingArea).X;
							line.Y2 = e.GetPosition(DrawingArea).Y;
							line.Stretch = Stretch.Fill;
							line.StrokeStartLineCap = PenLineCap.Round;
							line.StrokeEndLineCap = PenLineCap.Round;
							InkCanvas.SetLeft(line, CalculateLeftProperty(oldX, e.GetPosition(DrawingArea).X));
							InkCanvas.SetTop(line, CalculateTopProperty(oldY, e.GetPosition(DrawingArea).Y));
							line.MouseLeftButtonUp += DrawingArea_MouseUp;
							if (DrawingArea.Children.Count - 1 >= 0)
							{
								DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
							}
							DrawingArea.Children.Add(line);
							_anglePhase = Angle.Phase.DragClick;
							_tempAngle = line;
							_angleX = e.GetPosition(DrawingArea).X;
							_angleY = e.GetPosition(DrawingArea).Y;
							_tempAngleTwo = line;
							UpdateInkCanvas();
						}
					}

				}
			}
			// With no button held, the Angle tool's click-click flow is driven by pointer movement
			// alone.
			if (e.RightButton != MouseButtonState.Pressed && e.LeftButton != MouseButtonState.Pressed)
			{
				if (_tool == Tool.Angle)
				{
					switch (_anglePhase)
					{
						case Angle.Phase.None:

								break;
						// After the first click, a preview arm runs from the click point to the
						// pointer; _phaseUp lets the next release fix it and move to Finish.
						case Angle.Phase.ClickOne:
							
								var tempLine = new Line();
								tempLine.Stroke = InkHelper.StrokeBrush;
								tempLine.StrokeThickness = InkHelper.StrokeSize;
								tempLine.X1 = oldX;
								tempLine.Y1 = oldY;
								tempLine.X2 = e.GetPosition(DrawingArea).X;
								tempLine.Y2 = e.GetPosition(DrawingArea).Y;
								tempLine.Stretch = Stretch.Fill;
								tempLine.StrokeStartLineCap = PenLineCap.Round;
								tempLine.StrokeEndLineCap = PenLineCap.Round;
								InkCanvas.SetLeft(tempLine, CalculateLeftProperty(oldX, e.GetPosition(DrawingArea).X));
								InkCanvas.SetTop(tempLine, CalculateTopProperty(oldY, e.GetPosition(DrawingArea).Y));
								tempLine.MouseLeftButtonUp += DrawingArea_MouseUp;
								if (DrawingArea.Children.Count - 1 >= 0)
								{
									DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
								}
								DrawingArea.Children.Add(tempLine);
								_phaseUp = true;
								_tempAngle = tempLine;
								_angleX = e.GetPosition(DrawingArea).X;
								_angleY = e.GetPosition(DrawingArea).Y;

						break;
						// The second arm runs from the vertex to the pointer and is measured on
						// every move; AddAngle is called whenever both arms are at least 30 long.
						case Angle.Phase.Finish:

							_angleFinish = true;
							Line line = new Line()
							{
								Stroke = InkHelper.StrokeBrush,
								StrokeThickness = InkHelper.StrokeSize,
								X1 = _angleX,
								Y1 = _angleY,
								X2 = e.GetPosition(DrawingArea).X,
								Y2 = e.GetPosition(DrawingArea).Y,
								Stretch = Stretch.Fill,
								StrokeStartLineCap = PenLineCap.Round,
								StrokeEndLineCap = PenLineCap.Round
							};
							InkCanvas.SetLeft(line, CalculateLeftProperty(_angleX, e.GetPosition(DrawingArea).X));
							InkCanvas.SetTop(line, CalculateTopProperty(_angleY, e.GetPosition(DrawingArea).Y));
							line.MouseLeftButtonUp += DrawingArea_MouseUp;
							if (DrawingArea.Children.Count - 1 >= 0)
							{
								DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
							}
							AngleHelper a = new AngleHelper();
							DrawingArea.Children.Add(line);
							var len1 = a.LineLength(_tempAngle);
							var len2 = a.LineLength(line);
							
							_tempAngleTwo = line;
							if (_tempAngle != null&&line!=null)
							{
								if (len1 >= CalcMinLength() && len2 >= CalcMinLength())
								{
									AddAngle(_tempAngle, line, new Point(_angleX, _angleY));
									_angleCleanUp = false;
								}
								else
								{
									_angleCleanUp = true;
								}
							}
			
							break;
						// Same as Finish, except the arm's far end is snapped horizontal or
						// vertical relative to the vertex.
						case Angle.Phase.Snap:
							_angleFinish = true;
							Line line2 = new Line()
							{
								Stroke = InkHelper.StrokeBrush,
								StrokeThickness = InkHelper.StrokeSize,
								X1 = _angleX,
								Y1 = _angleY,
								X2 = SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).X,
								Y2 = SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).Y,
								Stretch = Stretch.Fill,
								StrokeStartLineCap = PenLineCap.Round,
								StrokeEndLineCap = PenLineCap.Round
							};
							InkCanvas.SetLeft(line2, CalculateLeftProperty(_angleX, SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).X));
							InkCanvas.SetTop(line2, CalculateTopProperty(_angleY, SnapPosition(_tempAngle, e.GetPosition(DrawingArea).X, e.GetPosition(DrawingArea).Y).Y));
							line2.MouseLeftButtonUp += DrawingArea_MouseUp;
							if (DrawingArea.Children.Count - 1 >= 0)
							{
								DrawingArea.Children.RemoveRange(_index, DrawingArea.Children.Count);
							}
							DrawingArea.Children.Add(line2);
							AngleHelper b = new AngleHelper();
							var len11 = b.LineLength(_tempAngle);
							var len22 = b.LineLength(line2);

							_tempAngleTwo = line2;
							if (_tempAngle != null && line2 != null)
							{
								if (len11 >= CalcMinLength() && len22 >= CalcMinLength())
								{
									AddAngle(_tempAngle, line2, new Point(_angleX, _angleY));
									_angleCleanUp = false;
								}
								else
								{
									_angleCleanUp = true;
								}
							}
							break;
					}
				}
			}

		}

		/// <summary>
		/// Ends a gesture: clears _shouldPaint, commits selections, sends the one-shot Sway and
		/// Text tools back to MarchingAnts with the new item selected, and advances the Angle
		/// phase.
		/// </summary>
		void DrawingArea_MouseUp(object sender, MouseButtonEventArgs e)
		{
            if (e.ChangedButton != MouseButton.Right)
			{
				if (_backToAnts)
				{
					if (_tool == Tool.Select)
					{
						setTool(Tool.MarchingAnts);
					}
				}
				_shouldPaint = false;
				if (_index < 0)
				{
					_index = 0;
				}
				// Reselects what was dragged, and calls setTool(Move) again to reapply Move's
				// editing mode.
				if (_tool == Tool.Move)
				{
					if (_elementToDrag != null)
					{
						DrawingArea.Select(null, new UIElement[] { _elementToDrag });
					}
					if (_strokeToDrag != null)
					{
						var strokeCollection = new StrokeCollection { _strokeToDrag };
						DrawingArea.Select(strokeCollection);
					}
					setTool(Tool.Move);
				}
				if (_tool == Tool.Sway)
				{
					setTool(Tool.MarchingAnts);
				    // setTool never raises ToolChangedEvent, so the switch to MarchingAnts is
				    // reported here.
				    InvokeToolChangedEvent(Tool.MarchingAnts);
					if (_tempSway != null)
					{
						DrawingArea.Select(_tempSway.UIElements());
					}
					_tempSway = null;

				}
				// Commits a rubber band: children and strokes whose bounds intersect antsRect are
				// selected, and SelectShapes adds the remaining parts of any angle or sway that
				// was touched.
				if (_tool == Tool.MarchingAnts && _doSelect)
                {
					if (DrawingArea.IsMouseCaptured)
                    {
						// Release the mouse capture and stop tracking it.
						DrawingArea.ReleaseMouseCapture();
					}
					var children = DrawingArea.Children;
					var strokes = DrawingArea.Strokes;
					UIElement[] selectedShapes = { };
					var selectedStrokes = new StrokeCollection();
					
					for (int i = 0; i < children.Count; i++)
					{
						if (InBound(drawControl.antsRect, children[i]))
						{
							selectedShapes = AddShapeToArray(selectedShapes, children[i]);
						}
					}
					for (int i = 0; i < strokes.Count; i++)
                    {
						if (InBound(drawControl.antsRect,strokes[i]))
						{
							selectedStrokes.Add(strokes[i]);
						}
					}
					
					DrawingArea.Select(selectedStrokes,SelectShapes(selectedShapes));
					drawControl.antsRect.Visibility = Visibility.Collapsed;
				}

				// Focusing the new box and selecting its placeholder text means typing replaces it
				// straight away.
				if (_tool == Tool.Text)
				{
					setTool(Tool.MarchingAnts);
				    InvokeToolChangedEvent(Tool.MarchingAnts);
					if (_tempText != null)
					{
						DrawingArea.Select(new UIElement[] { _tempText });
						_tempText.Focus();
						_tempText.SelectAll();
					}
					_tempText = null;
				}

				// Phase changes on release: None becomes ClickOne if armed; DragClick becomes
				// Finish, or ClickOne if the arm is under 10 long; ClickOne becomes Finish once a
				// preview arm exists; Finish and Snap return to None after any cleanup.
				if (_tool == Tool.Angle)
				{
					// Updating _index here puts the next previews after the arm that was just
					// fixed, so that arm survives the next removal of previews.
					_index = DrawingArea.Children.Count;
					AngleHelper a = new AngleHelper();
					if (_anglePhase == Angle.Phase.None)
					{
						if (_toAngleNone)
						{
							_anglePhase = Angle.Phase.ClickOne;
						}
						_toAngleNone = false;
					}
					else if (_anglePhase == Angle.Phase.DragClick)
					{
						_anglePhase = Angle.Phase.Finish;
						// A drag shorter than 10 units counts as a click and restarts in ClickOne.
						if (a.LineLength(_tempAngle) < 10)
						{
							_anglePhase = Angle.Phase.ClickOne;
							_phaseUp = false;
						}
					}
					else if (_anglePhase == Angle.Phase.ClickOne)
					{
						if (_phaseUp)
						{
							_anglePhase = Angle.Phase.Finish;
						}
						// Cleared so that a release in Finish ends the angle only after MouseMove
						// or a Shift key has drawn a second arm.
						_angleFinish = false;
					}
					else if (_anglePhase == Angle.Phase.Finish)
					{
						if (_angleCleanUp)
						{
							DeleteAngleLine(_tempAngle);
							DeleteAngleLine(_tempAngleTwo);
						}
						if (_angleFinish)
						{

							// _toAngleNone is cleared as well, so a new angle starts only after a
							// fresh press arms it in phase None.
							_anglePhase = Angle.Phase.None;
							_tAngle = null;
							_tempAngle = null;
							_tempAngleTwo = null;
							_toAngleNone = false;
							_angleCleanUp = false;

						}
						
					}
					else if (_anglePhase == Angle.Phase.Snap)
					{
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
						
					}

				}
			}
		}
		/// <summary>
		/// Sets the defaults in InkHelper's static state: ink mode, a red stroke, width 2.5, and a
		/// fill with alpha 0 (fully transparent). The canvas only picks them up when
		/// UpdateInkCanvas runs.
		/// </summary>
		private static void SetupInkCanvas()
		{
			InkHelper.EditingMode = InkCanvasEditingMode.Ink;
			InkHelper.StrokeBrush = new SolidColorBrush(Colors.Red);
			Color c = new Color();
			c.A = 0;

			InkHelper.FillBrush = new SolidColorBrush(c);
			InkHelper.StrokeSize = 2.5;
			InkHelper.ProcessDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\InkSample");
		}

		/// <summary>
		/// Rebuilds the canvas's default ink from InkHelper: the colour comes from StrokeBrush, or
		/// black when it is null, and the size from StrokeSize, or 2.0 when it is zero.
		/// InkHelper.EditingMode is copied to the canvas as well.
		/// </summary>
		public void UpdateInkCanvas()
		{
			_inkAttributes = new DrawingAttributes { Color = InkHelper.StrokeBrush != null ? InkHelper.StrokeBrush.Color : Colors.Black };
			if (InkHelper.StrokeSize != 0)
			{
				_inkAttributes.Height = InkHelper.StrokeSize;
				_inkAttributes.Width = InkHelper.StrokeSize;
			}
			else
			{
				_inkAttributes.Height = 2.0;
				_inkAttributes.Width = 2.0;
			}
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
			DrawingArea.Cursor = c;
		}

		/// <summary>
		/// Every tool change goes through here: ResetTools first, then the viewBox hit testing and
		/// editing mode for the new tool, then UpdateInkCanvas to apply them. No event is raised,
		/// and callers that need ToolChangedEvent invoke it themselves.
		/// </summary>
		private void setTool(Tool t)
		{
			ResetTools();
			_tool = t;
			drawControl.viewBox.IsHitTestVisible = true;
			switch (t)
			{
				// Every Tool value except None has its own case, so only None lands here, which
				// also turns off hit testing on the viewBox.
				default:
					drawControl.viewBox.IsHitTestVisible = false;

					InkHelper.EditingMode = InkCanvasEditingMode.None;

					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Line:

					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Ellipse:

					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Rectangle:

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

				case Tool.Eraser:

					InkHelper.EditingMode = InkCanvasEditingMode.Select;
					DrawingArea.EditingMode = InkCanvasEditingMode.Select;
					break;

				case Tool.Clear:

					// Clear sets no editing mode, so the canvas keeps the mode InkHelper already
					// had.
					ClearAll();
					break;

				case Tool.Delete:

					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Text:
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

				case Tool.Square:
					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Circle:
					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.Move:
					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

				case Tool.MarchingAnts:
					InkHelper.EditingMode = InkCanvasEditingMode.Select;

					DrawingArea.EditingMode = InkCanvasEditingMode.Select;
					break;

				case Tool.Panning:
					InkHelper.EditingMode = InkCanvasEditingMode.None;
					DrawingArea.EditingMode = InkCanvasEditingMode.None;
					break;

			}
			UpdateInkCanvas();
		}

		/// <summary>
		/// Returns the Angle tool to phase None and deletes _tAngle, which is only non-null between
		/// AddAngle and the release that completes the angle.
		/// </summary>
		private void ResetTools()
		{
			_anglePhase = Angle.Phase.None;
			DeleteAngle(_tAngle);
		}
		/// <summary>
		/// Builds the angle annotation for arms l1 and l2 meeting at point: a red label giving the
		/// angle in degrees, placed at AnglePoint, and a shaded wedge whose arc ends are where each
		/// arm crosses a radius-30 circle around the vertex. Nothing is added unless both arms
		/// reach CalcMinLength and both cross that circle. On success the parts are grouped into an
		/// Angle, kept in _tAngle and added to _angles.
		/// </summary>
		private void AddAngle(Line l1, Line l2, Point point)
		{
			FlowDocument document = new FlowDocument() { TextAlignment = TextAlignment.Left };
			TextRange range = new TextRange(document.ContentStart, document.ContentEnd);



			AngleHelper helper = new AngleHelper();
			Angle angle = new Angle(helper.CalculateSmartIntersectionAngle(point, l1, l2));
			range.Text = angle.AngleValue + "°";
			RichTextBox rTB = new RichTextBox(document)
			                      	{
			                      		Background = Brushes.Transparent,
			                      		BorderThickness = new Thickness(0),
			                      		AcceptsReturn = true,
			                      		AcceptsTab = true,
			                      		Width = 50,
			                      		Height = 20,
			                      		FontSize = 14,
			                      		IsHitTestVisible = false,
			                      		Foreground = Brushes.Red
			                      	};


			rTB.IsHitTestVisible = false;

			Point pt = helper.AnglePoint(l1, l2, point);



			// The first crossing point of each arm with the radius-30 circle around the vertex
			// becomes an arc end; an arm with no crossing sets cancelPath.
			IntersectionObject int1 = IntersectionMethods.LineSegmentToCircleIntersection((float)l1.X1, (float)l1.Y1,
			                                                                              (float)l1.X2, (float)l1.Y2,
			                                                                              (float)point.X, (float)point.Y,
			                                                                              30);
			IntersectionObject int2 = IntersectionMethods.LineSegmentToCircleIntersection((float)l2.X1, (float)l2.Y1,
			                                                                              (float)l2.X2, (float)l2.Y2,
			                                                                              (float)point.X, (float)point.Y,
			                                                                              30);

			Point tPoint1 = new Point(0, 0);
			Point tPoint2 = new Point(0, 0);
		    bool cancelPath = false;
			if (int1.points.Count > 0)
			{
				tPoint1 = new Point(int1.points[0].X, int1.points[0].Y);
			}
		    else
		    {
		        cancelPath = true;
		    }


			if (int2.points.Count > 0)
			{
				tPoint2 = new Point(int2.points[0].X, int2.points[0].Y);
			}
		    else
		    {
		        cancelPath = true;
		    }

			// Both arc ends are still (0,0) when the arms miss the circle, but the path is then
			// never added.
			Path path2 = CreateArcPath(tPoint1, tPoint2, point);
			SetProperties(path2);
			rTB.SetValue(InkCanvas.LeftProperty, pt.X);
			rTB.SetValue(InkCanvas.TopProperty, pt.Y);

			if (helper.LineLength(l1) >= CalcMinLength() && helper.LineLength(l2) >= CalcMinLength()&&!cancelPath)
			{
				rTB.IsHitTestVisible = false;
				DrawingArea.Children.Add(rTB);
				if (int2.points.Count > 0)
				{
					DrawingArea.Children.Add(path2);
				}
				angle.Arc = path2;
				angle.Lines = new List<Line> { l1, l2 };
				angle.TextBox = rTB;
				angle.Point = point;
				_tAngle = angle;
				_angles.Add(_tAngle);
			}
		}

		/// <summary>
		/// Builds two closed wedges between the same arc ends, each closed through the vertex: one
		/// arcs clockwise from p2 to p1, the other clockwise from p1 to p2, so they bulge to
		/// opposite sides. AngleHelper.ShortestPath chooses which one is returned.
		/// </summary>
		private static Path CreateArcPath(Point p1, Point p2, Point point)
		{
			var arcSegment = new ArcSegment(p1, new Size(50, 50), 0, false, SweepDirection.Clockwise, true);

			var lineSegment = new LineSegment(point, true);
			var segments = new List<PathSegment> { arcSegment, lineSegment };
			var pathFigure = new PathFigure(p2, segments, true);

			var figures = new List<PathFigure> { pathFigure };
			var pathGeometry = new PathGeometry(figures);
			var path1 = new Path
			            	{
			            		Data = pathGeometry
			            	};
			var c = new Color { A = 50, R = 255, G = 255 };

			path1.Stroke = new SolidColorBrush(c);
			var c2 = new Color { A = 50, R = 255, G = 255 };
			path1.Fill = new SolidColorBrush(c2);
			// With hit testing off, the wedge never becomes the press source for Move and never
			// blocks clicks on the shapes beneath it.
			path1.IsHitTestVisible = false;

			var arcSegment2 = new ArcSegment(p2, new Size(50, 50), 0, false, SweepDirection.Clockwise, true);
			var lineSegment2 = new LineSegment(point, true);
			var segments2 = new List<PathSegment> { arcSegment2, lineSegment2 };
			var pathFigure2 = new PathFigure(p1, segments2, true);
			var figures2 = new List<PathFigure> { pathFigure2 };
			var pathGeometry2 = new PathGeometry(figures2);
			var path12 = new Path
			             	{
			             		Data = pathGeometry2
			             	};
			var c3 = new Color { A = 50, R = 255, G = 255 };

			path12.Stroke = new SolidColorBrush(c3);
			var c4 = new Color { A = 50, R = 255, G = 255 };
			path12.Fill = new SolidColorBrush(c4);
			path12.IsHitTestVisible = false;
			var helper = new AngleHelper();
			return helper.ShortestPath(path1, path12);
		}

		/// <summary>
		/// Places the path at its geometry's render bounds, measured with a zero-width pen, and
		/// sizes it to them; because the box has the geometry's own proportions, Stretch.Uniform
		/// draws it where it was built. Negative values are skipped and leave that property unset.
		/// </summary>
		private static void SetProperties(Path path)
		{
			var g = path.Data;
			var rect = g.GetRenderBounds(new Pen(Brushes.Yellow, 0));
			if (rect.X >= 0)
				path.SetValue(InkCanvas.LeftProperty, rect.X);
			if (rect.Y >= 0)
				path.SetValue(InkCanvas.TopProperty, rect.Y);
			if (rect.Width >= 0)
				path.Width = rect.Width;
			if (rect.Height >= 0)
				path.Height = rect.Height;

			path.Stretch = Stretch.Uniform;
		}

		/// <summary>
		/// Places an editable TextBox at (x,y) sized to a sixth of the canvas width and a ninth of
		/// its height, so a 1200×900 canvas gives 200×100. TextInput resizes it as text is typed.
		/// </summary>
		private void AddText(String s, Double x, Double y)
		{
			FlowDocument document = new FlowDocument();
			document.TextAlignment = TextAlignment.Left;
			TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
			range.Text = s;

			TextBox txt = new TextBox
			              	{
			              		Background = Brushes.Transparent,
			              		BorderThickness = new Thickness(0),
			              		AcceptsReturn = true,
			              		AcceptsTab = false,
			              		AutoWordSelection = true,
			              		Width = DrawingArea.ActualWidth / 6,
			              		Height = DrawingArea.ActualHeight / 9,
			              		FontSize = 18,
			              		IsHitTestVisible = true,
			              		Foreground = Brushes.Red,
			              		Text = s,
			              		TextWrapping = TextWrapping.WrapWithOverflow
			              	};

			txt.SetValue(InkCanvas.LeftProperty, x);
			txt.SetValue(InkCanvas.TopProperty, y);
			txt.TextChanged += TextInput;
			DrawingArea.Children.Add(txt);
			_tempText = txt;

		}
		private void AddSway(Double x, Double y)
		{
			var path4 = new Path
			                {
			                	Stroke = InkHelper.StrokeBrush,
			                	StrokeThickness = InkHelper.StrokeSize,
			                	Fill = InkHelper.FillBrush,
			                	Stretch = Stretch.Fill
			                };
			var bubble = new Ellipse
			             	{
			             		Width = 70,
			             		Height = 70,
			             		Stroke = InkHelper.StrokeBrush,
			             		StrokeThickness = InkHelper.StrokeSize,
			             		Fill = InkHelper.FillBrush
			             	};
			x -= bubble.Width / 2;
			y -= bubble.Height / 2;
			bubble.SetValue(InkCanvas.TopProperty, y);
			bubble.SetValue(InkCanvas.LeftProperty, x);


			var line1 = new LineGeometry
			            	{
			            		StartPoint = new Point(x - 15, y + 70),
			            		EndPoint = new Point(x - 15, y + 270)
			            	};
			var line2 = new LineGeometry
			            	{
			            		StartPoint = new Point(x + 85, y + 70),
			            		EndPoint = new Point(x + 85, y + 270)
			            	};
			var lines = new GeometryGroup();
			lines.Children.Add(line1);
			lines.Children.Add(line2);
			path4.Data = lines;



			// The path box is 100 wide (the distance between the two lines) and 200 high, and its
			// corner is the upper end of the left line.
			path4.Width = Math.Abs(line1.StartPoint.X - line2.EndPoint.X);
			path4.Height = Math.Abs(line1.StartPoint.Y - line2.EndPoint.Y);
			path4.SetValue(InkCanvas.LeftProperty, line1.StartPoint.X);
			path4.SetValue(InkCanvas.TopProperty, line1.StartPoint.Y);
			// Clearing Right and Bottom leaves Left and Top as the only anchors for the path's
			// position.
			path4.SetValue(InkCanvas.RightProperty, double.NaN);
			path4.SetValue(InkCanvas.BottomProperty, double.NaN);


			path4.StrokeEndLineCap = PenLineCap.Round;
			path4.StrokeStartLineCap = PenLineCap.Round;
			path4.Fill = InkHelper.FillBrush;
			DrawingArea.Children.Add(path4);
			DrawingArea.Children.Add(bubble);
			_tempSway = new Sway {Circle = bubble, Lines = path4};
			// Recorded so Delete and rubber-band selection can find the circle and lines as a
			// pair.
			_sways.Add(_tempSway);
		}
		#region Variables
		public Double drawingThickness
		{
			set { InkHelper.StrokeSize = value; }
			get { return InkHelper.StrokeSize; }
		}

		public Color DrawingColor
		{
			get { return InkHelper.StrokeBrush.Color; }
			// Changes the colour of InkHelper's shared StrokeBrush in place rather than replacing
			// the brush.
			set { InkHelper.StrokeBrush.Color = value; }
		}

		public Tool DrawingTool
		{
			get { return _tool; }
			set { setTool(value); }
		}

		public Boolean AngleSnap
		{
			get { return _snapAngle; }
			set { _snapAngle = value; }
		}

		public InkCanvas Drawing
		{
			get { return DrawingArea; }
			set { DrawingArea = value; }
		}

		#endregion
		#region Utilities

		/// <summary>
		/// Makes the segment from the line's end point (X2,Y2) horizontal or vertical, keeping
		/// whichever axis moved further. An end at (100,100) and a pointer at (110,160) give xDiff
		/// 10 &lt; yDiff 60, so the result is (100,160), a vertical arm.
		/// </summary>
		private static Point SnapPosition(Line line, Double currentX, Double currentY)
		{
			var xDiff = Math.Abs(line.X2 - currentX);
			var yDiff = Math.Abs(line.Y2 - currentY);
			if (xDiff < yDiff)
			{
				return new Point(line.X2, currentY);
			}

			return new Point(currentX, line.Y2);
		}
		/// <summary>
		/// Minimum length, in canvas units, that both angle arms need before an angle is measured.
		/// </summary>
		private static Double CalcMinLength()
		{
			return  30;
		}

		/// <summary>
		/// Removes all ink and children and forgets every angle and sway, so the group lists never
		/// point at elements that have left the canvas.
		/// </summary>
		public void ClearAll()
		{
			DrawingArea.Strokes.Clear();
			DrawingArea.Children.RemoveRange(0, DrawingArea.Children.Count);
			_index = 0;
			_angles.Clear();
			_sways.Clear();
		}

		/// <summary>
		/// True when the element's box, from its Left/Top and ElementWidth/ElementHeight,
		/// intersects the rectangle's box.
		/// </summary>
		private static Boolean InBound(Rectangle r, UIElement s)
		{
			var sRect = new Rect((double)s.GetValue(InkCanvas.LeftProperty), (double)s.GetValue(InkCanvas.TopProperty), ElementWidth(s), ElementHeight(s));
			Rect rRect = new Rect((double)r.GetValue(InkCanvas.LeftProperty), (double)r.GetValue(InkCanvas.TopProperty), ElementWidth(r), ElementHeight(r));
			return rRect.IntersectsWith(sRect);
		}
		/// <summary>
		/// The stroke's extent is measured with a pen of the current stroke brush and size.
		/// </summary>
		private static Boolean InBound(Rectangle r, Stroke s)
		{
			var rRect = new Rect((double)r.GetValue(InkCanvas.LeftProperty), (double)r.GetValue(InkCanvas.TopProperty), ElementWidth(r), ElementHeight(r));
			Rect sBounds = s.GetGeometry().GetRenderBounds(new Pen(InkHelper.StrokeBrush, InkHelper.StrokeSize));
			return rRect.IntersectsWith(sBounds);
		}
		private static Boolean InBound(Stroke s, Double x, Double y)
		{
			return s.GetBounds().Contains(x, y);
		}
		/// <summary>
		/// Hit test for a single element: a RichTextBox uses its box grown by 15 on each side
		/// (RectInBound), other non-Line elements use their exact Left/Top/Width/Height, and a Line
		/// uses the |X1−X2| by |Y1−Y2| box at its Left/Top.
		/// </summary>
		private static Boolean InBound(UIElement s, Double x, Double y)
		{
			var line = s as Line;
			var path = s as Path;
			var richTextBox = s as RichTextBox;
            if (richTextBox != null)
            {
                var rect = new Rect((double)s.GetValue(InkCanvas.LeftProperty), (double)s.GetValue(InkCanvas.TopProperty), ElementWidth(s), ElementHeight(s));
                return RectInBound(rect, x, y);
            }
			if (line == null)
			{
				var rect = new Rect((double)s.GetValue(InkCanvas.LeftProperty), (double)s.GetValue(InkCanvas.TopProperty), (double)s.GetValue(FrameworkElement.WidthProperty), (double)s.GetValue(FrameworkElement.HeightProperty));
				return rect.Contains(x, y);
			}
			if (path != null)
			{
				InPathBound(path, x, y);
			}
			else
			{
				var rect = new Rect((double)s.GetValue(InkCanvas.LeftProperty), (double)s.GetValue(InkCanvas.TopProperty), ElementWidth(s), ElementHeight(s));
				return rect.Contains(x, y);
			}

			return false;
		}

		private static Boolean RectInAdornerBound(Rect rect, Double x, Double y)
		{
			var top = rect.Y - 10;
			var left = rect.X - 10;
			var width = rect.Width + 20;
			var height = rect.Height + 20;
			var newRect = new Rect(left, top, width, height);
			return newRect.Contains(x, y);

		}

		private static Boolean InPathBound(Path p, Double x, Double y)
		{
			return p.Data.Bounds.Contains(x, y);
		}

		private static Boolean InLineAdorner(List<UIElement> elements, Double x, Double y)
		{
			return false;
		}

		private static Boolean RectInBound(ReadOnlyCollection<UIElement> r, Double x, Double y)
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
					{
						top = (double)r[0].GetValue(InkCanvas.TopProperty);
					}
					if (left > (double)r[i].GetValue(InkCanvas.LeftProperty))
					{
						left = (double)r[0].GetValue(InkCanvas.LeftProperty);
					}
					if (width > ElementHeight(r[i]))
					{
						width = ElementHeight(r[i]);
					}
					if (height > ElementWidth(r[i]))
					{
						height = ElementWidth(r[i]);
					}
					else
					{
						width = 0;
						height = 0;
					}
				}
				top -= 15;
				left -= 15;
				width += 30;
				height += 30;
				if (x > left && x < (left + width) && y > top && y < (top + height))
				{
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// True when the point lies strictly inside rect grown by 15 on every side: rect
		/// (100,100,50,50) accepts x from 85 to 165, both ends excluded. An empty selection's
		/// bounds (Rect.Empty, with infinite position) never match.
		/// </summary>
		private static Boolean RectInBound(Rect rect, Double x, Double y)
		{
				var top = rect.Y - 15;
				var left = rect.X - 15;
				var width = rect.Width + 30;
				var height = rect.Height + 30;
				if (x > left && x < (left + width) && y > top && y < (top + height))
				{
					return true;
				}

			return false;
		}

		/// <summary>
		/// True when the point lies strictly inside rect shrunk by 5 on every side: rect
		/// (100,100,50,50) accepts x from 105 to 145, both ends excluded; a rect 10 or less wide
		/// never matches.
		/// </summary>
		private static Boolean RectInExactBound(Rect rect, Double x, Double y)
		{
				var top = rect.Y + 5;
				var left = rect.X + 5;
				var width = rect.Width - 10;
				var height = rect.Height - 10;
				if (x > left && x < (left + width) && y > top && y < (top + height))
				{
					return true;
				}
			
			return false;
		}

		public Boolean RectInBound(StrokeCollection collection, Double x, Double y)
		{
			if (collection.Count > 0)
			{
				var maxY = FindMinYStylusPoint(collection[0]);
				var maxX = FindMinXStylusPoint(collection[0]);
				var minY = FindMaxYStylusPoint(collection[0]);
				var minX = FindMaxXStylusPoint(collection[0]);
				for (var i = 0; i < collection.Count; i++)
				{
					if (maxY > FindMinYStylusPoint(collection[0]))
					{
						maxY = FindMinYStylusPoint(collection[0]);
					}
					if (maxX > FindMinXStylusPoint(collection[0]))
					{
						maxX = FindMinXStylusPoint(collection[0]);
					}
					if (minY > FindMaxYStylusPoint(collection[0]))
					{
						minY = FindMaxYStylusPoint(collection[0]);
					}
					if (minX > FindMaxXStylusPoint(collection[0]))
					{
						minX = FindMaxXStylusPoint(collection[0]);
					}
				}
				var left = maxX - 15;
				var top = maxY - 15;
				var width = Math.Abs(maxY - minY) + 30;
				var height = Math.Abs(maxX - minX) + 30;
				if (x > left && x < (left + height) && y > top && y < (top + width))
				{
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Smallest X among the stroke's stylus points; positive infinity when there are none. The
		/// three helpers below work the same way for the largest X and for Y.
		/// </summary>
		private static Double FindMinXStylusPoint(Stroke s)
		{
			var number = Double.PositiveInfinity;
			for (var i = 0; i < s.StylusPoints.Count; i++)
			{
				var p = s.StylusPoints[i];
				if (p.X < number)
				{
					number = s.StylusPoints[i].X;
				}
			}
			return number;
		}

		private static Double FindMaxXStylusPoint(Stroke s)
		{
			var number = Double.NegativeInfinity;
			for (var i = 0; i < s.StylusPoints.Count; i++)
			{
				var p = s.StylusPoints[i];
				if (p.X > number)
				{
					number = s.StylusPoints[i].X;
				}
			}
			return number;
		}


		private static Double FindMinYStylusPoint(Stroke s)
		{
			var number = Double.PositiveInfinity;
			for (var i = 0; i < s.StylusPoints.Count; i++)
			{
				var p = s.StylusPoints[i];
				if (p.Y < number)
				{
					number = s.StylusPoints[i].Y;
				}
			}
			return number;
		}

		private static Double FindMaxYStylusPoint(Stroke s)
		{
			var number = Double.NegativeInfinity;
			for (var i = 0; i < s.StylusPoints.Count; i++)
			{
				var p = s.StylusPoints[i];
				if (p.Y > number)
				{
					number = s.StylusPoints[i].Y;
				}
			}
			return number;
		}

		/// <summary>
		/// Returns a new array one element longer with element last; the input array is left
		/// unchanged.
		/// </summary>
		private static UIElement[] AddShapeToArray(UIElement[] shapes, UIElement element)
		{
			var newArray = new UIElement[shapes.Length + 1];
			for (var i = 0; i < shapes.Length; i++)
			{
				newArray[i] = shapes[i];
			}
			newArray[newArray.Length - 1] = element;
			return newArray;
		}

		/// <summary>
		/// Smaller of the two values, giving the top edge of a box spanned by two Y coordinates; on
		/// a tie y2 is returned.
		/// </summary>
		private static Double CalculateTopProperty(Double y1, Double y2)
		{
			if (y1 < y2)
			{
				return y1;
			}
			return y2;
		}

		private static Double CalculateLeftProperty(Double x1, Double x2)
		{
			if (x1 < x2)
			{
				return x1;
			}
			return x2;
		}

		/// <summary>
		/// Maps src onto dst: move src's corner to the origin, scale by the ratio of the sizes,
		/// then move to dst's corner. With equal sizes, as in Move, it is a pure shift, so src at
		/// (10,20) and dst at (40,25) shift by (30,5).
		/// </summary>
		private static Matrix GetTransformFromRectToRect(Rect src, Rect dst)
		{
			var matrix = Matrix.Identity;
			matrix.Translate(-src.X, -src.Y);
			matrix.Scale(dst.Width / src.Width, dst.Height / src.Height);
			matrix.Translate(dst.X, dst.Y);
			return matrix;
		}

		/// <summary>
		/// Returns the first stroke, in collection order, whose bounds contain the point, or null
		/// when none does.
		/// </summary>
		private static Stroke FindSelectedStroke(IList<Stroke> strokes, Double x, Double y)
		{
			for (var i = 0; i < strokes.Count; i++)
			{
				var b = InBound(strokes[i], x, y);
				if (b)
				{
					return strokes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Lines drawn here never have a Height set, so their height comes from the end points;
		/// other elements use the Height property as it stands.
		/// </summary>
		private static Double ElementHeight(UIElement a)
		{
			var line = a as Line;
			if(line!=null)
			{
				return Math.Abs(line.Y1 - line.Y2);
			}
			return (double)a.GetValue(FrameworkElement.HeightProperty);
		}

		private static Double ElementWidth(UIElement a)
		{
			var line = a as Line;
			if (line != null)
			{
				return Math.Abs(line.X1 - line.X2);
			}
			return (double) a.GetValue(FrameworkElement.WidthProperty);
		}

		/// <summary>
		/// True when the point falls inside a visible, hit-testable plain TextBox; other text
		/// controls such as the RichTextBox angle labels are not considered.
		/// </summary>
		private Boolean InTextBound(Double x, Double y)
		{
			List<TextBox> textBoxes = new List<TextBox>();
			foreach (var c in DrawingArea.Children)
			{
				if (c.GetType() == typeof(TextBox))
				{
					textBoxes.Add((TextBox)c);
				}
			}
			foreach(TextBox box in textBoxes)
			{
				if(box.IsHitTestVisible && InBound(box, x, y))
				{
					return true;
				}
			}
			return false;
		}
        
		/// <summary>
		/// If ln is an arm of a recorded angle, the whole angle is deleted; otherwise only the line
		/// itself is removed, if it is still on the canvas. When several angles share the line, the
		/// last one in _angles is the one deleted.
		/// </summary>
		private void DeleteAngleLine(Line ln)
		{
			Angle remove = null;
			foreach(Angle angle in _angles)
			{
                if (angle != null)
                {
                    if (angle.Lines != null)
                    {
                        foreach (Line l in angle.Lines)
                        {
                            if (l != null)
                            {
                                if (l.Equals(ln))
                                {
                                    remove = angle;
                                }
                            }
                        }
                    }
                }
			}
            if (remove != null)
            {
                DeleteAngle(remove);
            }
            else
            {
			    if (DrawingArea.Children.Contains(ln))
			    {
				    DrawingArea.Children.Remove(ln);
			    }
            }
		}

		/// <summary>
		/// Same as DeleteAngleLine, but looks the angle up by its arc path.
		/// </summary>
		private void DeleteAngleArc(Path p)
		{
			Angle remove = null;
			foreach (Angle angle in _angles)
			{
				if (angle.Arc.Equals(p))
				{
					remove = angle;
				}
			}
            if (remove != null)
            {
                DeleteAngle(remove);
            }
            else
            {
			    if (DrawingArea.Children.Contains(p))
			    {
				    DrawingArea.Children.Remove(p);
			    }
            }
		}

		/// <summary>
		/// Same as DeleteAngleLine, but looks the angle up by its label.
		/// </summary>
		private void DeleteAngleText(RichTextBox r)
		{
			Angle remove = null;
			foreach (Angle angle in _angles)
			{
				if (angle.TextBox.Equals(r))
				{
					remove = angle;
				}
			}
            if (remove != null)
            {
                DeleteAngle(remove);
            }
            else
            {
			    if (DrawingArea.Children.Contains(r))
			    {
				    DrawingArea.Children.Remove(r);
			    }
            }
		}

        /// <summary>
        /// Removes the arc, label and arms of one angle from the canvas, then drops the angle from
        /// _angles.
        /// </summary>
        private void DeleteAngle(Angle a)
        {
            if (a != null)
            {
                if (a.Arc != null)
                {
                    DrawingArea.Children.Remove(a.Arc);
                }
                if (a.TextBox != null)
                {
                    DrawingArea.Children.Remove(a.TextBox);
                }
                foreach (Line l in a.Lines)
                {
                    if (l != null)
                    {
                        DrawingArea.Children.Remove(l);
                    }
                }
                _angles.Remove(a);
            }
        }

		

		/// <summary>
		/// Deletes the whole sway owning this circle, or only the ellipse when no sway owns it.
		/// </summary>
		private void DeleteSwayEllipse(Ellipse e)
		{
			Sway remove = null;
			foreach (Sway sway in _sways)
			{
				if (sway.Circle.Equals(e))
				{
					remove = sway;
				}
			}
            if (remove != null)
            {
                DeleteSway(remove);
            }
            else
            {
			    if (DrawingArea.Children.Contains(e))
			    {
				    DrawingArea.Children.Remove(e);
			    }
            }
		}

		/// <summary>
		/// Deletes the whole sway owning this path, or only the path when no sway owns it.
		/// </summary>
		private void DeleteSwayPath(Path p)
		{
			Sway remove = null;
			foreach (Sway sway in _sways)
			{
				if (sway.Lines.Equals(p))
				{
					remove = sway;
				}
			}
            if (remove != null)
            {
                DeleteSway(remove);
            }
            else
            {
			    if (DrawingArea.Children.Contains(p))
			    {
				    DrawingArea.Children.Remove(p);
			    }
            }
		}

        /// <summary>
        /// Removes both parts of a sway from the canvas and forgets it.
        /// </summary>
        private void DeleteSway(Sway s)
        {
            if (s != null)
            {
                if (s.Circle != null)
                {
                    DrawingArea.Children.Remove(s.Circle);
                }
                if (s.Lines != null)
                {
                    DrawingArea.Children.Remove(s.Lines);
                }
                _sways.Remove(s);
            }
        }

		/// <summary>
		/// Linear search of _angles for the angle with this arm; returns the last match, or null
		/// when there is none.
		/// </summary>
		private Angle FindAngle(Line ln)
		{
			Angle remove = null;
			foreach (Angle angle in _angles)
			{
				foreach (Line l in angle.Lines)
				{
					if (l.Equals(ln))
					{
						remove = angle;
					}
				}
			}
            if (remove != null)
            {
                return remove;
            }
			return null;
		}
		private Angle FindAngle(RichTextBox rtb)
		{
			Angle remove = null;
			foreach (Angle angle in _angles)
			{
				if (angle.TextBox.Equals(rtb))
				{
					remove = angle;
				}
			}
            if (remove != null)
            {
                return remove;
            }
			return null;
		}
		private Angle FindAngle(Path p)
		{
			Angle remove = null;
			foreach (Angle angle in _angles)
			{
				if (angle.Arc.Equals(p))
				{
					remove = angle;
				}
			}
            if (remove != null)
            {
                return remove;
            }
			return null;
		}

		private Sway FindSway(Ellipse e)
		{
			Sway remove = null;
			foreach (Sway sway in _sways)
			{
				if (sway.Circle.Equals(e))
				{
					remove = sway;
				}
			}
            return remove;
        }

		private Sway FindSway(Path p)
		{
			Sway remove = null;
			foreach (Sway sway in _sways)
			{
				if (sway.Lines.Equals(p))
				{
					remove = sway;
				}
			}
			return remove;
		}

		/// <summary>
		/// Widens a selection so that picking any part of an angle or sway selects all of its
		/// parts. The original elements stay first and the group members are appended after them,
		/// so an element can appear more than once.
		/// </summary>
		private UIElement[] SelectShapes(UIElement[] shapes)
		{
			var newShapes = shapes;
			for (int i = 0; i < shapes.Length; i++)
			{
				var tLine = shapes[i] as Line;
				var tText = shapes[i] as RichTextBox;
				var tPath = shapes[i] as Path;
				Angle a = null;
				if(tLine!=null)
				{
					a = FindAngle(tLine);
				}
				else if (tText!=null)
				{
					a = FindAngle(tText);
				}
				else if(tPath!=null)
				{
					a = FindAngle(tPath);
				}
			    if (a != null)
			    {
			        foreach (var e in a.UIElements())
			        {
			            if (e != null)
			            {
			                newShapes = AddShapeToArray(newShapes, e);
			            }
			        }
			    }
			}
			for (int i = 0; i < shapes.Length; i++)
			{
				var tEllipse = shapes[i] as Ellipse;
				var tPath = shapes[i] as Path;
				Sway a = null;
				if (tEllipse != null)
				{
					a = FindSway(tEllipse);
				}
				else if (tPath != null)
				{
					a = FindSway(tPath);
				}
                if (a != null)
                {
                    newShapes = AddShapeToArray(newShapes, a.Circle);
                    newShapes = AddShapeToArray(newShapes, a.Lines);
                }
			}
			return newShapes;
		}

		/// <summary>
		/// All Line children in canvas order.
		/// </summary>
		private List<UIElement> GetLines()
		{
			var eleList = new List<UIElement>();
			for(var i = 0; i < DrawingArea.Children.Count; i++)
			{
				var t = DrawingArea.Children[i] as Line;
				if(t!=null)
				{
					eleList.Add(t);
				}
			}
			return eleList;
		}

		#endregion

        /// <summary>
        /// Number of canvas children, previews included.
        /// </summary>
        public int Count()
        {
            return DrawingArea.Children.Count;
        }

        /// <summary>
        /// Selecting an empty element array clears the current selection of both elements and
        /// strokes.
        /// </summary>
        public void ClearSelection()
        {
            DrawingArea.Select(new UIElement[0]);
        }
	}
}
