/*
 * Keeps the cursor of a bound tools view model in step with its current drawing tool. The
 * constructor maps each drawing tool to the element that represents it, with the line, arrow and
 * measure variants sharing one group toggle button, and loads a cursor per tool from embedded
 * resources. Binding follows the DataContext: the control subscribes to the view model's
 * tool-change event, applies the current tool at once, and unsubscribes when the context changes
 * away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.Utils;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.UserControls {
    public sealed partial class ToolsGroupBoxControl : UserControl, IBindUserControl<IToolsVM> {
        /// <summary>
        /// Tools with no cursor loaded here fall back to the arrow in GetCursor.
        /// </summary>
        private readonly Dictionary<DrawingTool, Cursor> _cursors = new Dictionary<DrawingTool, Cursor>();
        /// <summary>
        /// Several tools map to the same group toggle button, so values repeat while keys stay
        /// unique; Add would throw on a repeated key.
        /// </summary>
        private readonly Dictionary<DrawingTool, FrameworkElement> _tools = new Dictionary<DrawingTool, FrameworkElement>();
        /// <summary>
        /// Holds at most one bound view model; null while unbound.
        /// </summary>
        private IToolsVM? _vm;

        public ToolsGroupBoxControl() {
            InitializeComponent();
            InitializeCursors();
            _tools.Add(DrawingTool.Zoom, ZoomButton);
            _tools.Add(DrawingTool.Angle, AngleButton);
            _tools.Add(DrawingTool.Select, SelectButton);
            _tools.Add(DrawingTool.Text, TextButton);
            _tools.Add(DrawingTool.Eraser, EraserButton);
            _tools.Add(DrawingTool.Curve, CurveButton);
            _tools.Add(DrawingTool.Rectangle, RectangleButton);
            _tools.Add(DrawingTool.Sway, SwayButton);
            _tools.Add(DrawingTool.Ellipse, EllipseButton);

            _tools.Add(DrawingTool.Line, LineToolsGroupToggleButton);
            _tools.Add(DrawingTool.VerticalLine, LineToolsGroupToggleButton);
            _tools.Add(DrawingTool.HorizontalLine, LineToolsGroupToggleButton);

            _tools.Add(DrawingTool.Arrow, ArrowToolsGroupToggleButton);
            _tools.Add(DrawingTool.VerticalArrow, ArrowToolsGroupToggleButton);
            _tools.Add(DrawingTool.HorizontalArrow, ArrowToolsGroupToggleButton);

            _tools.Add(DrawingTool.Distance, MeasureToolsGroupToggleButton);
            _tools.Add(DrawingTool.VelocityMeasure, MeasureToolsGroupToggleButton);
            _tools.Add(DrawingTool.TimeMeasure, MeasureToolsGroupToggleButton);

            DataContextChanged += HandleDataContextChanged;
            // Covers a view model already present as DataContext when the handler is attached,
            // which that event would not report.
            if (DataContext is IToolsVM toolsVM) {
                Bind(toolsVM);
            }
        }

        private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Unbinding first is required because Bind throws while a view model is still held.
            if (e.OldValue is IToolsVM oldVM) {
                Unbind(oldVM);
            }

            if (e.NewValue is IToolsVM newVM) {
                Bind(newVM);
            }
        }

        public void Bind(IToolsVM newValue) {
            // Only one view model may be bound at a time; callers must Unbind before binding
            // another.
            if (_vm != null) {
                throw new ArgumentException("_vm is not null");
            }

            _vm = newValue;
            if (_vm != null) {
                _vm.DrawingTools.DrawingToolChanged += DrawingToolsDrawingToolChanged;
                // Applies the current tool right away so the cursor is correct before the first
                // change event.
                DrawingToolsDrawingToolChanged(_vm.DrawingTools.DrawingTool);
            }
        }

        public void Unbind(IToolsVM oldValue) {
            // Unbinding a view model other than the bound one throws; when nothing is bound, the
            // handler is still removed from the given one and the call succeeds.
            if (_vm != null && _vm != oldValue) {
                throw new ArgumentException("vm argument is not same as already bound vm");
            }

            oldValue.DrawingTools.DrawingToolChanged -= DrawingToolsDrawingToolChanged;
            _vm = null;
        }

        /// <summary>
        /// Only a tool whose mapped element is a ToggleButton gets its own cursor; other elements
        /// and tools missing from _tools, such as Erase or None, get the None cursor, the arrow.
        /// For example, VerticalArrow maps to the arrow group toggle button, so the cursor becomes
        /// the vertical arrow cursor if that element is a ToggleButton.
        /// </summary>
        private void DrawingToolsDrawingToolChanged(DrawingTool tool) {
            if (_tools.ContainsKey(tool)) {
                if (_tools.FirstOrDefault(a => a.Key == tool).Value is System.Windows.Controls.Primitives.ToggleButton) {
                    // _vm is non-null here because this handler is attached only in Bind and
                    // removed in Unbind before _vm is cleared.
                    _vm!.Cursor = GetCursor(tool);
                    return;
                }
            }

            _vm!.Cursor = GetCursor(DrawingTool.None);
        }

        private void InitializeCursors() {
            void RegisterCursor(DrawingTool tool, string cursorResource) {
                var cursor = new Cursor(EmbeddedResourceUtils.GetResourceStream(GetType(), cursorResource));
                _cursors.Add(tool, cursor);
            }

            // One failing resource aborts the remaining registrations; tools left out then resolve
            // to the arrow through GetCursor.
            try {
                _cursors.Add(DrawingTool.None, Cursors.Arrow);
                RegisterCursor(DrawingTool.Rectangle, "Resources.Cursors.2016RectangleCursor.cur");
                RegisterCursor(DrawingTool.Line, "Resources.Cursors.2016LineCursor.cur");
                RegisterCursor(DrawingTool.HorizontalLine, "Resources.Cursors.2016HorizontalLineCursor.cur");
                RegisterCursor(DrawingTool.VerticalLine, "Resources.Cursors.2016VerticalLineCursor.cur");
                RegisterCursor(DrawingTool.Arrow, "Resources.Cursors.2019ArrowToolCursor.cur");
                RegisterCursor(DrawingTool.HorizontalArrow, "Resources.Cursors.2019ArrowToolHorizontalCursor.cur");
                RegisterCursor(DrawingTool.VerticalArrow, "Resources.Cursors.2019ArrowToolVerticalCursor.cur");
                RegisterCursor(DrawingTool.Sway, "Resources.Cursors.2016SwayToolCursor.cur");
                RegisterCursor(DrawingTool.Text, "Resources.Cursors.2016TextToolCursor.cur");
                // Erase and Eraser load the same resource into two separate cursor instances.
                RegisterCursor(DrawingTool.Erase, "Resources.Cursors.2016EraseToolCursor.cur");
                RegisterCursor(DrawingTool.Eraser, "Resources.Cursors.2016EraseToolCursor.cur");
                RegisterCursor(DrawingTool.Curve, "Resources.Cursors.2016FreeDrawCursor.cur");
                RegisterCursor(DrawingTool.Angle, "Resources.Cursors.2016AngleToolCursor.cur");
                RegisterCursor(DrawingTool.Ellipse, "Resources.Cursors.2016CircleCursor.cur");
                RegisterCursor(DrawingTool.Zoom, "Resources.Cursors.2016PanCursor.cur");
                _cursors.Add(DrawingTool.Select, Cursors.Arrow);
            }
            catch (Exception ex) {
                Log.Present.Debug(ex, "Could not load cursors");
            }
        }

        /// <summary>
        /// Sets the pressed group toggle button to checked during the preview phase, before the
        /// button handles the press itself; a sender matching none of the three changes nothing.
        /// </summary>
        private void HandlePreviewMouseDownLineToolsGroupToggleButton(object sender, MouseButtonEventArgs e) {
            if (sender == LineToolsGroupToggleButton) {
                LineToolsGroupToggleButton.IsChecked = true;
                return;
            }

            if (sender == MeasureToolsGroupToggleButton) {
                MeasureToolsGroupToggleButton.IsChecked = true;
                return;
            }

            if (sender == ArrowToolsGroupToggleButton) {
                ArrowToolsGroupToggleButton.IsChecked = true;
            }
        }

        private Cursor GetCursor(DrawingTool tool) {
            // The arrow fallback covers tools whose cursor was never registered or failed to load.
            return _cursors.TryGetValue(tool, out var cursor) ? cursor : Cursors.Arrow;
        }
    }
}
