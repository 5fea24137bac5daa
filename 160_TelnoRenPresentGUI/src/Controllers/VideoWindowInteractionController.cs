/*
 * Connects a toolbar of drawing and playback tools to the analysis view's three video windows. The
 * constructor builds one DrawingController for each of the four drawing layers in every window. It
 * also wires the toolbar toggle buttons to ToolsButton_Click and subscribes to the workspace's
 * take and view-mode events. A button click maps to a DrawingController.Tool, which the
 * DrawingTool setter pushes to every window and drawing controller. The setter then raises
 * VideoToolChanged, whose handler re-checks whether syncing is allowed and sets the cursors. Mouse
 * handlers on each video host turn clicks into play/pause and horizontal drags into seeks through
 * the VideoPlaybackController.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.Present.GUI.Drawing;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.Controllers
{
    public class VideoWindowInteractionController
    {
        #region Private Fields

        /// <summary>
        /// Holds one DrawingController per drawing layer; three windows of four layers each give
        /// twelve entries, and Add throws if the same layer is added twice.
        /// </summary>
        readonly Dictionary<DrawControl, DrawingController> _drawingControllers = new Dictionary<DrawControl, DrawingController>();
        /// <summary>
        /// The constructor assigns this the same tools control as _toolsGroupBox.
        /// </summary>
        ToolsGroupBoxControl _guiTools;
        readonly ToolsGroupBoxControl _toolsGroupBox;

        readonly AnalysisView _analysisView;
        readonly VideoPlaybackController _videoController;
        /// <summary>
        /// The constructor fills this with the two-swing A and B windows and the single-swing
        /// window.
        /// </summary>
        readonly List<MultiVideoWindowControl> _videoWindowControls = new List<MultiVideoWindowControl>();

        DrawingController.Tool _currentDrawingTool;
        /// <summary>
        /// Only the Sync and Seek buttons set this to true; while it is true, the video-host mouse
        /// handlers react to the left button as well as the right.
        /// </summary>
        bool _dragSeekingEnabled;
        /// <summary>
        /// The initializer runs before the constructor body, which then sets this to None; after
        /// that only GUIStateChanged updates it.
        /// </summary>
        ViewMode _currentViewMode = StateModel.Instance.Workspace.CurrentViewMode;
        /// <summary>
        /// The toggle button whose tool is active, or null; the Clear button is never stored here,
        /// so this keeps pointing at the tool to return to.
        /// </summary>
        ToggleButton _lastPressedToolButton;
        bool _seekTool;
        bool _syncTool;
        WorkState _workState;

        #endregion

        #region Properties

        public Color DrawingColor
        {
            // Returns the colour of the first controller enumerated, which matches the others
            // because the setter writes the same colour to each one; with no controllers it gives
            // default(Color), all channels zero.
            get
            {
                foreach (DrawingController controller in _drawingControllers.Values)
                {
                    return controller.DrawingColor;
                }

                return default(Color);
            }
            set
            {
                foreach (KeyValuePair<DrawControl, DrawingController> controller in _drawingControllers)
                {
                    controller.Value.DrawingColor = value;
                }
            }
        }

        public DrawingController.Tool DrawingTool
        {
            get { return _currentDrawingTool; }
            set
            {
                // Panning is enabled on the windows only for the Panning tool, so choosing any
                // other tool turns it off.
                foreach (MultiVideoWindowControl control in _videoWindowControls)
                {
                    control.PanningEnabled = value == DrawingController.Tool.Panning;
                }

                _currentDrawingTool = value;

                foreach (KeyValuePair<DrawControl, DrawingController> drawingController in _drawingControllers)
                {
                    drawingController.Value.DrawingTool = value;
                }

                // Raising the event runs the handler subscribed in the constructor, which
                // re-evaluates sync and sets cursors; before that subscription only the empty
                // default handler runs, so raising it never throws.
                VideoToolChanged();
            }
        }

        public bool InteractionEnabled
        {
            get
            {
                // True as soon as any drawing canvas has an editing mode other than None.
                bool enabled = false;

                foreach (var controller in _drawingControllers)
                {
                    if (controller.Key.InkCanvas.EditingMode != InkCanvasEditingMode.None)
                    {
                        enabled = true;
                    }
                }

                return enabled;
            }
            set
            {
                foreach (KeyValuePair<DrawControl, DrawingController> controller in _drawingControllers)
                {
                    controller.Key.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                }
            }
        }

        public bool SyncTool
        {
            get { return _syncTool; }
            set
            {
                // Sync is started or stopped on the playback controller first; the playback tools
                // are disabled while syncing and restored for the current mode when sync ends; the
                // stored flag changes only after these calls.
                if (value)
                {
                    _videoController.StartSync();
                }
                else
                {
                    _videoController.StopSync();
                }

                if (value)
                {
                    _videoController.DisablePlaybackTools();
                }
                else
                {
                    _videoController.UpdateModePlaybackTools();
                }
                _syncTool = value;
            }
        }

        public bool SeekTool
        {
            get { return _seekTool; }
            set { _seekTool = value; }
        }

        #endregion
        #region Events

        public event Action VideoToolChanged = delegate { };

        #endregion

        #region Constructors

        public VideoWindowInteractionController(VideoPlaybackController videoController, ToolsGroupBoxControl tools, AnalysisView analysisView)
        {
            _workState = StateModel.Instance.Workspace;

            // Opening a take resets every tool and enables the toolbar; closing one also resets
            // the tools but disables the toolbar only when neither playback take A nor B is still
            // open.
            _workState.TakeOpened += delegate(ViewPort port, ITake take)
                                                {
                                                    CloseTools();
                                                    UpdateSyncToolState();
                                                    SetButtonsEnabled(true);
                                                };
            _workState.TakeClosed += delegate(ViewPort port, ITake take)
                                                    {
                                                        CloseTools();
                                                        UpdateSyncToolState();
                                                        if (_workState.ActivePlaybackTakeA == null && _workState.ActivePlaybackTakeB == null)
                                                        {
                                                            SetButtonsEnabled(false);
                                                        }
                                                    };



            StateModel.Instance.Workspace.GUIStateChanged += this.Instance_GUIStateChanged;


            this._toolsGroupBox = tools;
            this._analysisView = analysisView;

            this._videoController = videoController;

            this._guiTools = tools;


            this._videoWindowControls.Add(_analysisView.TwoSwingView.VideoA);
            this._videoWindowControls.Add(_analysisView.TwoSwingView.VideoB);
            this._videoWindowControls.Add(_analysisView.SingleSwingView.Video);

            // Starts in None, so sync stays unavailable until GUIStateChanged reports TwoSwing.
            _currentViewMode = ViewMode.None;

            foreach (MultiVideoWindowControl control in this._videoWindowControls)
            {
                this._drawingControllers.Add(control.DrawingControl1, new DrawingController(control.DrawingControl1));
                this._drawingControllers.Add(control.DrawingControl2, new DrawingController(control.DrawingControl2));
                this._drawingControllers.Add(control.DrawingControl3, new DrawingController(control.DrawingControl3));
                this._drawingControllers.Add(control.DrawingControl4, new DrawingController(control.DrawingControl4));

                // Each host gets its own drag-seek handlers, each with its own captured press
                // state.
                this.BindVideoDragSeeking(control.grid);
            }

            foreach (DrawControl control in this._drawingControllers.Keys)
            {
                control.InkCanvas.EditingMode = InkCanvasEditingMode.None;
            }

            foreach (DrawingController controller in this._drawingControllers.Values)
            {
                // A controller capturing input marks the shared interaction state InUse, and
                // releasing the capture returns it to Ready.
                controller.InteractionCapturedChanged += delegate(bool obj)
                {
                    StateModel.Instance.Interaction.State = obj ? InteractionStateEnum.InUse : InteractionStateEnum.Ready;
                };
            }

            // Alpha 255, red 255, green 255 and blue left at 0 give opaque yellow as the starting
            // pen colour.
            Color color = new Color();
            color.A = 255;
            color.R = 255;
            color.G = 255;
            this.DrawingColor = color;

            this.InteractionEnabled = false;


            // Only toggle buttons sitting directly inside a Viewbox child of the tools panel get
            // the click handler.
            foreach (var o in _guiTools.ToolsPanel.Children)
            {
                Viewbox g = o as Viewbox;
                if (g != null && g.Child is ToggleButton)
                {
                    (g.Child as ToggleButton).Click += this.ToolsButton_Click;
                }
            }


            // This runs before VideoToolChanged gets its handler, so this first tool choice
            // touches neither cursors nor sync state.
            this.DrawingTool = DrawingController.Tool.MarchingAnts;
            this._toolsGroupBox.SelectButton.IsChecked = true;

            foreach (var pair in _drawingControllers)
            {
                // A drawing controller can switch tool on its own; ToolChangedListener then
                // unchecks the toolbar and applies that tool everywhere.
                pair.Value.ToolChangedEvent += this.ToolChangedListener;
            }


            this.VideoToolChanged += this.VideoWindowInteractionController_VideoToolChanged;

            this._dragSeekingEnabled = false;


            // Disabling the buttons runs CloseTools, which sets the tool to None and unchecks
            // every button, so nothing is active until a take opens.
            this.SetButtonsEnabled(false);

            this.UpdateSyncToolState();
        }

        #endregion


        void CloseTools()
        {
            // Sync is switched off first, so the playback controller leaves sync and restores its
            // playback tools before the drawing tool is reset.
            this.SyncTool = false;
            this.SeekTool = false;
            this.DrawingTool = DrawingController.Tool.None;
            this._toolsGroupBox.DeToggleAllButtonsExcept(null);
            this._lastPressedToolButton = null;
        }

        bool UpdateSyncToolState()
        {
            // Sync is allowed only in the two-swing view with both takes open; for example,
            // TwoSwing with take B closed gives false, which switches sync off, hides every sync
            // slider and disables the sync button.
            bool enabled = _currentViewMode == ViewMode.TwoSwing && _workState.ActivePlaybackTakeA != null && _workState.ActivePlaybackTakeB != null;

            // The compound assignment goes through the setter, so every call reruns StartSync or
            // StopSync and the matching playback-tool update, even when the value stays the same.
            SyncTool &= enabled;
            foreach (MultiVideoWindowControl control in _videoWindowControls)
            {
                control.SyncSliderVisible = this.SyncTool;
            }

            return (this._guiTools.SyncToolEnabled = enabled);
        }

        void VideoWindowInteractionController_VideoToolChanged()
        {
            UpdateSyncToolState();

            // None and Clear always clear the window cursors; other tools get the toolbar's cursor
            // for that tool, or null when the toolbar has none.
            if (this.DrawingTool != DrawingController.Tool.None && this.DrawingTool != DrawingController.Tool.Clear)
            {
                foreach (MultiVideoWindowControl control in _videoWindowControls)
                {
                    if (this._toolsGroupBox.Cursors.ContainsKey(this.DrawingTool))
                    {
                        control.Cursor = this._toolsGroupBox.Cursors[this.DrawingTool];
                    }
                    else
                    {
                        control.Cursor = null;
                    }
                }
            }
            else
            {
                foreach (MultiVideoWindowControl control in _videoWindowControls)
                {
                    control.Cursor = null;
                }
            }
        }

        void Instance_GUIStateChanged(ViewMode mode)
        {
            _currentViewMode = mode;

            // While syncing, the last pressed button is forgotten, so a later click on the Sync
            // button counts as a new selection; the re-check below then turns sync off if the new
            // mode is not TwoSwing.
            if (this.SyncTool)
            {
                this._lastPressedToolButton = null;
            }

            UpdateSyncToolState();
        }

        void ToolChangedListener(DrawingController.Tool tool)
        {
            // The tool came from a drawing controller rather than a button, so no toolbar button
            // is left checked.
            this._toolsGroupBox.DeToggleAllButtonsExcept(null);

            this.DrawingTool = tool;
        }

        void BindVideoDragSeeking(FrameworkElement videoHost)
        {
            // The three handlers below capture these locals, giving each host one set that lasts
            // as long as the handlers.
            Point mouseDownPoint = new Point();

            bool mouseRightWasDown = false;

            videoHost.PreviewMouseDown += (sender, e) =>
            {
                // A right-button press pauses playback and records the start point even when drag
                // seeking is off.
                mouseRightWasDown = (e.RightButton == MouseButtonState.Pressed);
                if (this._dragSeekingEnabled || mouseRightWasDown)
                {
                    _videoController.TemporaryPause();

                    mouseDownPoint = e.GetPosition(videoHost);
                }
            };


            // The move handler sets this when it seeks, and the release handler reads it to tell a
            // drag from a click.
            bool dragged = false;

            videoHost.PreviewMouseUp += (sender, e) =>
            {
                if (this._dragSeekingEnabled || mouseRightWasDown)
                {
                    mouseRightWasDown = (e.RightButton == MouseButtonState.Pressed);
                    _videoController.TemporaryPlay();

                    // A press that did not seek toggles play and pause, except while syncing;
                    // after a drag the flag is reset for the next press.
                    if (!dragged && !this.SyncTool)
                    {
                        if (!_videoController.Running)
                        {
                            _videoController.Play();
                        }
                        else
                        {
                            _videoController.Pause();
                        }
                    }
                    else
                    {
                        dragged = false;
                    }
                }
            };

            videoHost.PreviewMouseMove += (sender, e) =>
            {
                if (this._dragSeekingEnabled || mouseRightWasDown)
                {
                    if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                    {
                        if (SeekTool)
                        {
                            double x = e.GetPosition(videoHost).X;
                            // Seeking starts only after the pointer moves more than 5 pixels
                            // horizontally from the press point, so small jitter during a click
                            // still counts as a click.
                            if (mouseDownPoint.X != Double.NaN && Math.Abs(mouseDownPoint.X - x) > 5)
                            {
                                // The pointer's fraction of the host width maps onto the duration:
                                // a 10000 ms video on a 500-pixel host with x = 125 gives 2500 ms,
                                // and the cast truncates to whole milliseconds.
                                double v = (_videoController.Duration.TotalMilliseconds*(x/videoHost.ActualWidth));

                                long seekPoint = (long) v;

                                _videoController.Position = TimeSpan.FromMilliseconds(seekPoint);
                                dragged = true;
                            }
                        }
                    }
                }
            };
        }

        public void ClearAllDrawing()
        {
            // Clears the drawings on every layer in all three windows.
            foreach (KeyValuePair<DrawControl, DrawingController> controller in _drawingControllers)
            {
                controller.Value.ClearAll();
            }
        }

        void ToolsButton_Click(object sender, RoutedEventArgs e)
        {
            // Panning is switched off first; the DrawingTool setter turns it back on only when the
            // Hand button selects Panning.
            foreach (MultiVideoWindowControl control in _videoWindowControls)
            {
                control.PanningEnabled = false;
            }


            ToggleButton button = (ToggleButton) sender;

            // Sway and Text are applied to the controllers right away, ahead of the selection
            // logic below, which can still change the tool.
            if (button.Equals(this._toolsGroupBox.SwayButton))
            {
                foreach (KeyValuePair<DrawControl, DrawingController> controller in _drawingControllers)
                {
                    controller.Value.DrawingTool = DrawingController.Tool.Sway;
                }

                this.DrawingTool = DrawingController.Tool.Sway;
            }
            
            if (button.Equals(this._toolsGroupBox.TextButton))
            {
                foreach (KeyValuePair<DrawControl, DrawingController> controller in _drawingControllers)
                {
                    controller.Value.DrawingTool = DrawingController.Tool.Text;
                }

                this.DrawingTool = DrawingController.Tool.Text;
            }

            // Any button except Clear ends drag seeking and sync, so Clear can act without leaving
            // the current tool.
            if (button != this._toolsGroupBox.ClearButton)
            {
                _dragSeekingEnabled = false;
                this.SyncTool = false;
            }
            this._toolsGroupBox.DeToggleAllButtonsExcept(button);

            // if we are un-checking a button, deselect current tool
            if (_lastPressedToolButton != null && button == _lastPressedToolButton)
            {
                if (button.IsChecked != null)
                {
                    if (!button.IsChecked.Value)
                    {
                        _lastPressedToolButton.IsChecked = false;
                        this.DrawingTool = DrawingController.Tool.None;
                    }
                }
            }

            // Clear is never stored as the last pressed button, so clicking it always enters this
            // block.
            if (_lastPressedToolButton != sender)
            {
                // New tool selection.
                #region Selecting New Tool
                if (button.Equals(this._toolsGroupBox.SelectButton))
                {
                    this.DrawingTool = DrawingController.Tool.MarchingAnts;
                }
                else if (button.Equals(this._toolsGroupBox.EraserButton))
                {
                    this.DrawingTool = DrawingController.Tool.Delete;
                }
                else if (button.Equals(this._toolsGroupBox.HandButton))
                {
                    this.DrawingTool = DrawingController.Tool.Panning;
                }
                else if (button.Equals(this._toolsGroupBox.TextButton))
                {
                    this.DrawingTool = DrawingController.Tool.Text;
                }
                else if (button.Equals(this._toolsGroupBox.LineButton))
                {
                    this.DrawingTool = DrawingController.Tool.Line;
                }
                else if (button.Equals(this._toolsGroupBox.CurveButton))
                {
                    this.DrawingTool = DrawingController.Tool.Freehand;
                }
                else if (button.Equals(this._toolsGroupBox.EllipseButton))
                {
                    this.DrawingTool = DrawingController.Tool.Ellipse;
                }
                else if (button.Equals(this._toolsGroupBox.RectangleButton))
                {
                    this.DrawingTool = DrawingController.Tool.Rectangle;
                }else if(button.Equals(this._toolsGroupBox.AngleButton))
                {
                    this.DrawingTool = DrawingController.Tool.Angle;
                }
                else if (button.Equals(this._toolsGroupBox.SwayButton))
                {
                    this.DrawingTool = DrawingController.Tool.Sway;
                }
                else if (button.Equals(this._toolsGroupBox.ClearButton))
                {
                    // Clear is pushed to every controller and the previous tool is then restored,
                    // so Clear acts once instead of staying selected.
                    DrawingController.Tool temp = this.DrawingTool;
                    this.DrawingTool = DrawingController.Tool.Clear;
                    this.DrawingTool = temp;

                    // The previous tool's button is checked again and Clear is unchecked, leaving
                    // the button of the tool in use as the checked one.
                    if (_lastPressedToolButton != null)
                    {
                        _lastPressedToolButton.IsChecked = true;
                    }
                    button.IsChecked = false;

                    // Sway and Text are set again after the restore, for the case where the
                    // previous button was one of them.
                    if (_lastPressedToolButton == _toolsGroupBox.SwayButton)
                    {
                        this.DrawingTool = DrawingController.Tool.Sway;
                    }

                    if (_lastPressedToolButton == _toolsGroupBox.TextButton)
                    {
                        this.DrawingTool = DrawingController.Tool.Text;
                    }
                }
                else if (button.Equals(this._toolsGroupBox.SyncTool))
                {
                    // Sync and Seek both enable drag seeking and drop the drawing tool; they
                    // differ only in which flag they set.
                    this._dragSeekingEnabled = true;
                    this.DrawingTool = DrawingController.Tool.None;
                    this.SyncTool = true;
                    this.SeekTool = false;
                }
                else if (button.Equals(this._toolsGroupBox.SeekTool))
                {
                    this._dragSeekingEnabled = true;
                    this.SyncTool = false;
                    this.SeekTool = true;
                    this.DrawingTool = DrawingController.Tool.None;
                }
                else // None
                {
                    this.DrawingTool = DrawingController.Tool.None;
                }

                #endregion
            }

            // Unchecking the active button clears the record; any other button except Clear
            // becomes the active one; for example, clicking Line twice first selects Line, then
            // sets the tool to None and leaves no active button.
            if (button == _lastPressedToolButton && button.IsChecked != null && !button.IsChecked.Value)
            {
                _lastPressedToolButton = null;
            }
            else if (button != this._toolsGroupBox.ClearButton)
            {
                _lastPressedToolButton = button;
            }

            // This can switch sync off again, for example when the Sync button is pressed outside
            // the two-swing view.
            this.UpdateSyncToolState();
        }

        public void SetButtonsEnabled(bool b)
        {
            // Disabling the toolbar also closes every tool, and sync availability is re-checked in
            // both cases.
            this._guiTools.IsButtonsEnabled(b);
            if (!b)
            {
                this.CloseTools();
            }
            this.UpdateSyncToolState();
        }

        #region Nested type: VideoToolChangedDelegate

        public delegate void VideoToolChangedDelegate(DrawingController.Tool previousTool,
                                                      DrawingController.Tool newTool);

        #endregion
    }
}
