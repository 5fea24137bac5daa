/*
 * Keeps one current drawing tool, color and line thickness for a set of registered video viewports
 * and copies every change into each of them. Tool choices come from the toggle properties, the
 * three tool groups, the viewports themselves and the viewport model's hit-test stream. All of
 * them pass through the DrawingTool setter, which pushes the tool out, adjusts hit testing and
 * transparency, and raises the derived enabled flags. Viewports report undoable actions back;
 * these go into separate lists for real-time capture and playback, chosen by the current system
 * state. Button visibility comes from product feature streams held in property helpers that are
 * disposed with the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using MelraLin.WPF.Controls.Drawing;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;

using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class DrawingToolsVM : ReactiveObject, IDrawingToolsVM, IDisposable
    {
        #region members

        /// <summary>
        /// Source of the hit-test stream watched in the constructor, and target of the hit-test and
        /// transparency switches made when the tool changes.
        /// </summary>
        private readonly IMotionCaptureViewPortModel _motionCaptureViewPortModel;
        /// <summary>
        /// Holds the subscriptions made in the constructor so that Dispose can release them in one
        /// call.
        /// </summary>
        private readonly DisposableGroup _subjects = new DisposableGroup();
        private readonly ISystemStateModel _systemStateModel;
        private readonly ISettingsModel _settingsModel;

        /// <summary>
        /// Registered viewports, one view model per key; AddViewPort keeps the first registration
        /// for a key. The dictionary is also the lock object for every read and write of it.
        /// </summary>
        private readonly Dictionary<ViewPort, IVideoViewVM> _viewPorts = new();

        /// <summary>
        /// Undo entries made during playback, oldest first. GetUndoHistory picks this list or the
        /// capture list below by system state, so undo only reaches drawings made in the current
        /// state.
        /// </summary>
        private readonly List<UndoEntry> _undoHistoryPlayback = new();
        private readonly List<UndoEntry> _undoHistoryCapture = new();
        #endregion// members

        #region construction

        /// <summary>
        /// Order matters here: color, tool and thickness are set before any viewport is registered,
        /// so their setters reach no viewport, and AddViewPort seeds each viewport later. The sport
        /// and product models are only read in this constructor and are not kept.
        /// </summary>
        public DrawingToolsVM(IMotionCaptureViewPortModel motionCaptureViewPortModel,
                            ISportActivityModel sportActivityModel,
                            ISystemStateModel systemStateModel,
                            ILicensedProductModel productModel,
                            ISettingsModel settingsModel,
                            ISchedulers schedulers)
        {
            _motionCaptureViewPortModel = motionCaptureViewPortModel
                                          ?? throw new ArgumentNullException(nameof(motionCaptureViewPortModel));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));


            ArgumentNullException.ThrowIfNull(sportActivityModel, nameof(sportActivityModel));
            ArgumentNullException.ThrowIfNull(productModel, nameof(productModel));

            // The undo list in use depends on the state, so CanUndo has to be raised again
            // whenever the state changes.
            _systemStateModel.SystemStateChanged += WorkModelOnSystemStateChanged;

            // Restores the saved color; the setter passes the same value back to settings through
            // UpdateAndSaveIfNeeded.
            DrawingColor = _settingsModel.General.DrawingToolColor.ToWindowsColor();
            // This assignment does nothing, because the tool field already starts as Select and
            // the setter acts only on a real change, so no events fire.
            DrawingTool = DefaultTool;
            // With no viewports yet, the 2.5 width that Medium maps to reaches none; new viewports
            // get a fixed 2.5 in AddViewPort.
            DrawingThickness = DrawingToolsLineThicknessEnum.Medium;

            LineToolsGroupVM = new LineToolsGroupVM();
            // Picking a tool inside any group sets the current tool at once, whether or not that
            // group's enabled flag is set.
            LineToolsGroupVM.SelectedToolChanged += tool =>
                                                    {
                                                        DrawingTool = tool;
                                                    };
            ArrowToolsGroupVM = new ArrowToolsGroupVM();
            ArrowToolsGroupVM.SelectedToolChanged += tool =>
                                                     {
                                                         DrawingTool = tool;
                                                     };
            MeasureToolsGroupVM = new MeasureToolsGroupVM();
            MeasureToolsGroupVM.SelectedToolChanged += tool =>
                                                       {
                                                           DrawingTool = tool;
                                                       };

            // The subscription that feeds OnSportChanged is added to the group so that it ends
            // with Dispose.
            _subjects.Add(sportActivityModel.Sport.SubCatchLog(OnSportChanged));


            // Each feature stream becomes a read-only property through ToProperty, and the helper
            // raises the matching property change whenever the stream emits. Each helper is also
            // placed in the subscription group.
            _isSelectVisibleProp = productModel.Features.DrawingTools.IsSelectVisible
                                                 .ToProperty(this, vm => vm.IsSelectVisible)
                                                 .AddTo(_subjects);

            _isUndoVisibleProp = productModel.Features.DrawingTools.IsUndoVisible
                                               .ToProperty(this, vm => vm.IsUndoVisible)
                                               .AddTo(_subjects);

            _isEraserVisibleProp = productModel.Features.DrawingTools.IsEraserVisible
                                                 .ToProperty(this, vm => vm.IsEraserVisible)
                                                 .AddTo(_subjects);

            _isTrashVisibleProp = productModel.Features.DrawingTools.IsTrashVisible
                                                .ToProperty(this, vm => vm.IsTrashVisible)
                                                .AddTo(_subjects);

            _isLineVisibleProp = productModel.Features.DrawingTools.IsLineVisible
                                               .ToProperty(this, vm => vm.IsLineVisible)
                                               .AddTo(_subjects);

            _isArrowsVisibleProp = productModel.Features.DrawingTools.IsArrowsVisible
                                                 .ToProperty(this, vm => vm.IsArrowsVisible)
                                                 .AddTo(_subjects);

            _isFreeHandVisibleProp = productModel.Features.DrawingTools.IsFreeHandVisible
                                                   .ToProperty(this, vm => vm.IsFreeHandVisible)
                                                   .AddTo(_subjects);

            _isCircleVisibleProp = productModel.Features.DrawingTools.IsCircleVisible
                                                 .ToProperty(this, vm => vm.IsCircleVisible)
                                                 .AddTo(_subjects);

            _isRectangleVisibleProp = productModel.Features.DrawingTools.IsRectangleVisible
                                                    .ToProperty(this, vm => vm.IsRectangleVisible)
                                                    .AddTo(_subjects);

            _isSwayFigureVisibleProp = productModel.Features.DrawingTools.IsSwayFigureVisible
                                                     .ToProperty(this, vm => vm.IsSwayFigureVisible)
                                                     .AddTo(_subjects);

            _isAngleVisibleProp = productModel.Features.DrawingTools.IsAngleVisible
                                                .ToProperty(this, vm => vm.IsAngleVisible)
                                                .AddTo(_subjects);

            _isTextVisibleProp = productModel.Features.DrawingTools.IsTextVisible
                                               .ToProperty(this, vm => vm.IsTextVisible)
                                               .AddTo(_subjects);

            _isMeasureVisibleProp = productModel.Features.DrawingTools.IsMeasureVisible
                                                  .ToProperty(this, vm => vm.IsMeasureVisible)
                                                  .AddTo(_subjects);

            // UndoDrawing handles the missing-list and empty-list cases itself and logs them.
            UndoDrawingCommand = new DelegateCommand(UndoDrawing);

            // When the viewport model turns hit testing back on, the tool returns to Select.
            // Values are observed on the UI dispatcher, so the DrawingTool setter and its
            // notifications run there. The flag skips AdjustViewPortHitTests during this reset, so
            // the tool change does not call back into the viewport model, and viewport tool
            // reports are ignored meanwhile.
            _motionCaptureViewPortModel.IsHitTestVisible
                                       .ObserveOn(schedulers.UiDispatcher)
                                       .Subscribe(isHitTestVisible =>
                                            {
                                                if (isHitTestVisible)
                                                {
                                                    // The finally clears the flag even if a setter or
                                                    // handler throws. If the flag stayed set, later tool
                                                    // changes would no longer adjust hit testing.
                                                    try
                                                    {
                                                        _isUpdatingFromViewPort = true;
                                                        DrawingTool = DefaultTool;
                                                    }
                                                    finally
                                                    {
                                                        _isUpdatingFromViewPort = false;
                                                    }
                                                }
                                            })
                                       .AddTo(_subjects);
        }
        #endregion// construction

        #region IDisposable

        private bool _isDisposed = false;

        /// <summary>
        /// Second and later calls return at once. The flag is set in finally, so a throw during
        /// cleanup still marks the object disposed, and AdjustViewPortHitTests then stops touching
        /// the viewport model.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _systemStateModel.SystemStateChanged -= WorkModelOnSystemStateChanged;

                _isSelectVisibleProp.Dispose();
                _isUndoVisibleProp.Dispose();
                _isEraserVisibleProp.Dispose();
                _isTrashVisibleProp.Dispose();
                _isLineVisibleProp.Dispose();
                _isArrowsVisibleProp.Dispose();
                _isFreeHandVisibleProp.Dispose();
                _isCircleVisibleProp.Dispose();
                _isRectangleVisibleProp.Dispose();
                _isSwayFigureVisibleProp.Dispose();
                _isAngleVisibleProp.Dispose();
                _isTextVisibleProp.Dispose();
                _isMeasureVisibleProp.Dispose();

                _subjects.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
        #endregion// IDisposable

        /// <summary>
        /// The constructor's SelectedToolChanged handler is attached only to the instance created
        /// there; the group-enabled setter reads SelectedTool from whatever instance this property
        /// holds.
        /// </summary>
        public IDrawingToolsGroupVM LineToolsGroupVM
        {
            get;
            set;
        }

        public IDrawingToolsGroupVM ArrowToolsGroupVM
        {
            get;
            set;
        }

        public IDrawingToolsGroupVM MeasureToolsGroupVM
        {
            get;
            set;
        }

        /// <summary>
        /// Tool used at start, after the hit-test reset, for every newly added viewport, and as the
        /// fallback in ToggleDrawingTool.
        /// </summary>
        private const DrawingTool DefaultTool = DrawingTool.Select;

        #region IDrawingToolsButtonVM

        /// <summary>
        /// Each Is...Enabled toggle is derived from DrawingTool. Setting it to true selects that
        /// tool; setting it to false is ignored and leaves the current tool as it is. The
        /// DrawingTool setter raises the change for all of these toggles.
        /// </summary>
        public bool IsSelectEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Select;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Select;
                }
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isSelectVisibleProp;

        public bool IsSelectVisible
        {
            get
            {
                return _isSelectVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isUndoVisibleProp;

        public bool IsUndoVisible
        {
            get
            {
                return _isUndoVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isEraserVisibleProp;

        public bool IsEraserVisible
        {
            get
            {
                return _isEraserVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isTrashVisibleProp;

        public bool IsTrashVisible
        {
            get
            {
                return _isTrashVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isLineVisibleProp;

        public bool IsLineVisible
        {
            get
            {
                return _isLineVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isArrowsVisibleProp;

        public bool IsArrowsVisible
        {
            get
            {
                return _isArrowsVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isFreeHandVisibleProp;

        public bool IsFreeHandVisible
        {
            get
            {
                return _isFreeHandVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isCircleVisibleProp;

        public bool IsCircleVisible
        {
            get
            {
                return _isCircleVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isRectangleVisibleProp;

        public bool IsRectangleVisible
        {
            get
            {
                return _isRectangleVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isSwayFigureVisibleProp;

        public bool IsSwayFigureVisible
        {
            get
            {
                // True only when the product feature is on and the sport is Golf or Tennis. For
                // example, feature on with Tennis gives true, and feature on with any other sport
                // gives false. No helper tracks ShowSwayTool, so OnSportChanged raises this name
                // itself.
                return _isSwayFigureVisibleProp.Value && ShowSwayTool;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isAngleVisibleProp;

        public bool IsAngleVisible
        {
            get
            {
                return _isAngleVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isTextVisibleProp;

        public bool IsTextVisible
        {
            get
            {
                return _isTextVisibleProp.Value;
            }
        }

        private readonly ObservableAsPropertyHelper<bool> _isMeasureVisibleProp;

        public bool IsMeasureVisible
        {
            get
            {
                return _isMeasureVisibleProp.Value;
            }
        }

        public bool IsEraserEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Eraser;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Eraser;
                }
            }
        }

        public bool IsAngleEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Angle;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Angle;
                }
            }
        }

        public bool IsCircleEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Circle;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Circle;
                }
            }
        }

        public bool IsRectangleEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Rectangle;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Rectangle;
                }
            }
        }

        /// <summary>
        /// The sway button maps to the Ellipse tool.
        /// </summary>
        public bool IsSwayEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Ellipse;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Ellipse;
                }
            }
        }

        public bool IsTextEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Text;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Text;
                }
            }
        }

        public bool IsFreehandEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.FreeDraw;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.FreeDraw;
                }
            }
        }

        public bool IsZoomEnabled
        {
            get
            {
                return DrawingTool == DrawingTool.Zoom;
            }
            set
            {
                if (value)
                {
                    DrawingTool = DrawingTool.Zoom;
                }
            }
        }

        private bool _isLineToolGroupEnabled;

        /// <summary>
        /// Enabling the group selects the tool the group currently has selected. Disabling only
        /// clears the flag and leaves the current tool unchanged.
        /// </summary>
        public bool IsLineToolGroupEnabled
        {
            get
            {
                return _isLineToolGroupEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isLineToolGroupEnabled, value);
                //// If the line tool is being enabled,    set the drawing mode the the current SELECTED tool in the line group
                if (value)
                {
                    DrawingTool = LineToolsGroupVM.SelectedTool.Tool;
                }
            }
        }

        private bool _isArrowToolGroupEnabled;

        public bool IsArrowToolGroupEnabled
        {
            get
            {
                return _isArrowToolGroupEnabled;
            }
            set
            {
                // Unlike the line and measure groups, this group ignores every set, true or false,
                // while the arrows feature is hidden, so its flag keeps its old value.
                if (!IsArrowsVisible)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _isArrowToolGroupEnabled, value);
                //// If the arrow tool is being enabled,    set the drawing mode the the current SELECTED tool in the arrow group
                if (value)
                {
                    DrawingTool = ArrowToolsGroupVM.SelectedTool.Tool;
                }
            }
        }

        private bool _isMeasureToolGroupEnabled;

        public bool IsMeasureToolGroupEnabled
        {
            get
            {
                return _isMeasureToolGroupEnabled;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isMeasureToolGroupEnabled, value);
                //// If the measure tool is being enabled,     set the drawing mode the the current SELECTED tool in the measure group
                if (value)
                {
                    DrawingTool = MeasureToolsGroupVM.SelectedTool.Tool;
                }
            }
        }

        /// <summary>
        /// Set only by OnSportChanged; the Reactive attribute raises its own change notification.
        /// </summary>
        [Reactive]
        public bool ShowSwayTool
        {
            get; private set;
        }

        public bool CanUndo
        {
            get
            {
                // Reads the list for the current state. In None the list is null, and a null count
                // compared with 0 gives false. Any state that GetUndoHistory does not list makes
                // it throw.
                return GetUndoHistory(_systemStateModel.SystemState)?.Count > 0;
            }
        }

        #endregion// IDrawingToolsVM

        #region Methods

        private void WorkModelOnSystemStateChanged(SystemStateEnum currentState)
        {
            this.RaisePropertyChanged(nameof(CanUndo));
        }

        private void OnSportChanged(MelraLin.DomainModel.Core.SportEnum sportEnum)
        {
            // Golf or Tennis gives true; every other sport gives false.
            ShowSwayTool = sportEnum == MelraLin.DomainModel.Core.SportEnum.Golf || sportEnum == MelraLin.DomainModel.Core.SportEnum.Tennis;
            this.RaisePropertyChanged(nameof(IsSwayFigureVisible));
        }

        /// <summary>
        /// Runs the action for each registered viewport under the same lock AddViewPort uses. A
        /// viewport added at the same time is therefore either seen fully seeded or not seen at
        /// all. The action runs while the lock is held.
        /// </summary>
        private void ForAllViewPorts(Action<IVideoViewVM> act)
        {
            lock (_viewPorts)
            {
                foreach (var kvp in _viewPorts)
                {
                    act(kvp.Value);
                }
            }
        }
        #endregion// Methods

        #region IDrawingToolsVM

        public ICommand ClearDrawingsCommand
        {
            get
            {
                // Created lazily on first read and reused afterwards.
                return _clearDrawingsCommand ?? (_clearDrawingsCommand = new DelegateCommand(ClearDrawings));
            }
        }

        public ICommand UndoDrawingCommand
        {
            get;
        }

        public Color DrawingColor
        {
            get
            {
                return _drawingColor;
            }
            set
            {
                // The value goes to settings on every set, even when it is unchanged, before the
                // change notification. The push to all viewports also runs on every set.
                _settingsModel.General.UpdateAndSaveIfNeeded(v => v.DrawingToolColor, value.FromWindowsColor());
                this.RaiseAndSetIfChanged(ref _drawingColor, value);
                ForAllViewPorts(a =>
                                {
                                    a.DrawingColor = value;
                                });
            }
        }

        public DrawingToolsLineThicknessEnum DrawingThickness
        {
            get
            {
                return _drawingThickness;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _drawingThickness, value);
                // Maps the level to a stroke width: Thin 1.0, Medium 2.5, Thick 5.0. The width is
                // pushed to every viewport on each set, even when the level is unchanged. A value
                // outside these three throws after it has been stored.
                switch (value)
                {
                    case DrawingToolsLineThicknessEnum.Thin:
                        {
                            ForAllViewPorts(a =>
                                            {
                                                a.DrawingThickness = 1.0;
                                            });
                            break;
                        }

                    case DrawingToolsLineThicknessEnum.Medium:
                        {
                            ForAllViewPorts(a =>
                                            {
                                                a.DrawingThickness = 2.5;
                                            });
                            break;
                        }

                    case DrawingToolsLineThicknessEnum.Thick:
                        {
                            ForAllViewPorts(a =>
                                            {
                                                a.DrawingThickness = 5.0;
                                            });
                            break;
                        }

                    default:
                        {
                            throw new ArgumentOutOfRangeException(nameof(value));
                        }
                }
            }
        }

        private Color _drawingColor;

        public DrawingTool DrawingTool
        {
            get
            {
                return _drawingTool;
            }
            set
            {
                // Everything below runs only on a real change, so assigning the current tool again
                // does nothing. The order is: store and notify, push to the viewports, adjust the
                // viewport model unless a hit-test reset is running, raise the derived toggles,
                // then fire DrawingToolChanged.
                if (_drawingTool != value)
                {
                    this.RaiseAndSetIfChanged(ref _drawingTool, value);
                    ForAllViewPorts(a =>
                                    {
                                        a.DrawingTool = value;
                                    });

                    if (!_isUpdatingFromViewPort)
                    {
                        AdjustViewPortHitTests(value);
                    }

                    // Every toggle is computed from the tool, so all of them are raised. Going
                    // from Circle to Text, for example, turns IsCircleEnabled false and
                    // IsTextEnabled true, and the rest stay false.
                    this.RaisePropertyChanged(nameof(IsSelectEnabled));
                    this.RaisePropertyChanged(nameof(IsEraserEnabled));
                    this.RaisePropertyChanged(nameof(IsAngleEnabled));
                    this.RaisePropertyChanged(nameof(IsCircleEnabled));
                    this.RaisePropertyChanged(nameof(IsRectangleEnabled));
                    this.RaisePropertyChanged(nameof(IsTextEnabled));
                    this.RaisePropertyChanged(nameof(IsFreehandEnabled));
                    this.RaisePropertyChanged(nameof(IsZoomEnabled));
                    this.RaisePropertyChanged(nameof(IsSwayEnabled));

                    DrawingToolChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Fires once per actual tool change, after the viewports and toggles have been updated.
        /// </summary>
        public event Action<DrawingTool> DrawingToolChanged;

        /// <summary>
        /// A key that is already registered is ignored, and its handlers are not attached again. A
        /// new viewport is seeded with the current color, the default tool and a 2.5 width before
        /// it is stored, all under the lock. Handlers are detached before they are attached, so a
        /// view model registered under two keys still gets only one of each.
        /// </summary>
        public void AddViewPort(ViewPort viewPort, IVideoViewVM videoView)
        {
            lock (_viewPorts)
            {
                if (_viewPorts.ContainsKey(viewPort))
                {
                    return;
                }

                videoView.DrawingColor = _drawingColor;
                videoView.DrawingTool = DefaultTool;
                videoView.DrawingThickness = 2.5;

                _viewPorts.Add(viewPort, videoView);
            }

            videoView.UndoActionAdded -= OnUndoActionAdded;
            videoView.UndoActionAdded += OnUndoActionAdded;

            videoView.OnToolChanged -= VideoViewOnOnToolChanged;
            videoView.OnToolChanged += VideoViewOnOnToolChanged;
        }

        /// <summary>
        /// A tool chosen inside a viewport becomes the current tool, and the setter then pushes it
        /// to every registered viewport. During the hit-test reset these reports are ignored.
        /// </summary>
        private void VideoViewOnOnToolChanged(DrawingTool drawingTool)
        {
            if (!_isUpdatingFromViewPort)
            {
                DrawingTool = drawingTool;
            }
        }

        /// <summary>
        /// The entry goes to the list of the state that is current when the action is reported. In
        /// None there is no list, so the entry is dropped and an error is logged.
        /// </summary>
        private void OnUndoActionAdded(object owner, string name, Action undoAction)
        {
            var state = _systemStateModel.SystemState;
            var entry = new UndoEntry(name, undoAction, owner);
            var history = GetUndoHistory(state);
            if (history == null)
            {
                Log.VM.Error("No undo history in state: " + state);
                return;
            }

            history.Add(entry);

            this.RaisePropertyChanged(nameof(CanUndo));

            const int maximumUndoFrames = 100;
            // The limit is checked after adding. With 99 entries, a new one makes 100, which meets
            // the limit, so the oldest is removed and 99 remain. The list therefore holds at most
            // 99 entries after each add.
            if (history.Count >= maximumUndoFrames)
            {
                history.RemoveAt(0);
            }

            Log.VM.Debug($"Added undo action #{history.Count} for {state}: {name}" );
        }

        /// <summary>
        /// RealTime maps to the capture list, Playback to the playback list, and None to null; any
        /// other value throws. Callers treat null as meaning there is no undo in that state.
        /// </summary>
        private List<UndoEntry> GetUndoHistory(SystemStateEnum state)
        {
            switch (state)
            {
                case SystemStateEnum.RealTime:
                    {
                        return _undoHistoryCapture;
                    }
                case SystemStateEnum.Playback:
                    {
                        return _undoHistoryPlayback;
                    }
                case SystemStateEnum.None:
                    {
                        return null;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }
        }
        #region Reset

        /// <summary>
        /// Goes through the setter. If the tool was not Select, the viewports, hit testing and
        /// toggles follow; if it already was, nothing happens.
        /// </summary>
        public void Reset()
        {
            DrawingTool = DrawingTool.Select;
        }
        #endregion// Reset

        #region ToggleDrawingTool

        public void ToggleDrawingTool(DrawingTool tool)
        {
            // Choosing the active tool again returns to Select. With Circle active, for example,
            // Circle gives Select and Text gives Text; Select while Select is active stays Select.
            DrawingTool = tool == DrawingTool ? DrawingTool.Select : tool;
        }
        #endregion// ToggleDrawingTool

        #region ClearDrawings

        private ICommand _clearDrawingsCommand;

        /// <summary>
        /// Clears the drawings in every viewport, but empties only the undo list of the current
        /// state; the other state's list keeps its entries. In None no list is cleared.
        /// </summary>
        private void ClearDrawings()
        {
            Log.VM.Debug("Clearing all drawings.");
            ForAllViewPorts(a => a.ClearDrawings());

            // Clear the undo history of the current state
            GetUndoHistory(_systemStateModel.SystemState)?.Clear();

            this.RaisePropertyChanged(nameof(CanUndo));
        }
        #endregion// ClearDrawings

        #region UndoDrawing

        /// <summary>
        ///     Undo the last drawing action of the current system state.
        /// </summary>
        private void UndoDrawing()
        {
            var state = _systemStateModel.SystemState;
            var history = GetUndoHistory(state);
            if(history == null)
            {
                // CanUndo is raised on these early exits too, so bound controls can refresh
                // against the missing or empty list.
                this.RaisePropertyChanged(nameof(CanUndo));
                Log.VM.Error("Can't undo in state: " + state);
                return;
            }

            if (history.Count == 0)
            {
                this.RaisePropertyChanged(nameof(CanUndo));
                Log.VM.Warn("Nothing to undo.");
                return;
            }

            // Takes the newest entry. It is removed and CanUndo is raised before the action runs,
            // so an action that throws is logged and stays removed; the next undo moves on to the
            // entry before it.
            var entry = history.Last();

            try
            {
                history.Remove(entry);
                this.RaisePropertyChanged(nameof(CanUndo));
                entry.UndoAction();

                Log.VM.Debug($"Undo completed: action ({entry.Name}), state({state}), history({history.Count}" +
                        $" remaining)");
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, $"Failed to undo drawing: action ({entry.Name}), state({state}), history({history.Count}" +
                                $" remaining)");
            }
        }
        #endregion// UndoDrawing

        /// <summary>
        /// Any tool other than Select turns hit testing off and transparency on. Select turns
        /// transparency off but leaves hit testing as it is. Hit testing comes back on through the
        /// viewport model, whose stream then resets the tool in the constructor's subscription.
        /// </summary>
        private void AdjustViewPortHitTests(DrawingTool drawingTool)
        {
            if (_isDisposed || _motionCaptureViewPortModel == null)
            {
                return;
            }

            // HitTest is turned off for every tool but Select
            if (drawingTool != DrawingTool.Select)
            {
                _motionCaptureViewPortModel.SetIsHitTestVisible(false);
            }

            // Transparency is enabled for every tool but Select.
            _motionCaptureViewPortModel.SetIsTransparencyEnabled(drawingTool != DrawingTool.Select);
        }
        #endregion// Methods

        private DrawingToolsLineThicknessEnum _drawingThickness;

        /// <summary>
        /// True only during the hit-test reset in the constructor's subscription.
        /// </summary>
        private bool _isUpdatingFromViewPort;

        /// <summary>
        /// Starts as Select, matching DefaultTool, which is why the constructor's assignment of
        /// DefaultTool causes no change.
        /// </summary>
        private DrawingTool _drawingTool = DrawingTool.Select;

        /// <summary>
        /// Pairs an undo action with the name used in log messages and the object that reported it;
        /// entries are compared by reference when removed from a list.
        /// </summary>
        private sealed class UndoEntry
        {
            public UndoEntry(string name, Action undoAction, object owner)
            {
                Name = name;
                UndoAction = undoAction;
                Owner = owner;
            }

            public string Name { get; }
            public Action UndoAction { get; }
            private object Owner { get; }
        }
    }
}
