/*
 * Drives an analysis screen with two video viewports, A and B. It turns the chosen analysis view
 * mode, the system state and the screen layout into viewport visibility, opacity, interaction
 * flags, linked or unlinked playback and the number of camera angles each viewport shows. The
 * constructor wires most of this up as ReactiveUI change streams, so setting AnalysisViewMode,
 * SelectedScreenLayout, Mode or MultiViewMode re-runs helpers such as RefreshAvailableViewAngles,
 * UpdateCanInteract and UpdateLinkedPlayback. Dropping a take or supported files opens a take into
 * viewport A or B, and files are imported first through an import worker. Saved layout favorites
 * rewrite the view mode, angle layout, data box layout and camera order, and Dispose releases
 * handlers and subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autofac.Features.AttributeFilters;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Playback;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Layout;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Windows;
using DragDropEffects = TelnoRen.Model.Interfaces.Interaction.DragDrop.DragDropEffects;
using DropTargetAdornerType = TelnoRen.Model.Interfaces.Interaction.DragDrop.DropTargetAdornerType;

namespace TelnoRen.ViewModel.Analysis
{
	public sealed partial class MultiViewVM : ReactiveUI.ReactiveObject, IMultiViewVM
	{
		/// <summary>
		/// These names are compared against IDropInfo.VisualElementName. The quick start and layout
		/// root targets are treated the same as viewport A in UpdateDragInfo, Drop and
		/// ImportFilesAsync.
		/// </summary>
		private const string ViewPortAElementName = "ViewPortA";
		private const string ViewPortBElementName = "ViewPortB";
		private const string QuickStartElementName = "QuickStartGrid";
		private const string LayoutRootElementName = "LayoutRoot";

		/// <summary>
		/// These are the layout items for one to four cameras. EnableDisableViewButtons toggles
		/// IsEnabled on the 2, 3 and 4 camera items. The 1 camera item is enabled in the
		/// constructor and is not switched off here.
		/// </summary>
		private readonly ScreenLayoutItemVM _1CameraScreenLayoutItem;
		private readonly ScreenLayoutItemVM _2CamerasScreenLayoutItem;
		private readonly ScreenLayoutItemVM _3CamerasScreenLayoutItem;
		private readonly ScreenLayoutItemVM _4CamerasScreenLayoutItem;
		private readonly ICaptureModel _captureModel;
		private readonly IPlaybackModel _playbackModel;
		private readonly ISettingsModel _settingsModel;
		private readonly IWorkModel _workModel;
		private IViewModeEntryVM _analysisViewMode;
		private bool _cameraLayoutEnabled;
		private bool _canInteractWithViewPortA;
		private bool _canInteractWithViewPortB;
		private bool _enableDropZoneA;
		private bool _enableDropZoneB;
		private bool _fillEnabled;
		private bool _hideDataboxes;
		private bool _isDraggingViewPortA;
		private bool _isDraggingViewPortB;
		/// <summary>
		/// Backs IsUnlinkedPlayback and holds the negation of the playback model's linked flag.
		/// </summary>
		private readonly ObservableAsPropertyHelper<bool> _isUnlinkedPlaybackProp;
		private bool _isViewPortASelected;
		private bool _isViewPortBSelected;
		private AnalysisModeEnum _mode;
		private MultiViewModeEnum _multiViewMode;
		private double _opacityBlendValue;
		private double _opacitySliderValue;
		/// <summary>
		/// Created lazily on the first read of PlayPauseCommand.
		/// </summary>
		private ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _playPauseCommand;
		private IScreenLayoutItemVM _selectedScreenLayout;
		/// <summary>
		/// Nullable. The setter acts only when the stored value actually changes.
		/// </summary>
		private ViewPort? _selectedViewPort;
		private bool _showDropZoneA;
		private bool _showDropZoneB;
		private bool _showLaunchMonitorView;
		private bool _showQuickStartMenu;
		/// <summary>
		/// Collects subscriptions made in the constructor and in ApplyFavoriteLayout, so Dispose
		/// can release them together.
		/// </summary>
		private readonly DisposableGroup _subscriptions = new();
		private bool _isDisposed;
		/// <summary>
		/// The last value seen on the capture model's CurrentState stream. PlayPause acts only
		/// while this is None.
		/// </summary>
		private CaptureModelState _currentState;
		private readonly ISystemStateModel _systemStateModel;
		private readonly IBookmarksVM _bookmarksVM;
		private readonly ISchedulers _schedulers;
		private readonly DatabaseImportWorkerFactory _databaseImportWorkerFactory;
		private readonly IActiveStudentService _activeStudentService;
		private readonly ViewModeEntryVM _viewModeEntryOverlay;
		private readonly ViewModeEntryVM _viewModeEntrySingleSwing;
		private readonly ViewModeEntryVM _viewModeEntryDataCentric;
		private readonly ViewModeEntryVM _viewModeEntryCompare;
		private readonly ViewModeEntryVM _viewModeEntryDetailed;
		/// <summary>
		/// Hold the last view mode chosen while in Capture and while in Playback. They are seeded
		/// from the GUI settings in the constructor, and setting them through their properties
		/// writes the mode back to those settings.
		/// </summary>
		private IViewModeEntryVM _previousBufferingMode;
		private IViewModeEntryVM _previousPlaybackMode;
		private readonly ObservableAsPropertyHelper<bool> _isCaptureBufferingProp;
		private readonly IMessageDialogService _messageDialogService;

		public MultiViewVM(
			IWorkModel workModel,
			ICaptureModel captureModel,
			IPlaybackModel playbackModel,
			LessonScreenCaptureModel lessonScreenCaptureModel,
			ISettingsModel settingsModel,
			IBookmarksVM bookmarksVM,
			IAnalysisViewModeModel analysisViewModeModel,
			IViewPortStatusPanelVMs viewPortStatusPanelVMs,
			ISystemStateModel systemStateModel,
			IDataBoxesVM dataBoxesVM,
			IMotionCaptureSettingsModel motionCaptureSettingsModel,
			IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
			IMotionCaptureToolsMenuVM motionCaptureToolsMenuVM,
			ISchedulers schedulers,
			[KeyFilter(ViewPort.A)] IVideoViewVM videoViewA,
			[KeyFilter(ViewPort.B)] IVideoViewVM videoViewB,
			ICaptureOptionsVM captureOptions,
			ICaptureCountdownTriggerVM countdownTriggerVM,
			IQuickStartPanelVM quickStartPanelVM,
			DatabaseImportWorkerFactory databaseImportWorkerFactory,
			IFeatureFlagsModel featureFlagsModel,
			IUserWeightModel userWeightModel,
			ISettingsVM settingsVM,
			ILayoutFavoritesModel layoutFavoritesModel,
			IActiveStudentService activeStudentService,
			IMessageDialogService messageDialogService
		)
		{
			_messageDialogService = messageDialogService;
			// These arguments are only null-checked here. The assignments below that use ?? throw
			// both check and store their argument.
			ArgumentNullException.ThrowIfNull(bookmarksVM);
			ArgumentNullException.ThrowIfNull(databaseImportWorkerFactory);
			ArgumentNullException.ThrowIfNull(motionCaptureCoMSettingsModel);
			ArgumentNullException.ThrowIfNull(schedulers);
			ArgumentNullException.ThrowIfNull(activeStudentService);
			_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
			_captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
			_playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
			_settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
			_settingsModel = settingsModel;
			_systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
			VideoViewA = videoViewA;
			VideoViewB = videoViewB;
			CaptureOptions = captureOptions;
			CountdownTriggerVM = countdownTriggerVM;
			// Both viewports start fully opaque. Setting OpacitySliderValue to 0.5 then writes
			// "50%" to both labels and drops viewport B to opacity 0.5, while A stays at 1.0.
			VideoViewA.Opacity = 1.0;
			VideoViewB.Opacity = 1.0;
			OpacitySliderValue = 0.5;
			MotionCaptureMenuMargin = new(0);

			// Only the single camera layout starts enabled. The others are enabled later by
			// EnableDisableViewButtons, once the maximum angle count is known.
			_1CameraScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Cameras1, "1 Camera") { IsEnabled = true };
			_2CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Cameras2, "2 Cameras");
			_3CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Cameras3, "3 Cameras");
			_4CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Cameras4, "4 Cameras");

			AngleModes = new ObservableCollection<IScreenLayoutItemVM>
			{
				_1CameraScreenLayoutItem,
				_2CamerasScreenLayoutItem,
				_3CamerasScreenLayoutItem,
				_4CamerasScreenLayoutItem,
			};

			// Each entry gets the feature flags and the system state model. The AnalysisViewMode
			// setter reads their Visibility to choose a fallback when it is given null.
			_viewModeEntrySingleSwing = new ViewModeEntryVM(ViewMode.SingleSwing, featureFlagsModel, systemStateModel);
			_viewModeEntryDataCentric = new ViewModeEntryVM(ViewMode.DataCentric, featureFlagsModel, systemStateModel);
			_viewModeEntryCompare = new ViewModeEntryVM(ViewMode.Compare, featureFlagsModel, systemStateModel);
			_viewModeEntryOverlay = new ViewModeEntryVM(ViewMode.Overlay, featureFlagsModel, systemStateModel);
			_viewModeEntryDetailed = new ViewModeEntryVM(ViewMode.Detailed, featureFlagsModel, systemStateModel);

			// The order here matters, because the AnalysisViewMode setter falls back to the first
			// visible entry. Single Swing wins whenever it is visible.
			AnalysisViewModes = new ObservableCollection<IViewModeEntryVM>
			{
				_viewModeEntrySingleSwing,
				_viewModeEntryDataCentric,
				_viewModeEntryCompare,
				_viewModeEntryOverlay,
				_viewModeEntryDetailed
			};

			// Restores the view modes last chosen in playback and in buffering from the GUI
			// settings.
			_previousPlaybackMode = this.GetViewModeFromEnum(settingsModel.Gui.ViewModePlayback);
			_previousBufferingMode = this.GetViewModeFromEnum(settingsModel.Gui.ViewModeBuffering);
			QuickStart = quickStartPanelVM;
			ViewPortStatusPanels = viewPortStatusPanelVMs ?? throw new ArgumentNullException(nameof(viewPortStatusPanelVMs));

			_bookmarksVM = bookmarksVM;
			// These plain events are removed again in Dispose. The Rx subscriptions go into
			// _subscriptions instead.
			_workModel.TakeOpened += WorkspaceTakeOpened;
			_workModel.TakeClosed += WorkspaceTakeClosed;
			_workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
			_systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;

			_bookmarksVM.DraggingStarted += BookmarksDraggingStarted;
			_bookmarksVM.DraggingEnded += BookmarksDraggingEnded;
			// ToProperty exposes the inverse of IsViewPortPlaybackLinked as IsUnlinkedPlayback and
			// raises change notifications for it. The WhenAnyValue subscription on
			// IsUnlinkedPlayback further down reacts to these.
			_isUnlinkedPlaybackProp = _playbackModel.IsViewPortPlaybackLinked.Select(a => !a).ToProperty(this, vm => vm.IsUnlinkedPlayback);

			// Caches the capture state so that PlayPause can read it synchronously.
			_subscriptions.Add(
				_captureModel.CurrentState
					.SubCatchLog(v => _currentState = v)
			);

			// Whenever cameras are added or removed, re-evaluation which CameraLayout items are enabled:
			var captureSourcesCountStream = _captureModel
				.CaptureSources.Connect()
				.ToCollection()
				.Select(sources => sources.Count(v => v is ICaptureModelSourceVideo))
				.StartWith(_captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo));
				
			// StartWith supplies the current state, so the CombineLatest below can emit without
			// waiting for a state change.
			var systemStateStream = _systemStateModel.SystemStateObservable
				.StartWith(_systemStateModel.SystemState);
			
			// Emits whenever the video source count or the system state changes, and refreshes
			// only while in Capture, where GetMaxAngles counts video sources. For example, three
			// video sources in Capture give Cameras3, which enables the 2 and 3 camera buttons.
			_subscriptions.Add(
				captureSourcesCountStream
					.CombineLatest(systemStateStream)
					.Where(tuple => tuple.Item2 == SystemStateEnum.Capture)
					.Subscribe(_ => RefreshAvailableViewAngles())
			);

			// Starts with only the one camera layout available. The quick start menu stays shown
			// until a take opens or Mode leaves Setup.
			EnableDisableViewButtons(ViewAnglesEnum.Cameras1);
			ShowQuickStartMenu = true;

			// Both viewports start interactive. UpdateCanInteract, called below, narrows this to
			// what the current view mode allows.
			CanInteractWithViewPortA = true;
			CanInteractWithViewPortB = true;
			
			// Reports lesson capture failures through the message dialog service. The returned
			// subscription is released with the others.
			_subscriptions.Add(LessonCaptureFailureNotifier.Subscribe(lessonScreenCaptureModel, _messageDialogService));

			DataBoxes = dataBoxesVM;

			MotionCaptureToolsMenuVM = motionCaptureToolsMenuVM;
			// One CoM settings view model is built per viewport, and the two differ only in their
			// ViewPort argument.
			MotionCaptureCoMSettingsViewPortA =  new MotionCaptureCoMSettingsVM(
				motionCaptureSettingsModel,
				motionCaptureCoMSettingsModel,
				settingsModel,
				userWeightModel,
				schedulers,
				ViewPort.A
			);
			MotionCaptureCoMSettingsViewPortB =  new MotionCaptureCoMSettingsVM(
				motionCaptureSettingsModel,
				motionCaptureCoMSettingsModel,
				settingsModel,
				userWeightModel,
				schedulers,
				ViewPort.B
			);
			// The favorites view model is given this instance, and it is disposed in Dispose.
			LayoutFavorites = new LayoutFavoritesVM(settingsModel, layoutFavoritesModel, this, settingsVM, _messageDialogService);

			// These fields are read by ImportFilesAsync and ApplyFavoriteLayout.
			// ApplyFavoriteLayout is subscribed only further down, after this assignment.
			_schedulers = schedulers;
			_databaseImportWorkerFactory = databaseImportWorkerFactory;
			_activeStudentService = activeStudentService;

			// AnalysisViewMode must be set before the helpers below, because they and the later
			// subscriptions read AnalysisViewMode.ViewMode. A null lookup result falls back to the
			// first visible entry.
			AnalysisViewMode = this.GetViewModeFromEnum(analysisViewModeModel.AnalysisViewMode.Latest());
			RefreshAvailableViewAngles();
			UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
			UpdateCanInteract(AnalysisViewMode.ViewMode);

			// WhenAnyValue emits the current value on subscribe. This handler therefore runs once
			// right away and again on every layout change.
			this.WhenAnyValue(vm => vm.SelectedScreenLayout)
				.Subscribe(_ =>
				{
					RefreshAvailableViewAngles();
					UpdateCanInteract(AnalysisViewMode.ViewMode);
					UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
				})
				.AddTo(_subscriptions);

			// Each saved favorite pushed by the favorites model is applied through
			// ApplyFavoriteLayout.
			layoutFavoritesModel.LayoutToApply.Subscribe(ApplyFavoriteLayout).AddTo(_subscriptions);
			// Re-applies the linked playback rule whenever the linked state flips, including when
			// the playback model changes it outside this class.
			this.WhenAnyValue(vm => vm.IsUnlinkedPlayback).Subscribe(_ => UpdateLinkedPlayback(AnalysisViewMode.ViewMode)).AddTo(_subscriptions);
			this.WhenAnyValue(vm => vm.Mode).Subscribe(value =>
			{
				// Setup shows the quick start menu and every other mode hides it. Mode follows the
				// system state through WorkspaceSystemStateChanged.
				ShowQuickStartMenu = value == AnalysisModeEnum.Setup;
				RefreshAvailableViewAngles();
			}).AddTo(_subscriptions);
			this.WhenAnyValue(vm => vm.MultiViewMode).Subscribe(value =>
			{
				// Leaving LaunchMonitor mode always hides the launch monitor view.
				if (value != MultiViewModeEnum.LaunchMonitor)
				{
					ShowLaunchMonitorView = false;
				}

				RefreshAvailableViewAngles();
				RefreshDataBoxesVisible();
			}).AddTo(_subscriptions);

			// This runs on the UI dispatcher. The switch reads the field,
			// which can differ from the emitted value if the property has been set again since.
			this.WhenAnyValue(vm => vm.AnalysisViewMode)
				.ObserveOn(schedulers.UiDispatcher)
				.Subscribe((IViewModeEntryVM viewModeEntryVM) =>
				{
					// RefreshDataBoxesVisible derives MultiViewMode from the new mode.
					// SetViewModeBasedOnSystemState then stores this mode as the buffering or the
					// playback preference, depending on the current system state.
					RefreshDataBoxesVisible();
					SetViewModeBasedOnSystemState(viewModeEntryVM);

					switch (_analysisViewMode.ViewMode)
					{
						// These modes show only viewport A. B is hidden and made fully
						// transparent.
						case ViewMode.None:
						case ViewMode.SingleSwing:
						case ViewMode.Detailed:
							{
								_playbackModel.SetViewPortVisible(ViewPort.A, true);
								_playbackModel.SetViewPortVisible(ViewPort.B, false);
								VideoViewA.Opacity = 1.0;
								VideoViewB.Opacity = 0.0;
								break;
							}
						case ViewMode.DataCentric:
							{
								_playbackModel.SetViewPortVisible(ViewPort.A, true);
								_playbackModel.SetViewPortVisible(ViewPort.B, false);
								VideoViewA.Opacity = 1.0;
								VideoViewB.Opacity = 0.0;
								break;
							}
						case ViewMode.Compare:
							{
								// Compare shows both viewports at full opacity.
								_playbackModel.SetViewPortVisible(ViewPort.A, true);
								_playbackModel.SetViewPortVisible(ViewPort.B, true);
								VideoViewA.Opacity = 1.0;
								VideoViewB.Opacity = 1.0;
								break;
							}
						case ViewMode.Overlay:
							{
								// Overlay keeps A opaque and sets B to the slider value. For
								// example, a slider value of 0.3 gives B an opacity of 0.3 over A.
								_playbackModel.SetViewPortVisible(ViewPort.A, true);
								_playbackModel.SetViewPortVisible(ViewPort.B, true);
								SetViewPortOpacity(_opacitySliderValue);
								break;
							}
						default:
							// Any ViewMode outside the five handled values throws here, on the UI
							// dispatcher.
							throw new ArgumentOutOfRangeException();
					}

					// These calls use the emitted entry, not the field. The last call records the
					// mode in the analysis view mode model.
					UpdateCanInteract(viewModeEntryVM.ViewMode);
					UpdateLinkedPlayback(viewModeEntryVM.ViewMode);
					UpdateMargins(viewModeEntryVM.ViewMode, _systemStateModel.SystemState);
					RefreshAvailableViewAngles();
					analysisViewModeModel.SetAnalysisViewMode(viewModeEntryVM.ViewMode);
				}).AddTo(_subscriptions);

			// This separate stream updates the menu margin when the system state changes while the
			// view mode stays the same. No StartWith is applied, so it emits only after
			// SystemStateObservable has produced a value.
			this.WhenAnyValue(vm => vm.AnalysisViewMode)
				.CombineLatest(_systemStateModel.SystemStateObservable, (analysisViewMode, systemState) => (analysisViewMode, systemState))
				.ObserveOn(schedulers.UiDispatcher)
				.Subscribe(res => UpdateMargins(res.analysisViewMode.ViewMode, res.systemState))
				.AddTo(_subscriptions);
			

			// Both Buffering and CDBuffering count as buffering.
			_isCaptureBufferingProp = _captureModel.CurrentState
				.Select(v => v == CaptureModelState.Buffering || v == CaptureModelState.CDBuffering)
				.ToProperty(this, vm => vm.IsCaptureBuffering);

			// Setting A and then B to true runs UpdateCanInteract and UpdateLinkedPlayback each
			// time. SelectedViewPort ends at B because B is set last. With both selected, Compare
			// and Overlay stay linked.
			IsViewPortASelected = true;
			IsViewPortBSelected = true;

			// Derives Mode from the current state once construction is complete, so the Mode
			// subscription sees the real state.
			WorkspaceSystemStateChanged(_systemStateModel.SystemState);
		}

		private void UpdateMargins(ViewMode viewMode, SystemStateEnum systemState)
		{
			// Capture in SingleSwing or DataCentric lifts the menu with a bottom margin of 150.
			// Every other combination uses 20.
			if ((viewMode is ViewMode.SingleSwing or ViewMode.DataCentric) && systemState == SystemStateEnum.Capture)
			{			
				MotionCaptureMenuMargin = new Thickness(10, 0, 0, 150);
			}
			else
			{
				MotionCaptureMenuMargin = new Thickness(10, 0, 0, 20);
			}
		}

		/// <summary>
		/// Setter only. It pushes the selection to the playback model and sets the matching
		/// selection flag.
		/// </summary>
		private ViewPort? SelectedViewPort
		{
			set
			{
				// Comparing the old and new values stops re-entry. Setting IsViewPortASelected or
				// IsViewPortBSelected below calls back into this setter with the same value, and
				// that call returns early here.
				ViewPort? originalValue = _selectedViewPort;
				ViewPort? val = this.RaiseAndSetIfChanged(ref _selectedViewPort, value);
				if (originalValue == val)
				{
					return;
				}

				// A null value only clears the field, and the playback model keeps its previous
				// selection.
				if (value.HasValue)
				{
					_playbackModel.SelectedViewPort = value.Value;
					switch (value.Value)
					{
						case ViewPort.A:
							// This only ever turns a flag on. The other viewport's flag is left as
							// it is.
							IsViewPortASelected = true;
							break;
						case ViewPort.B:
							IsViewPortBSelected = true;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		}

		public bool ShowDropZoneA
		{
			get => _showDropZoneA;
			set => this.RaiseAndSetIfChanged(ref _showDropZoneA, value);
		}

		public bool ShowDropZoneB
		{
			get => _showDropZoneB;
			set => this.RaiseAndSetIfChanged(ref _showDropZoneB, value);
		}

		/// <summary>
		/// Changes only B's opacity, and A stays at 1.0. Unlike OpacitySliderValue, it leaves the
		/// percentage labels and the field read by Overlay mode untouched.
		/// </summary>
		public double OpacityBlendValue
		{
			get => _opacityBlendValue;
			set
			{
				this.RaiseAndSetIfChanged(ref _opacityBlendValue, value);
				SetViewPortOpacity(_opacityBlendValue);
			}
		}

		public double OpacitySliderValue
		{
			get => _opacitySliderValue;
			set
			{
				// A's label shows the complement and B's label shows the value. For example, 0.25
				// gives "75%" for A and "25%" for B. Only B's real opacity changes, and the labels
				// are rewritten even when the value is unchanged.
				VideoViewA.OpacityValue = $"{1.0 - value:0%}";
				VideoViewB.OpacityValue = $"{value:0%}";
				VideoViewA.Opacity = 1.0;
				VideoViewB.Opacity = value;
				this.RaiseAndSetIfChanged(ref _opacitySliderValue, value);
			}
		}

		/// <summary>
		/// The command calls PlayPause, which does nothing while a capture state other than None is
		/// active.
		/// </summary>
		public ICommand PlayPauseCommand => _playPauseCommand ??= ReactiveCommand.Create(PlayPause);

		public bool IsDraggingViewPortA
		{
			get => _isDraggingViewPortA;
			set => this.RaiseAndSetIfChanged(ref _isDraggingViewPortA, value);
		}

		public bool IsDraggingViewPortB
		{
			get => _isDraggingViewPortB;
			set => this.RaiseAndSetIfChanged(ref _isDraggingViewPortB, value);
		}

		public IScreenLayoutItemVM SelectedScreenLayout
		{
			get => _selectedScreenLayout;
			set => this.RaiseAndSetIfChanged(ref _selectedScreenLayout, value);
		}

		public void DragStarted(IDragInfo dragInfo)
		{
			// Enables both drop zones. Which zone is shown is decided per pointer position in
			// UpdateDragInfo.
			EnableDropZoneA = EnableDropZoneB = true;
		}

		public void DragStopped(IDragInfo dragInfo)
		{
			// Both drop zones are disabled and hidden when the drag stops, wherever it ended.
			EnableDropZoneA = ShowDropZoneA = false;
			EnableDropZoneB = ShowDropZoneB = false;
		}

		public bool EnableDropZoneA
		{
			get => _enableDropZoneA;
			private set => this.RaiseAndSetIfChanged(ref _enableDropZoneA, value);
		}

		public bool EnableDropZoneB
		{
			get => _enableDropZoneB;
			private set => this.RaiseAndSetIfChanged(ref _enableDropZoneB, value);
		}

		public void DragEnter(IDropInfo dropInfo)
		{
			// Entering and moving over a target both go through the same highlight and effect
			// logic.
			UpdateDragInfo(dropInfo);
		}

		public void DragOver(IDropInfo dropInfo)
		{
			UpdateDragInfo(dropInfo);
		}

		public void DragLeave(IDropInfo dropInfo)
		{
			// Hides both zones but keeps them enabled until the drag stops or a drop completes.
			ShowDropZoneA = false;
			ShowDropZoneB = false;
		}

		/// <summary>
		/// This is async void, so exceptions are caught here because no caller can observe them.
		/// The finally block disables and hides both drop zones whatever the outcome.
		/// </summary>
		public async void Drop(IDropInfo dropInfo)
		{
			try
			{
				// A dropped take opens directly into the viewport that matches the element name.
				// An element name outside the four known ones opens nothing.
				if (dropInfo.Data is ITakeVM take)
				{
					try
					{
						switch (dropInfo.VisualElementName)
						{
							case QuickStartElementName:
							case ViewPortAElementName:
							case LayoutRootElementName:
							{
								await _workModel.OpenTakeAsync(ViewPort.A, take.TakeID);
								break;
							}
							case ViewPortBElementName:
							{
								await _workModel.OpenTakeAsync(ViewPort.B, take.TakeID);
								break;
							}
						}
					}
					catch (Exception ex)
					{
						Log.VM.Error(ex, "Failed to open take");
					}
				}
				else if (dropInfo.Data is IDataObject dataObject && dataObject.GetDataPresent(DataFormats.FileDrop))
				{
					// Data that is not a string array becomes an empty array, and files with
					// unsupported extensions are removed. ImportFilesAsync may therefore receive
					// an empty array and return at once.
					string[] filePaths = (dataObject.GetData(DataFormats.FileDrop) as string[]) ?? Array.Empty<string>();
					filePaths = filePaths.Where(file => ProductGlobals.IsFileTypeSupported(Path.GetExtension(file))).ToArray();

					await ImportFilesAsync(dropInfo, filePaths);
				}
			}
			catch (Exception ex)
			{
				Log.VM.Error(ex, "Failed to process drop");
			}
			finally
			{
				EnableDropZoneA = ShowDropZoneA = false;
				EnableDropZoneB = ShowDropZoneB = false;
			}
		}

		private async Task ImportFilesAsync(IDropInfo dropInfo, string[] filePaths)
		{
			// Imports every file but opens only the last imported take. For example, imported IDs
			// 7, 8 and 9 open take 9. LastOrDefault gives 0 when nothing was imported, and the > 0
			// check skips that case.
			if (filePaths.Length == 0) return;

			ImportPleaseWaitResult importResult = await ImportFilesAsync(filePaths);

			int lastImportedTakeId = importResult.ImportedTakeIds.LastOrDefault();

			if (lastImportedTakeId > 0)
			{
				switch (dropInfo.VisualElementName)
				{
					case QuickStartElementName:
					case ViewPortAElementName:
					case LayoutRootElementName:
					{
						// Task.Run starts OpenTakeAsync on a thread pool thread, while the take
						// drop path awaits it directly.
						await Task.Run(() => _workModel.OpenTakeAsync(ViewPort.A, lastImportedTakeId));

						break;
					}
					case ViewPortBElementName:
					{
						await Task.Run(() => _workModel.OpenTakeAsync(ViewPort.B, lastImportedTakeId));

						break;
					}
					default:
							Log.VM.Warn("Unknown UI element name of drag'n'drop destination: " + dropInfo.VisualElementName);
							break;
				}
			}
		}
		
		/// <summary>
		/// Raised with the import view model right after the import starts and before its result is
		/// awaited.
		/// </summary>
		public event Action<IImportPleaseWaitVM> ImportStarted;

		public bool IsUnlinkedPlayback => _isUnlinkedPlaybackProp.Value;
		public IViewPortStatusPanelVMs ViewPortStatusPanels { get; }

		public void Dispose()
		{
			// Repeated calls return here. The flag is set in finally, so a dispose that throws
			// partway is also not repeated.
			if (_isDisposed) return;

			try
			{
				// Event handlers are removed first, so no work-model, system-state or bookmark
				// callbacks arrive during the teardown below.
				_workModel.TakeOpened -= WorkspaceTakeOpened;
				_workModel.TakeClosed -= WorkspaceTakeClosed;
				_workModel.WorkSessionEnding -= WorkspaceWorkSessionEnding;
				_systemStateModel.SystemStateChanged -= WorkspaceSystemStateChanged;
				_bookmarksVM.DraggingStarted -= BookmarksDraggingStarted;
				_bookmarksVM.DraggingEnded -= BookmarksDraggingEnded;

				_viewModeEntrySingleSwing?.Dispose();
				_viewModeEntryDataCentric?.Dispose();
				_viewModeEntryCompare?.Dispose();
				_viewModeEntryOverlay?.Dispose();
				_viewModeEntryDetailed?.Dispose();
				LayoutFavorites?.Dispose();
				_previousBufferingMode.Dispose();
				_previousPlaybackMode.Dispose();
				_isCaptureBufferingProp.Dispose();
				_isUnlinkedPlaybackProp.Dispose();
				_subscriptions.Dispose();
				VideoViewA.Dispose();
				VideoViewB.Dispose();
				ViewPortStatusPanels.Dispose();
				DataBoxes.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public IDataBoxesVM DataBoxes { get; }
		public IMotionCaptureToolsMenuVM MotionCaptureToolsMenuVM { get; }
		public IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortA { get; }
		public IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortB { get; }
		public AnalysisModeEnum Mode
		{
			get => _mode;
			private set => this.RaiseAndSetIfChanged(ref _mode, value);
		}
		public IQuickStartPanelVM QuickStart { get; }
		public IVideoViewVM VideoViewA { get; }
		public IVideoViewVM VideoViewB { get; }
		public ICaptureOptionsVM CaptureOptions { get; }
		public ILayoutFavoritesVM LayoutFavorites { get; }
		public bool IsCaptureBuffering => _isCaptureBufferingProp.Value;

		public ICaptureCountdownTriggerVM CountdownTriggerVM { get; }

		/// <summary>
		/// The ReactiveUI source generator supplies the backing field and the change notification
		/// for this property.
		/// </summary>
		[Reactive]
		public partial Thickness MotionCaptureMenuMargin { get; private set; }

		public ObservableCollection<IScreenLayoutItemVM> AngleModes { get; }

		public bool FillEnabled
		{
			get => _fillEnabled;
			set => this.RaiseAndSetIfChanged(ref _fillEnabled, value);
		}

		public bool CameraLayoutEnabled
		{
			get => _cameraLayoutEnabled;
			set => this.RaiseAndSetIfChanged(ref _cameraLayoutEnabled, value);
		}

		/// <summary>
		/// The setter stores the value without raising a change notification and saves the view
		/// mode through UpdateAndSaveIfNeeded.
		/// </summary>
		public IViewModeEntryVM PreviousBufferingMode
		{
			get => _previousBufferingMode;
			set
			{
				_previousBufferingMode = value;

				_settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.ViewModeBuffering, value.ViewMode);
			}
		}

		public IViewModeEntryVM PreviousPlaybackMode
		{
			get => _previousPlaybackMode;
			set
			{
				_previousPlaybackMode = value;

				_settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.ViewModePlayback, value.ViewMode);
			}
		}

		private void SetViewModeBasedOnSystemState(IViewModeEntryVM viewMode)
		{
			// Only Capture and Playback are remembered. In any other state neither preference is
			// written.
			if (_systemStateModel.SystemState == SystemStateEnum.Capture)
			{
				PreviousBufferingMode = viewMode;
			}

			if (_systemStateModel.SystemState == SystemStateEnum.Playback)
			{
				PreviousPlaybackMode = viewMode;
			}
		}

		public IViewModeEntryVM AnalysisViewMode
		{
			get => _analysisViewMode;
			set
			{
				// A null value is replaced by the first entry in AnalysisViewModes whose
				// Visibility is true.
				value ??= AnalysisViewModes.FirstOrDefault(f => f.Visibility);
				this.RaiseAndSetIfChanged(ref _analysisViewMode, value);
			}
		}

		public bool CanInteractWithViewPortA
		{
			get => _canInteractWithViewPortA;
			set
			{
				// Returning early keeps VideoViewA.UserInteractionEnabled from being rewritten
				// when nothing changed.
				if (_canInteractWithViewPortA == value)
				{
					return;
				}

				this.RaiseAndSetIfChanged(ref _canInteractWithViewPortA, value);
				VideoViewA.UserInteractionEnabled = value;
			}
		}

		public bool CanInteractWithViewPortB
		{
			get => _canInteractWithViewPortB;
			set
			{
				// Returning early keeps VideoViewB.UserInteractionEnabled from being rewritten
				// when nothing changed.
				if (_canInteractWithViewPortB == value)
				{
					return;
				}

				this.RaiseAndSetIfChanged(ref _canInteractWithViewPortB, value);
				VideoViewB.UserInteractionEnabled = value;
			}
		}

		public ObservableCollection<IViewModeEntryVM> AnalysisViewModes { get; }

		public bool ShowLaunchMonitorView
		{
			get => _showLaunchMonitorView;
			set => this.RaiseAndSetIfChanged(ref _showLaunchMonitorView, value);
		}

		public MultiViewModeEnum MultiViewMode
		{
			get => _multiViewMode;
			private set => this.RaiseAndSetIfChanged(ref _multiViewMode, value);
		}

		/// <summary>
		/// Changing this re-derives MultiViewMode. Only SingleSwing, Compare and DataCentric have
		/// HD variants, so Overlay and Detailed ignore it.
		/// </summary>
		public bool HideDataboxes
		{
			get => _hideDataboxes;
			set
			{
				this.RaiseAndSetIfChanged(ref _hideDataboxes, value);
				RefreshDataBoxesVisible();
			}
		}

		public bool IsViewPortASelected
		{
			get => _isViewPortASelected;
			set
			{
				// Every set re-runs the interaction and linking rules, even when the value is
				// unchanged. For example, in Overlay with both viewports selected, clearing one
				// leaves exactly one selected, which unlinks playback.
				this.RaiseAndSetIfChanged(ref _isViewPortASelected, value);
				UpdateCanInteract(AnalysisViewMode.ViewMode);
				UpdateLinkedPlayback(AnalysisViewMode.ViewMode);

				// True selects A. False moves the selection to B only when playback is unlinked;
				// otherwise SelectedViewPort is left as it is.
				if (value)
				{
					SelectedViewPort = ViewPort.A;
				}
				else if (IsUnlinkedPlayback)
				{
					SelectedViewPort = ViewPort.B;
				}
			}
		}

		public bool IsViewPortBSelected
		{
			get => _isViewPortBSelected;
			set
			{
				this.RaiseAndSetIfChanged(ref _isViewPortBSelected, value);
				UpdateCanInteract(AnalysisViewMode.ViewMode);
				UpdateLinkedPlayback(AnalysisViewMode.ViewMode);

				// True selects B. False moves the selection to A only when playback is unlinked;
				// otherwise SelectedViewPort is left as it is.
				if (value)
				{
					SelectedViewPort = ViewPort.B;
				}
				else if (IsUnlinkedPlayback)
				{
					SelectedViewPort = ViewPort.A;
				}
			}
		}

		public bool ShowQuickStartMenu
		{
			get => _showQuickStartMenu;
			private set => this.RaiseAndSetIfChanged(ref _showQuickStartMenu, value);
		}

		private void PlayPause()
		{
			// Play and pause are ignored while the capture model is in any state other than None.
			if (_currentState != CaptureModelState.None)
			{
				return;
			}

			_playbackModel.StartOrPause();
		}

		private void BookmarksDraggingEnded(ViewPort a)
		{
			// Clears both dragging flags, whichever viewport's drag ended.
			IsDraggingViewPortA = false;
			IsDraggingViewPortB = false;
		}

		private void BookmarksDraggingStarted(ViewPort viewPort)
		{
			// Marks the viewport whose bookmark is being dragged, and any value other than A is
			// treated as B. With unlinked playback it also selects only that viewport. In Compare
			// or Overlay this keeps playback unlinked and points SelectedViewPort at it.
			if (viewPort == ViewPort.A)
			{
				IsDraggingViewPortA = true;

				if (!IsUnlinkedPlayback)
				{
					return;
				}

				IsViewPortASelected = true;
				IsViewPortBSelected = false;
				return;
			}

			IsDraggingViewPortB = true;

			if (!IsUnlinkedPlayback)
			{
				return;
			}

			IsViewPortASelected = false;
			IsViewPortBSelected = true;
		}

		private static AnalysisModeEnum ToAnalysisModeEnum(SystemStateEnum systemState)
		{
			// None maps to Setup. Any state without a matching case throws
			// NotImplementedException.
			switch (systemState)
			{
				case SystemStateEnum.None:
					return AnalysisModeEnum.Setup;
				case SystemStateEnum.Capture:
					return AnalysisModeEnum.Capture;
				case SystemStateEnum.Playback:
					return AnalysisModeEnum.Playback;
				default:
					throw new NotImplementedException("SystemStateEnum: " + systemState);
			}
		}

		private void SetViewPortOpacity(double opacityBlendValue)
		{
			// A stays fully opaque and only B is blended on top.
			VideoViewA.Opacity = 1.0;
			VideoViewB.Opacity = opacityBlendValue;
		}

		private void UpdateDragInfo(IDropInfo dropInfo)
		{
			// Quick start, layout root and viewport A positions highlight zone A. Viewport B
			// highlights zone B, and any other element hides both zones.
			switch (dropInfo.VisualElementName)
			{
				case QuickStartElementName:
				case ViewPortAElementName:
				case LayoutRootElementName:
				{
					ShowDropZoneA = true;
					ShowDropZoneB = false;
					break;
				}
				case ViewPortBElementName:
				{
					ShowDropZoneA = false;
					ShowDropZoneB = true;
					break;
				}
				default:
				{
					ShowDropZoneA = false;
					ShowDropZoneB = false;
					break;
				}
			}

			// Takes always get Copy. File drops get Copy if at least one file has a supported
			// extension, and otherwise ActiveEffects is left as it was. Any other data gets None.
			if (dropInfo.Data is ITakeVM)
			{
				dropInfo.DropTargetAdorner = DropTargetAdornerType.Highlight;
				dropInfo.ActiveEffects = DragDropEffects.Copy;
			}
			else if (dropInfo.Data is IDataObject dataObject)
			{
				if (dataObject.GetDataPresent(DataFormats.FileDrop))
				{
					string[] filePaths = (dataObject.GetData(DataFormats.FileDrop) as string[]) ?? Array.Empty<string>();
					foreach (string file in filePaths)
					{
						var fileInfo = new FileInfo(file);
						if (ProductGlobals.IsFileTypeSupported(fileInfo.Extension))
						{
							dropInfo.ActiveEffects = DragDropEffects.Copy;
						}
					}
				}
			}
			else
			{
				dropInfo.ActiveEffects = DragDropEffects.None;
			}
		}

		private async Task<ImportPleaseWaitResult> ImportFilesAsync(IEnumerable<string> files)
		{
			// The worker imports the files for the active student.
			DatabaseImportWorker importWorker = _databaseImportWorkerFactory.CreateImportWorkerForActiveStudent(files);

			using (var importVm = new ImportPleaseWaitVM(importWorker, _schedulers))
			{
				// Fire and forget
				importVm.RunAsync()
					.GetAwaiter()
					.OnCompleted(() => { });

				// Notify subscribers immediately
				ImportStarted?.Invoke(importVm);

				// Awaiting Result, not RunAsync, is what waits for the import to finish. The
				// import view model is disposed only after that result arrives.
				return await importVm.Result;
			}
		}

		private void UpdateCanInteract(ViewMode value)
		{
			// Single viewport modes allow interaction with A only, and Compare allows both. In
			// Overlay interaction follows the selection, so when only A is selected only A reacts.
			switch (value)
			{
				case ViewMode.None:
				case ViewMode.SingleSwing:
				case ViewMode.DataCentric:
				case ViewMode.Detailed:
				{
					CanInteractWithViewPortA = true;
					CanInteractWithViewPortB = false;
					break;
				}
				case ViewMode.Compare:
				{
					CanInteractWithViewPortA = true;
					CanInteractWithViewPortB = true;
					break;
				}
				case ViewMode.Overlay:
				{
					CanInteractWithViewPortA = IsViewPortASelected;
					CanInteractWithViewPortB = IsViewPortBSelected;
					break;
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		private void UpdateLinkedPlayback(ViewMode analysisViewMode)
		{
			// True when exactly one viewport is selected. For example, A selected and B not
			// selected gives true, which unlinks playback in Compare and Overlay. Single viewport
			// modes are always linked.
			bool isIndividuallySelected = IsViewPortASelected != IsViewPortBSelected;

			switch (analysisViewMode)
			{
				case ViewMode.None:
				case ViewMode.SingleSwing:
				case ViewMode.DataCentric:
				case ViewMode.Detailed:
				{
					_playbackModel.IsViewPortPlaybackLinked.Value = true;
					break;
				}
				case ViewMode.Compare:
				{
					_playbackModel.IsViewPortPlaybackLinked.Value = !isIndividuallySelected;
					break;
				}
				case ViewMode.Overlay:
				{
					_playbackModel.IsViewPortPlaybackLinked.Value = !isIndividuallySelected;
					break;
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(analysisViewMode), analysisViewMode, null);
			}
		}

		private void RefreshDataBoxesVisible()
		{
			// Maps the view mode and HideDataboxes onto MultiViewMode. Setting MultiViewMode
			// triggers its subscription, which refreshes the angles again.
			switch (AnalysisViewMode.ViewMode)
			{
				case ViewMode.None:
				case ViewMode.SingleSwing:
				{
					MultiViewMode = HideDataboxes ? MultiViewModeEnum.HDSingleSwing : MultiViewModeEnum.SingleSwing;
					break;
				}
				case ViewMode.Compare:
				{
					MultiViewMode = HideDataboxes ? MultiViewModeEnum.HDCompare : MultiViewModeEnum.Compare;
					break;
				}
				case ViewMode.DataCentric:
				{
					MultiViewMode = HideDataboxes ? MultiViewModeEnum.HDDataCentric : MultiViewModeEnum.DataCentric;
					break;
				}
				case ViewMode.Overlay:
				{
					MultiViewMode = MultiViewModeEnum.Overlay;
					break;
				}
				case ViewMode.Detailed:
				{
					MultiViewMode = MultiViewModeEnum.Detailed;
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void WorkspaceWorkSessionEnding()
		{
			// Ending a work session resets the viewport to a single camera layout.
			Reset();
		}

		private void WorkspaceSystemStateChanged(SystemStateEnum currentState)
		{
			Mode = ToAnalysisModeEnum(currentState);
		}

		private void Reset()
		{
			// Only viewport A's angle count is reset here. The buttons are limited to one camera
			// until the next RefreshAvailableViewAngles.
			VideoViewA.AngleCount = ViewAnglesEnum.Cameras1;

			UpdateCanInteract(AnalysisViewMode.ViewMode);
			UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
			EnableDisableViewButtons(ViewAnglesEnum.Cameras1);
		}

		private ViewAnglesEnum GetMaxAngles()
		{
			// Playback counts the videos of the loaded takes. Compare takes the larger count of A
			// and B, so 2 and 4 videos give 4. Capture counts the connected video sources. Any
			// other state keeps 1.
			int maxAngleCountInVideoSet = 1; // Always assume at least 1 camera

			switch (_systemStateModel.SystemState)
			{
				case SystemStateEnum.Playback:
				{
					PlaybackModelTakeEntry playbackA = _playbackModel.ActivePlaybackTakeA.Value;
					switch (AnalysisViewMode.ViewMode)
					{
						case ViewMode.None:
						case ViewMode.SingleSwing:
						case ViewMode.DataCentric:
						case ViewMode.Overlay:
						case ViewMode.Detailed:
							maxAngleCountInVideoSet = playbackA.Take?.Entity.Data.Videos.Count ?? 1; // No take loaded, assume 1 camera
							break;

						case ViewMode.Compare:
							if (playbackA.Take != null)
							{
								maxAngleCountInVideoSet = playbackA.Take.Entity.Data.Videos.Count;
							}

							var playbackB = _playbackModel.ActivePlaybackTakeB.Value;

							if (playbackB.Take != null)
							{
								maxAngleCountInVideoSet = Math.Max(maxAngleCountInVideoSet, playbackB.Take.Entity.Data.Videos.Count);
							}

							break;

						default:
							throw new ArgumentOutOfRangeException();
					}

					break;
				}
				case SystemStateEnum.Capture:
				{
					// Count connected cameras only
					maxAngleCountInVideoSet = _captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo);
					break;
				}
			}

			// Make sure max cameras does not exceed 4 (default)
			return (ViewAnglesEnum)maxAngleCountInVideoSet.Clamp(min: 1, max: 4);
		}

		private void EnableDisableViewButtons(ViewAnglesEnum single)
		{
			// Enables the 2, 3 and 4 camera buttons up to the given count. None leaves all the
			// buttons unchanged.
			switch (single)
			{
				case ViewAnglesEnum.Cameras1:
				{
					_2CamerasScreenLayoutItem.IsEnabled =
						_3CamerasScreenLayoutItem.IsEnabled =
							_4CamerasScreenLayoutItem.IsEnabled = false;

					break;
				}
				case ViewAnglesEnum.Cameras2:
				{
					_2CamerasScreenLayoutItem.IsEnabled = true;
					_3CamerasScreenLayoutItem.IsEnabled =
						_4CamerasScreenLayoutItem.IsEnabled = false;

					break;
				}
				case ViewAnglesEnum.Cameras3:
				{
					_2CamerasScreenLayoutItem.IsEnabled =
						_3CamerasScreenLayoutItem.IsEnabled = true;
					_4CamerasScreenLayoutItem.IsEnabled = false;

					break;
				}
				case ViewAnglesEnum.Cameras4:
				{
					_2CamerasScreenLayoutItem.IsEnabled =
						_3CamerasScreenLayoutItem.IsEnabled =
							_4CamerasScreenLayoutItem.IsEnabled = true;

					break;
				}
				case ViewAnglesEnum.None:
				{
					break;
				}
				default:
					throw new ArgumentOutOfRangeException(nameof(single), single, null);
			}
		}

		private void RefreshAvailableViewAngles()
		{
			SystemStateEnum systemMode = _systemStateModel.SystemState;
			ViewAnglesEnum maxAngles = GetMaxAngles();

			// Before any layout is chosen, Capture and Playback pick the layout matching the
			// maximum. In other states the layout stays null and the maximum is used directly.
			if (SelectedScreenLayout == null)
			{
				if (systemMode == SystemStateEnum.Capture || systemMode == SystemStateEnum.Playback)
				{
					SetSelectedScreenLayoutInternal(maxAngles);
				}
			}

			ViewAnglesEnum desiredViewAngles = SelectedScreenLayout?.ViewMode ?? maxAngles;
			// The chosen layout is capped by what is available. For example, a 4 camera layout
			// with a 2 video take shows 2 angles in both viewports and disables the 4 camera
			// button, but the selection stays at 4.
			ViewAnglesEnum finalViewAngles = desiredViewAngles > maxAngles ? maxAngles : desiredViewAngles;

			VideoViewA.AngleCount = finalViewAngles;
			VideoViewB.AngleCount = finalViewAngles;

			EnableDisableViewButtons(maxAngles);
		}

		private void SetSelectedScreenLayoutInternal(ViewAnglesEnum desiredViewAngles)
		{
			IScreenLayoutItemVM desired = desiredViewAngles switch
			{
				ViewAnglesEnum.None => _1CameraScreenLayoutItem,
				ViewAnglesEnum.Cameras1 => _1CameraScreenLayoutItem,
				ViewAnglesEnum.Cameras2 => _2CamerasScreenLayoutItem,
				ViewAnglesEnum.Cameras3 => _3CamerasScreenLayoutItem,
				ViewAnglesEnum.Cameras4 => _4CamerasScreenLayoutItem,
				_ => throw new ArgumentOutOfRangeException()
			};

			// Raising the change here re-enters RefreshAvailableViewAngles through the
			// SelectedScreenLayout subscription. That inner call finds the layout set and does not
			// come back here.
			_selectedScreenLayout = this.RaiseAndSetIfChanged(ref _selectedScreenLayout, desired);
		}

		private void WorkspaceTakeOpened(TakeOpenedEventArgs takeOpenedEventArgs)
		{
			// Opening a take hides the quick start menu and recomputes the angles available from
			// the take.
			ShowQuickStartMenu = false;
			RefreshAvailableViewAngles();
		}

		private void WorkspaceTakeClosed(TakeClosedEventArgs takeClosedEventArgs)
		{
			// The quick start menu returns only when neither viewport has a take loaded.
			if (_playbackModel.ActivePlaybackTakeA.Value.Take == null &&
			    _playbackModel.ActivePlaybackTakeB.Value.Take == null)
			{
				ShowQuickStartMenu = true;
			}
			else
			{
				ShowQuickStartMenu = false;
			}
		}

		/// <summary>
		/// Apply a saved layout favorite to the current UI state.
		/// </summary>
		private void ApplyFavoriteLayout(SavedLayout savedLayout)
		{
			// Falls back to the current mode when no entry matches. The field is written directly,
			// bypassing the setter's null fallback. The explicit PropertyChanged re-runs the
			// AnalysisViewMode subscriptions even when the entry is the same.
			var targetViewMode = AnalysisViewModes.FirstOrDefault(vm => vm.ViewMode == savedLayout.ViewMode)
				?? AnalysisViewMode;
			this.RaiseAndSetIfChanged(ref _analysisViewMode, targetViewMode);
			this.RaisePropertyChanged(nameof(AnalysisViewMode));

			// If no angle layout matches, the field becomes null and RefreshAvailableViewAngles
			// picks a layout from the maximum angles in Capture or Playback.
			var targetAngleMode = AngleModes.FirstOrDefault(f => f.ViewMode == savedLayout.AngleMode);
			this.RaiseAndSetIfChanged(ref _selectedScreenLayout, targetAngleMode);
			RefreshAvailableViewAngles();
			this.RaisePropertyChanged(nameof(SelectedScreenLayout));

			var customLayout = _settingsModel.Gui.Layout.CustomDataBoxLayout.ToList();
			// Replaces only this view mode's data box entries and keeps the entries of other
			// modes.
			customLayout.RemoveAll(entry => entry.ViewMode == savedLayout.ViewMode);
			customLayout.AddRange(savedLayout.DataBoxEntries);
			_settingsModel.Gui.Layout.CustomDataBoxLayout = customLayout;
			// Camera order applies only to layouts with two or more cameras, and only when the
			// favorite carries an order.
			if (savedLayout.PreferredCameraOrder != null && savedLayout.AngleMode != ViewAnglesEnum.None && savedLayout.AngleMode != ViewAnglesEnum.Cameras1)
			{
				// Handedness counts as right only when an active student exists and is
				// right-handed.
				var isRightHanded = _activeStudentService.ActiveStudent?.Handedness == Handedness.Right;
				_settingsModel.Gui.SaveSpecificOrdering(
					isRightHanded,
					savedLayout.PreferredCameraOrder,
					savedLayout.PreferredCameraOrder);

				// Delay and invoke the camera order selection to allow the UI to redraw
				// It takes a while for the UI to then updare all cameras
				Observable
					.Timer(TimeSpan.FromMilliseconds(100), _schedulers.UiDispatcher)
					.Subscribe(_ => {
						// Runs on the UI dispatcher after the delay. The subscription goes into
						// _subscriptions, so Dispose also cancels a timer that is still pending.
						if (VideoViewA != null)
						{
							VideoViewA.ReorderAngles();
						}
						else
						{
							Log.VM.Warn("VideoViewA is null, cannot reorder");
						}
						if (VideoViewB != null)
						{
							VideoViewB.ReorderAngles();
						}
						else
						{
							Log.VM.Warn("VideoViewB is null, cannot reorder");
						}
						ApplyCameraOrderToViewPorts(savedLayout.PreferredCameraOrder);
					})
					.AddTo(_subscriptions);
			}
			// Saves once at the end, after the data box layout and the camera order have both been
			// written.
			_settingsModel.Save();
		}

		public void SyncAngleOrderBetweenViewPorts(ViewPort sourceViewPort)
		{
			// Copies the angle order of one viewport onto the other. The source's reordered list
			// is preferred, and its plain window list is used when the reordered list is null or
			// empty.
			IVideoViewVM sourceVideoView = sourceViewPort == ViewPort.A ? VideoViewA : VideoViewB;
			IVideoViewVM targetVideoView = sourceViewPort == ViewPort.A ? VideoViewB : VideoViewA;

			// Get the source window order.
			List<IViewPortWindowVM> reorderedSourceWindows = sourceVideoView.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs;
			IEnumerable<IViewPortWindowVM> sourceCandidates = reorderedSourceWindows == null || reorderedSourceWindows.Count == 0
				? sourceVideoView.PlaybackWindowVMs
				: reorderedSourceWindows;
			List<IViewPortWindowVM> sourceWindows = sourceCandidates
				?.Where(w => w != null).ToList();

			// Returns without changes when the source or the target has no windows, when the
			// source yields no angles, or when both orders are already equal.
			if (sourceWindows == null || sourceWindows.Count == 0)
			{
				return;
			}

			// Extract camera order from source windows.
			List<CameraAngleEnum> sourceOrder = sourceWindows
				.WhereNotNull()
				.Select(w => w.VideoSource.CameraAngle)
				.ToList();

			if (sourceOrder.Count == 0)
			{
				return;
			}

			// Get current target window order.
			List<IViewPortWindowVM> targetWindows = targetVideoView.PlaybackWindowVMs
				?.Where(w => w != null).ToList();

			if (targetWindows == null || targetWindows.Count == 0)
			{
				return;
			}

			// Check if target already has the same order.
			List<CameraAngleEnum> targetOrder = targetWindows
				.WhereNotNull()
				.Select(w => w.VideoSource.CameraAngle)
				.ToList();

			if (sourceOrder.SequenceEqual(targetOrder))
			{
				return; // Already synchronized.
			}

			// Reorder target windows to match source order.
			List<IViewPortWindowVM> reorderedTarget = new List<IViewPortWindowVM>();

			// Add windows in source order.
			foreach (CameraAngleEnum angle in sourceOrder)
			{
				IViewPortWindowVM window = targetWindows
					.WhereNotNull()
					.FirstOrDefault(w => w.VideoSource.CameraAngle == angle);

				if (window != null)
				{
					reorderedTarget.Add(window);
					// Removing matched windows makes duplicate angles map to distinct windows and
					// leaves only the unmatched windows to append.
					targetWindows.Remove(window);
				}
			}

			// Add any remaining windows that weren't in source order.
			reorderedTarget.AddRange(targetWindows);

			// Apply the reordered list to target.
			if (targetVideoView.ReorderedWindowOrder != null)
			{
				targetVideoView.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedTarget;
				targetVideoView.ReorderAngles(setIdx: true);
			}
		}

		private void ApplyCameraOrderToViewPorts(CameraAngleEnum[] cameraOrder)
		{
			// Apply to ViewPort A.
			if (VideoViewA.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs != null)
			{
				List<IViewPortWindowVM> windowsA = VideoViewA.ReorderedWindowOrder.ReorderedPlaybackWindowVMs.ToList();
				if (windowsA.Count > 0)
				{
					List<IViewPortWindowVM> reorderedA = ReorderWindowsByAngle(windowsA, cameraOrder);
					VideoViewA.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedA;
				}
			}
			else
			{
				Log.VM.Warn("ViewPort A - ReorderedPlaybackWindowVMs is null");
			}

			// Apply to ViewPort B.
			if (VideoViewB.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs != null)
			{
				List<IViewPortWindowVM> windowsB = VideoViewB.ReorderedWindowOrder.ReorderedPlaybackWindowVMs.ToList();
				if (windowsB.Count > 0)
				{
					List<IViewPortWindowVM> reorderedB = ReorderWindowsByAngle(windowsB, cameraOrder);
					VideoViewB.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedB;
				}
			}
			else
			{
				Log.VM.Warn("ViewPort B - ReorderedPlaybackWindowVMs is null");
			}
		}

		/// <summary>
		/// Reorder windows based on desired camera angle order.
		/// </summary>
		private static List<IViewPortWindowVM> ReorderWindowsByAngle(
			List<IViewPortWindowVM> windows,
			CameraAngleEnum[] desiredOrder)
		{
			// Null inputs or an empty list return the given list itself.
			if (windows == null || desiredOrder == null || windows.Count == 0)
			{
				return windows;
			}

			List<IViewPortWindowVM> reordered = new List<IViewPortWindowVM>();

			// Get windows in desired order.
			foreach (CameraAngleEnum angle in desiredOrder)
			{
				// Null entries are skipped when matching angles. The second loop still appends
				// them at the end. For example, desired Q, P and windows P, Q, R give Q, P, R.
				IViewPortWindowVM window = windows.WhereNotNull().FirstOrDefault(w => w.VideoSource.CameraAngle == angle);
				if (window != null)
				{
					reordered.Add(window);
				}
			}

			// Add any remaining windows that weren't in the desired order.
			foreach (IViewPortWindowVM window in windows)
			{
				if (!reordered.Contains(window))
				{
					reordered.Add(window);
				}
			}

			return reordered;
		}
	}
}
