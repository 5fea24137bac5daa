/*
 * Keeps a row of drawing-tool toggle buttons and a view model's current tool and cursor in step,
 * in both directions. The constructor loads cursors, lists the buttons, maps tool values to
 * buttons and binds the current DataContext. When a button is checked, the handler writes the tool
 * and its cursor to the view model. When the last checked button is unchecked, the tool is set to
 * Disabled. The view model's DrawingToolChanged event runs the other way: Disabled unchecks every
 * button, and any other tool checks its mapped button. Bind and Unbind must run in pairs, old
 * context first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Present.MyControls.Drawing;
using TelnoRen.ViewModel.Interfaces;

// ReSharper disable once CheckNamespace
namespace TelnoRen.Present.GUI.UserControls {
	public partial class ToolsGroupBoxControl : UserControl {
		
		/// <summary>
		/// Null whenever DataContext is not an IToolsVM.
		/// </summary>
		IToolsVM _vm;
		/// <summary>
		/// Scanned to clear every button on Disabled and to test whether any button is still
		/// checked.
		/// </summary>
		readonly List<ToggleButton> _drawingToolButtons;
		/// <summary>
		/// Select has no entry here; it uses the Arrow cursor instead.
		/// </summary>
		readonly Dictionary<DrawingController.Tool, Cursor> _cursors = new Dictionary<DrawingController.Tool, Cursor>();
		/// <summary>
		/// Lets a tool change from the view model find the button to check.
		/// </summary>
		readonly Dictionary<DrawingController.Tool, ToggleButton> _tools = new Dictionary<DrawingController.Tool, ToggleButton>();

		public ToolsGroupBoxControl() {
			InitializeComponent();
			// Runs before the buttons are listed, so cursors are already loaded by the time any
			// handler can look one up.
			AddCursorsToDictionary();
			_drawingToolButtons = new List<ToggleButton> { SelectButton, EraserButton, LineButton, CurveButton, EllipseButton, RectangleButton, SwayButton, AngleButton, TextButton, PanButton };
			_tools.Add(DrawingController.Tool.Pan, PanButton);
			_tools.Add(DrawingController.Tool.Angle, AngleButton);
			_tools.Add(DrawingController.Tool.Select, SelectButton);
			_tools.Add(DrawingController.Tool.Text, TextButton);
			_tools.Add(DrawingController.Tool.Eraser, EraserButton);
			_tools.Add(DrawingController.Tool.Curve, CurveButton);
			_tools.Add(DrawingController.Tool.Rectangle, RectangleButton);
            _tools.Add(DrawingController.Tool.Sway, SwayButton);
			_tools.Add(DrawingController.Tool.Line, LineButton);
			_tools.Add(DrawingController.Tool.Circle, EllipseButton);

			// Covers a DataContext present at construction; later changes arrive through
			// HandleDataContextChanged.
			Bind(DataContext);
			DataContextChanged += HandleDataContextChanged;
		}

		void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Unbind must come first, since Bind throws while _vm is still set.
			Unbind(e.OldValue);
			Bind(e.NewValue);
		}

		void Bind(object newValue) {
			if(_vm != null) {
				// Refuses a second bind so the handler is never subscribed twice.
				throw new ArgumentException("_vm is not null");
			}
			_vm = newValue as IToolsVM;
			if (_vm != null) {
				_vm.DrawingTools.DrawingToolChanged += DrawingToolsDrawingToolChanged;
			}
		}

		void Unbind(object oldValue) {
			var vm2 = oldValue as IToolsVM;
			// The old value must be the view model bound last; a null old value passes only if
			// nothing was bound.
			if (_vm != vm2) {
				throw new ArgumentException("vm argument is not same as already bound vm");
			}
			if (vm2 != null) {
				vm2.DrawingTools.DrawingToolChanged -= DrawingToolsDrawingToolChanged;
			}
			_vm = null;
		}

		void DrawingToolsDrawingToolChanged(DrawingController.Tool tool) {
			if(tool == DrawingController.Tool.Disabled) {
				foreach (ToggleButton button in _drawingToolButtons) {
					// A null IsChecked is skipped, so only buttons that are true get set to false.
					if (button.IsChecked != null) {
						if ((bool) button.IsChecked) {
							button.IsChecked = false;
						}
					}
				}
				_vm.Cursor = Cursors.Arrow;
			} else {				
				// Only the button whose tool matches is checked; other buttons are not touched
				// here.
				foreach (var kvp in _tools) {
					if (kvp.Key == tool)
						kvp.Value.IsChecked = true;
				}
			}
		}

		void AddCursorsToDictionary() {
			try {
				// Each cursor is built from an embedded resource stream. The Eraser cursor file
				// also serves ImageDrawingTool.
				_cursors.Add(DrawingController.Tool.Rectangle, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Rectangle.cur")));
				_cursors.Add(DrawingController.Tool.Line, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Line.cur")));
				_cursors.Add(DrawingController.Tool.Pan, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Pan.cur")));
				_cursors.Add(DrawingController.Tool.Sway, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Sway.cur")));
				_cursors.Add(DrawingController.Tool.Text, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Text.cur")));
				_cursors.Add(DrawingController.Tool.ImageDrawingTool, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Eraser.cur")));
				_cursors.Add(DrawingController.Tool.Eraser, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Eraser.cur")));
				_cursors.Add(DrawingController.Tool.Ellipse, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Ellipse.cur")));
				_cursors.Add(DrawingController.Tool.Curve, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Curve.cur")));
				_cursors.Add(DrawingController.Tool.Angle, new Cursor(FileHelper.GetResourceStream(GetType(), "Resources.Cursors.Angle.cur")));
			}
			catch (Exception e) {
				// Cursors added before the failing one stay in the dictionary, and later ones are
				// absent.
				Log.Present.Debug("Could not load cursors. " + e);
			}
		}

		void HandleDrawingToolChecked(object sender, RoutedEventArgs e) {
			if (_vm != null) {
				// The tool is written first and then read back as the cursor key, so the cursor
				// matches the tool just set.
				if (sender == SelectButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Select;
					_vm.Cursor = Cursors.Arrow;
				} else if (sender == EraserButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Eraser;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == LineButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Line;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == CurveButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Curve;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == EllipseButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Ellipse;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == RectangleButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Rectangle;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == SwayButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Sway;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == AngleButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Angle;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == TextButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Text;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else if (sender == PanButton) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Pan;
					_vm.Cursor = _cursors[_vm.DrawingTools.DrawingTool];
				} else {
					// Any other sender changes only the cursor, which becomes Arrow, and leaves
					// the tool as it was.
					_vm.Cursor = Cursors.Arrow;
				}
			}
		}

		void HandleDrawingToolUnchecked(object sender, RoutedEventArgs e) {
			if (_vm != null) {
				// A null IsChecked counts as unchecked.
				bool anyDrawingTools = _drawingToolButtons.Any(a => a.IsChecked != null && (bool) a.IsChecked);
				// If another button is still checked, for example while the selection moves from
				// one button to another, the tool stays as it is.
				if (!anyDrawingTools) {
					_vm.DrawingTools.DrawingTool = DrawingController.Tool.Disabled;
					_vm.Cursor = Cursors.Arrow;
				}
			}
		}
	}
}
