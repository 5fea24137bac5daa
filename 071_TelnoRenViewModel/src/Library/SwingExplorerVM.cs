using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Job.Extensions;
using MelraLin.VelsaNo.Contexts.Interfaces;
using MelraLin.VelsaNo.Contexts.Interfaces.Persistence;
using MelraLin.VelsaNo.DomainModel;
using MelraLin.VelsaNo.DomainModel.Analysis;
using MelraLin.VelsaNo.DomainModel.Entities.Lessons;
using MelraLin.VelsaNo.DomainModel.Entities.Sessions;
using MelraLin.VelsaNo.DomainModel.Entities.Students;
using MelraLin.VelsaNo.DomainModel.Entities.Takes;
using MelraLin.VelsaNo.DomainModel.Entities.Users;
using MelraLin.Utils.Extensions;
using VelsaNo.Dto.Lessons;
using VelsaNo.Logging;
using VelsaNo.Settings;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Users;
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Dialogs.DownloadableContentPopup;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Library.Filters;
using TelnoRen.ViewModel.VM;
using TelnoRen.ViewModel.VM.Dialogs;
using UnitsNet;
using ViewModelDialogReactiveBase = MelraLin.WpfFramework.VM.ViewModelDialogReactiveBase;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Converters.FluentConverter;
using Splat;

namespace TelnoRen.ViewModel.Library
{
	public class SwingExplorerVM : ViewModelDialogReactiveBase, ISwingExplorerVM 
	{
		#region fields

		private readonly SourceList<ISessionVM> _sessions = new SourceList<ISessionVM>();
		private readonly Subject<Unit> _sessionRefreshRequests = new();
		private readonly Subject<ISession> _addedSessions = new();
		private readonly DisposableGroup _subscriptions = new DisposableGroup();
		private readonly TelnoRenOnlineModel _onlineModel;
		private readonly IUnitOfWork _unitOfWork;
		private readonly OnlineCacheModel _onlineCacheModel;
		private readonly IActiveStudentService _activeStudentService;
		private readonly ISettingsModel _settingsModel;
		private readonly TakeRelatedViewModelFactory _vmFactory;
		private readonly WorkModel _workModel;
		private bool _expandAllSessions;
		private bool _isUploadingTake;
		private ReactiveCommand<Unit, Unit> _openCommand;
		private ExplorerSection _selectedSection;
		private ISessionVM _selectedSession;
		private IStudentOrGroupVM _selectedStudentOrGroup;
		private IStudentOrGroupVM _selectedRegularStudentOrGroup;
		private IStudentOrGroupVM _selectedDownloadableStudent;

		private readonly ObservableCollection<IExplorerTakeVM> _selectedTakes = new();
		private readonly ObservableCollection<IExplorerTakeVM> _visibleSelectedTakes = new();
		private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _selectedTakesReadOnly;
		private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _visibleSelectedTakesReadOnly;

		/// <summary>
		/// Emits take ids whose take was deleted (or whose owning session/student was deleted), so the
		/// explorer selection can be pruned on the UI thread. Deletion events of the unit of work
		/// can fire off the UI thread, so the publish side must never mutate <see cref="_selectedTakes"/>
		/// directly — the subscribe side runs on the UI scheduler.
		/// </summary>
		private readonly Subject<List<int>> _deletedTakeIds = new();

		// Whether the explorer is in "range selection mode" (i.e. the user has shift-clicked
		// at least once since the last non-range click). While active, shift-clicks extend the
		// selection relative to this anchor instead of replacing it.
		private bool _isInRangeSelectionMode;
		private IExplorerTakeVM _rangeSelectionAnchor;
		private IExplorerTakeVM _lastSelectedTake;
		private ReactiveCommand<Unit, Unit> _shopTourSwingsWebsiteCommand;
		private ReactiveCommand<Unit, Unit> _downloadableContentPopupCommand;
		private bool _showShop;
		private ReactiveCommand<Unit, Unit> _uploadTakesToObvaNexCommand;
		private bool _isBusy;

		private readonly ReadOnlyObservableCollection<ISessionVM> _sortedSessions;
		private readonly ObservableAsPropertyHelper<bool> _showInfoTextProp;
		private readonly ObservableAsPropertyHelper<string> _infoTextProp;
		private readonly ObservableAsPropertyHelper<bool> _enableFreeContentProp;
		private readonly ObservableAsPropertyHelper<bool> _showFreeContentProp;
		private bool _isDisposed;
		private readonly IStackModel _stackModel;
		private readonly IMessageDialogService _messageDialogService;
		private const string FailedToUploadTakesTitle = "Failed to upload take(s)";
		private const string FailedToUploadTakesMessage = "Failed to upload take(s) to online.";

		#endregion fields

		#region constructors

		public SwingExplorerVM(ISettingsModel settingsModel, PersistenceModel persistenceModel, WorkModel workModel,
			ISelectStudentOrGroupVM selectStudent, IPlaybackModel playback, IDialogsVM dialogsVM,
			Installation.Info.IApplicationPaths applicationPaths, Analysis.UnitValue.UnitValueVMFactory unitVMFactory,
			TelnoRenOnlineModel onlineModel, IUnitOfWork unitOfWork, TaskModel taskModel,
			ILicensedProductModel productModel, OnlineCacheModel onlineCacheModel,
			IStudentsAndGroupsModel studentsAndGroupsModel, TsvDataExporter tsvDataExporter,
			ISearchFiltersVM searchFiltersVM, IMailSettingsVM mailSettingsVM, IActiveStudentService activeStudentService,
			IStackModel stackModel, IGolfClubsVM golfClubsVM, ISchedulers schedulers,
			ICreateOrEditStudentVM createOrEditStudentVM, ISportActivityModel sportActivityModel,
			IFeatureFlagsModel featureFlagsModel, IGolfClubsVM goldClubsVM, IActivityFlagsModel activityFlagsModel,
			ILicenseService licenseService,
			IEmailProviderFactory emailProviderFactory,
			ICollectAnalyticsFactory collectAnalyticsFactory,
			INotificationSettingsVM notificationSettingsVM,
			IDownloadableRecordingModel downloadableRecordingModel,
			IMessageDialogService messageDialogService,
			IStationModel stationModel,
			IMessenger messenger,
			IApplicationModel applicationModel)
		{
			_messageDialogService = messageDialogService;
			_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
			_onlineCacheModel = onlineCacheModel;
			_activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
			_stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
			_settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
			_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
			_onlineModel = onlineModel ?? throw new ArgumentNullException(nameof(onlineModel));
			// Prune the explorer selection on the UI thread. Cannot be done on the DB-mutation
			// thread because _selectedTakes' change notifications are not thread-safe.
			_deletedTakeIds
				.ObserveOn(schedulers.UiDispatcher)
				.SubCatchLog(ApplySelectionPrune)
				.AddTo(_subscriptions);

			// Reselect the owner of a just-created session (see SelectOwnersOfAddedSessions).
			SelectOwnersOfAddedSessions(_addedSessions, schedulers.UiDispatcher, SelectOwnerOfAddedSession)
				.AddTo(_subscriptions);

			_selectedTakesReadOnly = new ReadOnlyObservableCollection<IExplorerTakeVM>(_selectedTakes);
			_visibleSelectedTakesReadOnly = new ReadOnlyObservableCollection<IExplorerTakeVM>(_visibleSelectedTakes);

			HideOnClose = true;
			StudentsList = selectStudent ?? throw new ArgumentNullException(nameof(selectStudent));
			ShowShop = productModel.ProductType == VelsaNoLicense.LicenseProducts.TourOrStudioPlus;
			StudentMedia = new StudentMediaVM(unitOfWork, schedulers);
			ImportVideo = new ImportVideoVM(studentsAndGroupsModel, unitOfWork, _settingsModel.General, activeStudentService, createOrEditStudentVM, featureFlagsModel);
			ExplorerMenu = new ExplorerMenuVM(this, StudentMedia, persistenceModel, workModel, dialogsVM, 
				tsvDataExporter, unitOfWork, activeStudentService, stackModel, 
				sportActivityModel, schedulers, _messageDialogService, messenger, applicationModel);
			PreviewControl = new ExplorerPreviewControlVM(settingsModel, this);
			SearchFilter = new SearchFilterVM(searchFiltersVM, this, unitVMFactory,
				sportActivityModel, workModel, goldClubsVM, productModel, activityFlagsModel, licenseService);
			TakeDropA = new TakeDropVM(this);
			TakeDropB = new TakeDropVM(this);
			NotificationSettings = notificationSettingsVM;

			SwingExplorerOnline = new SwingExplorerOnlineVM(schedulers);
			SwingExplorerLessons = new SwingExplorerLessonsVM(
				_unitOfWork, 
				onlineModel, 
				_settingsModel,
				mailSettingsVM,
				applicationPaths,
				taskModel,
				activeStudentService,
				productModel,
				emailProviderFactory,
				collectAnalyticsFactory,
				_messageDialogService
			);
			_vmFactory = new TakeRelatedViewModelFactory(
				this, settingsModel, unitOfWork, workModel, 
				activeStudentService, unitVMFactory, tsvDataExporter, dialogsVM,
				searchFiltersVM, playback, stackModel, golfClubsVM, _messageDialogService, studentsAndGroupsModel, stationModel
			);

			var comparer = CompositeComparer<ISessionVM>.Empty
				.ThenByDescending(new ValueComparer<ISessionVM>(v => v.Date));

			// Published so the sorted binding and the selection revalidation below share one
			// subscription; Connect is called only after both subscribers are attached.
			var published = _sessions
				.Connect()
				.Sort(comparer)
				.ObserveOn(ThreadingDiscipline.UiScheduler)
				.Bind(out _sortedSessions)
				.Publish();

			// Keep the activity and shaft of the listed takes in step with takes updated in the database.
			TelnoRen.Utilities.ObservableExtensions.SubCatchLog(Observable.FromEvent<Take>(
				add => unitOfWork.UpdatedTake += add,
				remove => unitOfWork.UpdatedTake -= remove), takeInfo =>
			{
				// Stops at the first session that lists the take. The database read runs for each
				// update, and a take that has since been deleted is ignored.
				foreach (var session in _sessions.Items)
				{
					var takeToEdit = session.Takes.Items.FirstOrDefault(f => f.TakeID == takeInfo.Id);
					if (takeToEdit != null)
					{
						
						_unitOfWork.Do(
							(db) =>
							{
								var take = db.GetTake(takeInfo.Id);

								if (take == null)
									return;
								
								takeToEdit.Activity = take.Activity;
								
								// The shaft is parsed without regard to case; a missing or unknown
								// value clears the property.
								takeToEdit.PelviRaShaft =
									Enum.TryParse(take.ShaftFitting?.Shaft, true, out MelraLin.VelsaNo.DomainModel.Analysis.ShaftFitting.PelviRa.PelviRaShaftEnum shaft)
										? shaft
										: null;
							});

						break;
					}
				}
			}).AddTo(_subscriptions);

			var anySessions = _sessions.CountChanged.Select(v => v > 0);
            
			_showInfoTextProp = Observable.CombineLatest(anySessions, this.WhenAnyValue(vm => vm.IsBusy), (anySessions1, isBusy) => !anySessions1 && !isBusy)
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, "Error when determining whether the info text is to be shown");
					return Observable.Empty<bool>();
				})
				.ToProperty(this, v => v.ShowInfoText);

			StudentsList.SortedStudentsAndGroupsSnapshots.Subscribe(SortedStudentsAndGroupsCollectionChanged).AddTo(_subscriptions);

			// Starts true before any task count arrives; after that it is true only when no tasks
			// remain.
			_enableFreeContentProp = Observable.FromEvent<int>(
					h => taskModel.RemainingTasksChanged += h,
					h => taskModel.RemainingTasksChanged -= h)
				.Select(count => count == 0)
				.StartWith(true)
				.ToProperty(this, v => v.EnableFreeContent);
			_showFreeContentProp = BuildFreeContentPipeline(
					// React to license changes, as depending on activation free content availability may change
					Observable.FromEvent(
							h => licenseService.LicenseChanged += h,
							h => licenseService.LicenseChanged -= h)
						// Prime the pipeline at subscription time so the startup count isn't blocked on the first license change
						.StartWith(Unit.Default),
					downloadableRecordingModel)
				.ToProperty(this, v => v.ShowFreeContent);

			var isDialogLoadedObservable = this.WhenAnyValue(vm => vm.IsDialogLoaded);
			var selectedStudentOrGroupObservable = this.WhenAnyValue(vm => vm.SelectedStudentOrGroup);

			_subscriptions.Add(
				BuildSessionRefreshPipeline(
						// Also react to student/group selection (which must wait until the dialog is loaded)
						selectedStudentOrGroupObservable
							.FreezeBy(isDialogLoadedObservable)
							.Select(_ => Unit.Default)
							// Plus completed session deletions/creations, even if they don't change the selection
							.Merge(_sessionRefreshRequests),
						UpdateSessionsForSelectedStudentOrGroupAsync)
					.Subscribe());

			// Whether every listed session has at least one take.
			var sessionsWithTakesObservable = _sessions.Connect().ToCollection()
				.Select(v => v.All(x => x.TakesCount > 0));
			// Message shown in the info text area depending on the current state.
			var filterCount = searchFiltersVM.SearchFilters.CountChanged;

			_infoTextProp = sessionsWithTakesObservable
				.CombineLatest(
					selectedStudentOrGroupObservable,
					filterCount,
					(anyTakes, selectedStudentOrGroup, searchFiltersCount) =>
					{
						if (!anyTakes)
							return string.Empty;
				
						if (searchFiltersCount > 0)
							return Loc.Service.GetString("Library.Status.NoMatchingTakes");

						return selectedStudentOrGroup != null
							? selectedStudentOrGroup.IsStudent ? "No recordings for this user." : "No recordings in this group."
							: featureFlagsModel.Users.GroupsCreation.Value
							? Loc.Service.GetString("Library.Prompt.SelectUserOrGroup")
							: Loc.Service.GetString("Library.Prompt.SelectUser");
					})
				.Catch((Exception e) =>
				{
					Log.VM.Error(e, "Error when determining the info text");
					return Observable.Empty<string>();
				})
				.ToProperty(this, v => v.InfoText);

			// Revalidate the selection whenever the sessions or their visible takes change, so
			// takes filtered out of view drop out of the visible selection.
			published
				.Select(_ => Unit.Default)
				.Merge(published.MergeMany(sessionVm => ((INotifyCollectionChanged)sessionVm.FilteredTakes)
					.ObserveCollectionChanges()
					.Select(_ => Unit.Default)))
				.SubCatchLog(_ =>
				{
					UpdateVisibleSelections();
					NotifySelectionChanged();
				})
				.AddTo(_subscriptions);

			_subscriptions.Add(published.Connect());

			_workModel.TakeClosed += WorkModelOnTakeClosed;
			
			_activeStudentService.ActiveStudentChanged += WorkspaceActiveStudentChanged;
			_activeStudentService.ActiveStudentGroupChanged += WorkspaceActiveStudentGroupChanged;
			
			_unitOfWork.AddedSession += OnUnitOfWorkAddedSession;
			// Classify the callback payloads off the DB thread - see _deletedTakeIds.
			_unitOfWork.DeletedSession += OnUnitOfWorkDeletedSession;
			_unitOfWork.DeletedStudent += OnUnitOfWorkDeletedStudent;
			_unitOfWork.DeletedTake += OnUnitOfWorkDeletedTake;
			
			SwingExplorerLessons.ShowLessonPreviewDialog += SwingExplorerLessonsOnShowLessonPreviewDialog;
			SwingExplorerLessons.CloseDialog += SwingExplorerLessonsOnCloseDialog;
		}

		private void WorkModelOnTakeClosed(TakeClosedEventArgs args)
		{
			if (args.ViewPort == ViewPort.TakeA)
				TakeDropA.Take = null;
			else
				TakeDropB.Take = null;
		}

		public override void RaiseCloseDialog()
		{
			TakeDropA.Take = null;
			TakeDropB.Take = null;
			base.RaiseCloseDialog();
		}

		#endregion

		public bool DropChanged { private get; set; }

		public bool ShowShop
		{
			get => _showShop;
			set => this.RaiseAndSetIfChanged(ref _showShop, value);
		}

		#region properties

		public ISearchFilterVM SearchFilter { get; }

		public ITakeDropVM TakeDropA { get; }

		public ITakeDropVM TakeDropB { get; }

        public INotificationSettingsVM NotificationSettings { get; }

        /// <summary>
        /// The GC.Collect at the end comes after the session VMs are disposed, so their image data
        /// can be reclaimed.
        /// </summary>
        public void Close()
		{
			// Dispose of the session VMs and clear the whole list in one edit.
			_sessions.Edit(list =>
			{
				foreach (var session in list)
				{
					session.Dispose();
				}
				list.Clear();
			});

			SearchFilter.SearchVisible = false;

			ClearAllSelections();

			DropChanged = false;

			if (StudentsList != null)
			{
				StudentsList.SearchText = "";
			}

			// Forcing a GarbageCollector run since memory usage when disposing ViewModelControlImages is not reflected in the GC memory summary.
			// It can still be a lot of image data that needs to be freed when exiting the library. Observed it go from ~10MB to ~600MB when
			// opening the library, so it is definitely worth requesting memory allocations to be freed up.
			GC.Collect();
		}

		public ReadOnlyObservableCollection<ISessionVM> SortedSessions => _sortedSessions;

		public ISelectStudentOrGroupVM StudentsList { get; }
        public IExplorerMenuVM ExplorerMenu { get; }
		public IExplorerPreviewControlVM PreviewControl { get; }
		public IStudentMediaVM StudentMedia { get;}
		public IImportVideoVM ImportVideo { get; }

		public event Action<IStudentOrGroupVM> ScrollIntoView;

		public event Action<IExplorerTakeVM> LastSelectedTakeChanged;

		public event NotifyCollectionChangedEventHandler SelectionChanged;

		public event Action<IExplorerTakeVM> SelectedTakeChanged;

		public IStudentOrGroupVM SelectedStudentOrGroup
		{
			get => _selectedStudentOrGroup;
			set
			{
				// Changing the owner clears the take selection and the selected session before the
				// refresh pipeline reloads the sessions.
				if (_selectedStudentOrGroup != value)
				{
					this.RaiseAndSetIfChanged(ref _selectedStudentOrGroup, value);

					ClearAllSelections();
					SelectedSession = null;
					ScrollIntoView?.Invoke(_selectedStudentOrGroup);
					if (value != null)
						Log.VM.Debug($"Selected {(value.IsStudent ? "student" : "group")} [{value.Name}].");
					else
						Log.VM.Debug("Selection cleared.");
				}

			}
		}

		/// <summary>
		/// Regular and downloadable selections exclude each other; setting one clears the other's
		/// backing field and raises its change by hand.
		/// </summary>
		public IStudentOrGroupVM SelectedRegularStudentOrGroup
		{
			get => _selectedRegularStudentOrGroup;
			set
			{
				this.RaiseAndSetIfChanged(ref _selectedRegularStudentOrGroup, value);
				_selectedDownloadableStudent = null;
				this.RaisePropertyChanged(nameof(SelectedDownloadableStudent));

				SelectedStudentOrGroup = value;
			}
		}

		public IStudentOrGroupVM SelectedDownloadableStudent
		{
			get => _selectedDownloadableStudent;
			set
			{
				this.RaiseAndSetIfChanged(ref _selectedDownloadableStudent, value);
				_selectedRegularStudentOrGroup = null;
				this.RaisePropertyChanged(nameof(SelectedRegularStudentOrGroup));

				SelectedStudentOrGroup = value;
			}
		}

		public ISwingExplorerOnlineVM SwingExplorerOnline { get; }

		public ISwingExplorerLessonsVM SwingExplorerLessons { get; }
		
		/// <summary>
		/// Snapshot of the takes currently selected by the user. Read-only so only
		/// the toolbar/selection helpers can mutate it.
		/// </summary>
		public ReadOnlyObservableCollection<IExplorerTakeVM> SelectedTakes => _selectedTakesReadOnly;
		
		public ReadOnlyObservableCollection<IExplorerTakeVM> VisibleSelectedTakes => _visibleSelectedTakesReadOnly;

		/// <summary>
		/// Most recently selected take. When it is set to null reset selection.
		/// </summary>
		public IExplorerTakeVM LastSelectedTake
		{
			get => _lastSelectedTake;
			set
			{
				this.RaiseAndSetIfChanged(ref _lastSelectedTake, value);
				
				this.RaisePropertyChanged(nameof(CanUploadTakesToObvaNex));
				LastSelectedTakeChanged?.Invoke(value);
			}
		}

		#endregion

		#region multi-select management

		// Explicit IMultiSelectManager<IExplorerTakeVM> members.
		ReadOnlyObservableCollection<IExplorerTakeVM> IMultiSelectManager<IExplorerTakeVM>.SelectedItems => SelectedTakes;

		IExplorerTakeVM IMultiSelectManager<IExplorerTakeVM>.LastSelectedItem => LastSelectedTake;
		
		public int TotalSelectedCount => _selectedTakes.Count;
		
		public int VisibleSelectedCount => _visibleSelectedTakes.Count;
		
		public string SelectionCountText
		{
			get
			{
				if (TotalSelectedCount == 0)
					return "";
				var takeLabel = TotalSelectedCount == 1 ? "take" : "takes";

				return TotalSelectedCount != VisibleSelectedCount
					? Loc.Service.GetFormattedString("Library.Status.SelectionCount", VisibleSelectedCount, TotalSelectedCount)
					: $"{TotalSelectedCount} {takeLabel} selected";
			}
		}

		public bool AllVisibleSelected => GetAllVisibleTakes().All(t => _selectedTakes.Contains(t));
		
		public bool HasHiddenSelections => TotalSelectedCount > VisibleSelectedCount;

		public bool HasMultipleTakesSelected => TotalSelectedCount > 1;

		
		/// <summary>
		/// Open either the compare tool or the regular analysis tool.
		/// </summary>
		public ICommand OpenCommand => _openCommand ??= ReactiveCommand.Create(() => OpenTakeAsync().ForgetAsync());

		public ICommand ShopTourSwingsWebsiteCommand => _shopTourSwingsWebsiteCommand ??=
			ReactiveCommand.Create(OpenShopTourSwingsWebsite);
		
		public ICommand DownloadableContentPopupCommand => _downloadableContentPopupCommand ??=
			ReactiveCommand.Create(() => Messenger.Default.Send(new PromoteDownloadableRecordingMessage()));

		public ICommand UploadTakesToObvaNexCommand => _uploadTakesToObvaNexCommand ??=
			ReactiveCommand.CreateFromTask(async () =>
			{
				try
				{
					await UploadTakesToObvaNexAsync();
				}
				catch (Exception e)
				{
					Log.VM.Error(e, "Failed to upload take(s) to online");
					_messageDialogService.ShowErrorDialog(FailedToUploadTakesTitle, FailedToUploadTakesMessage);
				}
			});

		#endregion multi-select management

		#region selection commands

		/// <summary>
		/// Clear selection followed by selecting the given take. Pass null to clear selection.
		/// </summary>
		public ICommand SelectTakeCommand => ReactiveCommand.Create((object obj) =>
		{
			if (obj is IExplorerTakeVM take)
				SelectTake(take);
			else
				ClearAllSelections();
		});

		/// <summary>
		/// Toggle the selection state of the take.
		/// </summary>
		public ICommand ToggleTakeSelectionCommand => ReactiveCommand.Create<IExplorerTakeVM>(ToggleTakeSelection);

		/// <summary>
		/// Select a range of takes, or if none are selected regularly, use the clicked one as anchor.
		/// takes: [t1, t2, t3, t4]
		/// anchor t1 + refer t2 = [t1, t2]
		/// anchor t1 + refer t4 = [t1, t2, t3, t4]
		/// </summary>
		public ICommand SelectRangeCommand => ReactiveCommand.Create((object[] args) =>
		{
			if (args is not [IExplorerTakeVM firstTake, IExplorerTakeVM secondTake, ..])
				return;
			
			SelectRange(firstTake, secondTake);
		});

		/// <summary>
		/// Clear the selection. Equivalent to pressing escape in the listbox.
		/// </summary>
		public ICommand ClearAllSelectionsCommand => ReactiveCommand.Create(ClearAllSelections);

		/// <summary>
		/// Add all visible takes in all sessions to the selection.
		/// </summary>
		public ICommand SelectAllVisibleCommand => ReactiveCommand.Create(() =>
		{
			foreach (var take in GetAllVisibleTakes().ToList())
			{
				if (!_selectedTakes.Contains(take))
				{
					_selectedTakes.Add(take);
				}
			}
			
			UpdateVisibleSelections();
			NotifySelectionChanged();
		});

		/// <summary>
		/// Removes all selections that are currently visible in the UI.
		/// </summary>
		public ICommand ClearVisibleSelectionCommand => ReactiveCommand.Create(() =>
		{
			var visibleTakes = GetAllVisibleTakes().ToHashSet();
			foreach (var take in _selectedTakes.Where(visibleTakes.Contains).ToList())
			{
				_selectedTakes.Remove(take);
			}
		
			// Update LastSelectedTake if it was one of the removed takes
			if (LastSelectedTake != null && visibleTakes.Contains(LastSelectedTake))
			{
				LastSelectedTake = _selectedTakes.LastOrDefault();
			}
			
			UpdateVisibleSelections();
			NotifySelectionChanged();
		});

		/// <summary>
		/// Clear selection of all takes that are not currently visible in the UI.
		/// </summary>
		public ICommand ClearHiddenSelectionsCommand => ReactiveCommand.Create(() =>
		{
			var visibleTakes = GetAllVisibleTakes().ToHashSet();
			foreach (var take in _selectedTakes.Where(t => !visibleTakes.Contains(t)).ToList())
			{
				_selectedTakes.Remove(take);
			}
			
			UpdateVisibleSelections();
			NotifySelectionChanged();
		});

		/// <summary>
		/// Open the currently selected take(s).
		/// </summary>
		public ICommand OpenSelectedTakesCommand => ReactiveCommand.CreateFromTask(OpenSelectedTakesAsync);

		/// <summary>
		/// Delete all currently selected (and visible) takes.
		/// </summary>
		public ICommand DeleteSelectedTakesCommand => ReactiveCommand.Create(DeleteSelectedTakes);

		public void DeleteSelectedTakes()
		{
			// The ids are captured now; the confirmation callback deletes this snapshot even if
			// the selection changes while the dialog is open.
			var takeIdsToDelete = TakeIdsToActOn();
			if (takeIdsToDelete.Count == 0)
				return;

			// This operation can take some time, so ask the user whether he is sure.
			Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Delete recording(s)",
				ExplorerDeleteQuestion.For(takeIdsToDelete.Count), MessageBoxButton.YesNo,
				new NotificationMessageAction<MessageBoxResult>(string.Empty,
					result => DeleteSelectedTakesCallback(result, takeIdsToDelete))));
		}

		/// <summary>
		/// The takes the selection toolbar commands (Delete, Add to Stack, Add to Export and Open) act on:
		/// the selection intersected with the currently visible/filtered takes, in selection order.
		/// A hidden take is never acted on.
		/// </summary>
		private List<IExplorerTakeVM> TakesToActOn()
		{
			var visibleTakes = GetAllVisibleTakes().ToHashSet();
			return _selectedTakes.Where(visibleTakes.Contains).ToList();
		}
		
		private List<int> TakeIdsToActOn() => TakesToActOn().Select(v => v.TakeID).ToList();

		private void DeleteSelectedTakesCallback(MessageBoxResult messageBoxResult, List<int> takeIdsToDelete)
		{
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				try
				{
                    _unitOfWork.Do(ctx =>
                    {
                        ctx.DeleteTakes(takeIdsToDelete);
                        // Empty sessions are removed in the same unit of work, but sessions
                        // currently in use by the active student service are kept.
                        ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
                    });

					ClearAllSelections();
				}
				catch (Exception)
				{
					var message = new TelnoRenDialogMessage("Error while deleting recording(s)",
						"An unexpected error occurred while deleting selected recording(s).",
						icon: TelnoRenDialogsEnum.MessageError);
					Messenger.Default.Send(message);

					// Rethrown after the dialog is sent, so the command sees the failure too.
					throw;
				}
			}
		}

		public ICommand AddSelectedToStackCommand =>
			ReactiveCommand.Create(() => { _stackModel.Add(TakeIdsToActOn()); });

		public ICommand AddSelectedToExportCommand => ReactiveCommand.Create(() =>
		{
			foreach (var take in TakesToActOn())
				StudentMedia.AddTake(take);
		});

		public ExplorerSection SelectedSection
		{
			get => _selectedSection;
			set
			{
				this.RaiseAndSetIfChanged(ref _selectedSection, value);
				SelectedSectionChanged?.Invoke(value);
			}
		}

		public event Action<ExplorerSection> SelectedSectionChanged;

		public ISessionVM SelectedSession
		{
			get => _selectedSession;
			set
			{
				var oldValue = _selectedSession;
			
				if (ReferenceEquals(oldValue, value))
					return;

				if (oldValue != null)
					oldValue.IsSelected = false;

				if (value != null)
				{
					value.IsSelected = true;
				}

				this.RaiseAndSetIfChanged(ref _selectedSession, value);
				SelectedSessionChanged?.Invoke(value);
			}
		}

		public bool ShowInfoText => _showInfoTextProp.Value;
		public bool EnableFreeContent => _enableFreeContentProp.Value;
		public bool ShowFreeContent => _showFreeContentProp.Value;
		public string InfoText => _infoTextProp.Value;

		public event Action<ISessionVM> SelectedSessionChanged;

		public void AddSessionToStack(int? studentSessionId, int? groupSessionId)
		{
		    try
		    {
		        var session = GetSessionVM(studentSessionId, groupSessionId);
		        var takes = session.Takes.Items.Select(t => t.TakeID);

		        _stackModel.Add(takes);
		    }
		    catch (Exception e)
		    {
		        Log.VM.Error(e, "Unexpected error.");
		    }
		}

		public void DeleteSession(int? studentSessionId, int? groupSessionId)
		{
			var activeSession = _activeStudentService.ActiveSession;
			// Relies on && binding tighter than ||: the session is blocked if the student session
			// id or the group session id matches the active session.
			if (activeSession is SessionStudent activeSessionStudent &&
			    activeSessionStudent.Id == studentSessionId ||
			    activeSession is SessionGroup activeSessionGroup && activeSessionGroup.Id == groupSessionId)
			{
				var message = new TelnoRenDialogMessage("Can't delete session",
					"Can't delete the active session. Try again after starting a new student session.",
					icon: TelnoRenDialogsEnum.MessageError);
				Messenger.Default.Send(message);
				return;
			}

			if (studentSessionId != null)
			{
				_unitOfWork.Do(db => db.DeleteStudentSession(studentSessionId.Value));
            }

			if (groupSessionId != null)
			{
				_unitOfWork.Do(db => db.DeleteGroupSession(groupSessionId.Value));
			}
		}

		public void AddTakeToExportList(ITakeVM takeVm)
		{
			StudentMedia.AddTake(takeVm);
		}

		public void AddSessionToExportList(int? studentSessionId, int? groupSessionId)
		{
			try
			{
				var session = GetSessionVM(studentSessionId, groupSessionId);
				var takes = session.Takes.Items.ToList().ToList();

				foreach (var take in takes)
				{
					StudentMedia.AddTake(take);
				}
			}
			catch (Exception e)
			{
				Log.VM.Error(e, "Unexpected error.");
			}
		}

		public Task OpenTakeAsync(ViewPort viewport, ITakeVM take)
		{
			if (take != null)
			{
				// Close dialog
				RaiseCloseDialog();

				return Task.Run(() => _workModel.OpenTakeAsync(viewport, take.TakeID));
			}
		
			return Task.CompletedTask;
		}

		/// <summary>
		/// With three or more takes only the first is opened, in viewport A. In every case all the
		/// takes are also added to the stack.
		/// </summary>
		private async Task OpenSelectedTakesAsync()
		{
			var selectedTakes = TakesToActOn();
			if (selectedTakes.Count == 0)
				return;

			RaiseCloseDialog();

			if (selectedTakes.Count == 1)
			{
				// Single take - open in viewport A
				await Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeA, selectedTakes[0].TakeID));
			}
			else if (selectedTakes.Count == 2)
			{
				// Two takes - open in both viewports
				await Task.WhenAll(
					Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeA, selectedTakes[0].TakeID)),
					Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeB, selectedTakes[1].TakeID))
				);
			}
			else
			{
				// More than two takes - open first in A, add rest to stack
				await Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeA, selectedTakes[0].TakeID));
			}

			// Add all selected takes to stack
			_stackModel.Add(selectedTakes.Select(t => t.TakeID));
		}

		public event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;

		public event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
		
		public event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;

		/// <summary>
		/// Expanding or collapsing sessions can reset SelectedSession, so it is saved first and
		/// restored at the end.
		/// </summary>
		public bool ExpandAllSessions
		{
			get => _expandAllSessions;
			set
			{
				// Storing a reference to selected session since we are firing off an update to sessions collection, which means the setter below
				// will be fired, which will set it to null.
				var selectedSession = _selectedSession;
				
				this.RaiseAndSetIfChanged(ref _expandAllSessions, value);

				foreach (var session in _sessions.Items.ToList())
				{
					session.IsExpanded = _expandAllSessions;
				}

				// When collapsing, the selected session is kept open.
				if (!_expandAllSessions && SelectedSession != null)
				{
					SelectedSession.IsExpanded = true;
				}
				
				// Restore...
				SelectedSession = selectedSession;
			}
		}

		#region selection management

		/// <summary>Single-select: clear all selections and select only this take.</summary>
		public void SelectTake(IExplorerTakeVM take)
		{
			if (take == null)
				return;

			// Clearing first keeps the selection to exactly this one take.
			_selectedTakes.Clear();
			ExitRangeSelectionMode();

			if (!_selectedTakes.Contains(take))
				_selectedTakes.Add(take);

			LastSelectedTake = take;
			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>Ctrl+click semantics: toggle this take in/out of the selection.</summary>
		public void ToggleTakeSelection(IExplorerTakeVM take)
		{
			if (take == null)
				return;

			ExitRangeSelectionMode();

			// Remove returns false when the take was not selected, so this branch decides between
			// deselecting and selecting.
			if (_selectedTakes.Remove(take))
			{
				// Keep LastSelectedTake coherent with the new selection: point it at the last
				// remaining take, or null if nothing remains.
				if (LastSelectedTake == take)
					LastSelectedTake = _selectedTakes.LastOrDefault();
			}
			else
			{
				_selectedTakes.Add(take);
				LastSelectedTake = take;
			}

			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		/// Shift+click semantics: first shift-click starts a multi-select, subsequent shift-clicks
		/// extend/shrink selection in that one direction only from the starting point.
		/// </summary>
		public void SelectRange(IExplorerTakeVM fromTake, IExplorerTakeVM toTake)
		{
			// The first shift-click replaces the selection with the anchor; later shift-clicks
			// measure from that same anchor until a plain or toggle click, a clear, or deletion of
			// the anchor leaves range mode.
			if (!_isInRangeSelectionMode)
			{
				StartRangeSelection(fromTake);
				// Anchor selected. If the end of the selection is the anchor itself, stop here.
				if (fromTake == toTake)
					return;
			
				// Continue selecting in the same visit.
				SelectRangeFromAnchor(toTake);
			}
			else
			{
				SelectRangeFromAnchor(toTake);
			}
		}

		/// <summary>
		/// Select the clicked take to be the anchor in the potential coming shift click.
		/// </summary>
		private void StartRangeSelection(IExplorerTakeVM anchorItem)
		{
			if (anchorItem == null) 
				return;
			
			_selectedTakes.Clear();
			_isInRangeSelectionMode = true;
			_rangeSelectionAnchor = anchorItem;
			_selectedTakes.Add(anchorItem);
			LastSelectedTake = anchorItem;

			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		/// Select all visible takes from the anchor up to target (inclusive). Becomes the new selection (replaces whatever was there).
		/// </summary>
		private void SelectRangeFromAnchor(IExplorerTakeVM targetItem)
		{
			if (!_isInRangeSelectionMode || _rangeSelectionAnchor == null || targetItem == null) 
				return;
			
			// Range indices come from the concatenated visible takes across sessions in sorted
			// order, so a range may span several sessions. Example: visible [t1..t6], anchor t2
			// and target t5 select t2..t5; target t1 afterwards selects t1..t2.
			var allVisibleTakes = GetAllVisibleTakesAcrossAllSessions().ToList();
			var anchorIndex = allVisibleTakes.IndexOf(_rangeSelectionAnchor);
			var targetIndex = allVisibleTakes.IndexOf(targetItem);
		
			// Either end being hidden or gone leaves the selection unchanged.
			if (anchorIndex < 0 || targetIndex < 0) 
				return;
			
			var startIndex = Math.Min(anchorIndex, targetIndex);
			var endIndex = Math.Max(anchorIndex, targetIndex);
			var rangeTakes = new HashSet<IExplorerTakeVM>();
			for (var i = startIndex; i <= endIndex; i++)
			{
				rangeTakes.Add(allVisibleTakes[i]);
			}
			
			// Apply diff to selected collection after range item identification.
			_selectedTakes.EditDiff(rangeTakes);
			
			LastSelectedTake = targetItem;

			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		/// Reset all range tracking.
		/// </summary>
		private void ExitRangeSelectionMode()
		{
			_isInRangeSelectionMode = false;
			_rangeSelectionAnchor = null;
		}
		
		/// <summary>
		/// Concatenate all visible (filtered) takes in all sessions into one collection.
		/// </summary>
		private IEnumerable<IExplorerTakeVM> GetAllVisibleTakesAcrossAllSessions()
		{
			return SortedSessions.SelectMany(session => session.FilteredTakes);
		}

		/// <summary>
		/// Clear the selection and exit range mode.
		/// </summary>
		public void ClearAllSelections()
		{
			ExitRangeSelectionMode();
			_selectedTakes.Clear();
			LastSelectedTake = null;
			
			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		///  Bulk-select every take in a session. 
		/// </summary>
		public void SelectAllInSession(ISessionVM session, bool visibleOnly = true)
		{
			if (session == null)
				return;

			var takesToSelect = visibleOnly ? session.FilteredTakes : session.Takes.Items;
			foreach (var take in takesToSelect)
			{
				if (!_selectedTakes.Contains(take))
				{
					_selectedTakes.Add(take);
				}
			}
			
			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		/// Concatenate all visible (filtered) takes in all sessions into one collection.
		/// </summary>
		private IEnumerable<IExplorerTakeVM> GetAllVisibleTakes()
		{
			return SortedSessions.SelectMany(s => s.FilteredTakes);
		}

		/// <summary>
		/// Rebuilt from scratch in selection order, so VisibleSelectedTakes always keeps the order
		/// of SelectedTakes.
		/// </summary>
		private void UpdateVisibleSelections()
		{
			// Rebuild the visible-subset collection in the order of the underlying selection
			var currentVisible = GetAllVisibleTakes().ToHashSet();
			var visibleInOrder = _selectedTakes.Where(t => currentVisible.Contains(t)).ToList();
			
			_visibleSelectedTakes.Clear();
			foreach (var take in visibleInOrder)
			{
				_visibleSelectedTakes.Add(take);
			}
		}

		/// <summary>
		/// Derived selection properties are raised here in one place; any path that changes
		/// _selectedTakes has to call this, or counts and the upload enablement go stale.
		/// </summary>
		private void NotifySelectionChanged()
		{
			this.RaisePropertyChanged(nameof(TotalSelectedCount));
			this.RaisePropertyChanged(nameof(VisibleSelectedCount));
			this.RaisePropertyChanged(nameof(SelectionCountText));
			this.RaisePropertyChanged(nameof(AllVisibleSelected));
			this.RaisePropertyChanged(nameof(HasHiddenSelections));
			this.RaisePropertyChanged(nameof(CanUploadTakesToObvaNex));
			this.RaisePropertyChanged(nameof(HasMultipleTakesSelected));

			// A Reset is sent instead of precise change events because the whole selection may
			// have been rewritten.
			SelectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Explicit interface members that delegate to the matching concrete members above.
		/// </summary>
		void IMultiSelectManager<IExplorerTakeVM>.SelectItem(IExplorerTakeVM item) => SelectTake(item);

		void IMultiSelectManager<IExplorerTakeVM>.ToggleItemSelection(IExplorerTakeVM item) => ToggleTakeSelection(item);

		void IMultiSelectManager<IExplorerTakeVM>.SelectRange(IExplorerTakeVM fromItem, IExplorerTakeVM toItem, IEnumerable<IExplorerTakeVM> availableItems) =>
			SelectRange(fromItem, toItem);

		void IMultiSelectManager<IExplorerTakeVM>.ClearAllSelections() => ClearAllSelections();

		void IMultiSelectManager<IExplorerTakeVM>.SelectAll(IEnumerable<IExplorerTakeVM> items)
		{
			foreach (var item in items)
				if (!_selectedTakes.Contains(item))
					_selectedTakes.Add(item);

			UpdateVisibleSelections();
			NotifySelectionChanged();
		}
		#endregion selection management
		
		/// <summary>
		/// Repeat calls do nothing. The flag is set in finally, so a failure partway still marks
		/// the instance disposed.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}
			
			try
			{
				_infoTextProp.Dispose();
				_showInfoTextProp.Dispose();
				_enableFreeContentProp.Dispose();
				_showFreeContentProp.Dispose();
				_subscriptions.Dispose();
				
				_activeStudentService.ActiveStudentChanged -= WorkspaceActiveStudentChanged;
				_activeStudentService.ActiveStudentGroupChanged -= WorkspaceActiveStudentGroupChanged;
				
				_unitOfWork.AddedSession -= OnUnitOfWorkAddedSession;
                _unitOfWork.DeletedSession -= OnUnitOfWorkDeletedSession;
                _unitOfWork.DeletedStudent -= OnUnitOfWorkDeletedStudent;
				_unitOfWork.DeletedTake -= OnUnitOfWorkDeletedTake;
				
				_workModel.TakeClosed -= WorkModelOnTakeClosed;
				
				PreviewControl.Dispose();
				ExplorerMenu.Dispose();
				SwingExplorerLessons.Dispose();
				SearchFilter.Dispose();
				
				_sessionRefreshRequests.Dispose();
				_sessions.Dispose();
				_deletedTakeIds.Dispose();
                _addedSessions.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		#endregion

		#region private methods

		private void SwingExplorerLessonsOnCloseDialog()
		{
			RaiseCloseDialog();
		}

		private void SwingExplorerLessonsOnShowLessonPreviewDialog(ILessonPreviewDialogVM lessonPreviewDialogVM)
		{
			ShowLessonPreviewDialog?.Invoke(lessonPreviewDialogVM);
		}

		/// <summary>
		/// Keeps the current selection if it is still listed, otherwise selects the first entry. An
		/// empty snapshot leaves the selection as it is.
		/// </summary>
		private void SortedStudentsAndGroupsCollectionChanged(IReadOnlyCollection<IStudentOrGroupVM> studentOrGroupVmsList)
		{
			if (studentOrGroupVmsList.Count > 0)
			{
				if (SelectedStudentOrGroup != null && studentOrGroupVmsList.Contains(SelectedStudentOrGroup))
				{
					return;
				}

				var first = studentOrGroupVmsList.FirstOrDefault();
				if (first != null)
				{
					SelectedStudentOrGroup = first;
				}
			}
		}


		/// <summary>New session created. React when session belongs to current student/group.</summary>
		private void OnUnitOfWorkAddedSession(ISession session, Student student)
		{
			// Signal to listener who selects the new session. See SelectOwnersOfAddedSessions.
			_addedSessions.OnNext(session);
		}

		/// <summary>
		/// Hands each added session to <paramref name="selectOwner"/> on the UI scheduler.
		/// </summary>
		internal static IDisposable SelectOwnersOfAddedSessions(IObservable<ISession> addedSessions, IScheduler uiScheduler,
			Action<ISession> selectOwner)
		{
			ArgumentNullException.ThrowIfNull(addedSessions, nameof(addedSessions));
			ArgumentNullException.ThrowIfNull(uiScheduler, nameof(uiScheduler));
			ArgumentNullException.ThrowIfNull(selectOwner, nameof(selectOwner));

			return addedSessions
				.ObserveOn(uiScheduler)
				.SubCatchLog(selectOwner);
		}

		/// <summary>
		/// Selects the student or group owning the added session, or refreshes its sessions if it is already selected.
		/// </summary>
		private void SelectOwnerOfAddedSession(ISession session)
		{
			try
			{
				var owner = GetStudentOrGroupVmForSession(session);
				if (owner == null)
					return;

				// An already selected owner would not trigger the WhenAnyValue pipeline, so an
				// explicit refresh request is sent for it.
				if (owner == SelectedStudentOrGroup)
					_sessionRefreshRequests.OnNext(Unit.Default);
				else
					SelectedStudentOrGroup = owner;
			}
			catch (Exception e)
			{
				Log.VM.Error(e, "Error occurred.");
			}
		}

		private IStudentOrGroupVM GetStudentOrGroupVmForSession(ISession session)
		{
			ArgumentNullException.ThrowIfNull(session, nameof(session));

			var studentSession = session as SessionStudent;
			var groupSession = session as SessionGroup;

			IStudentOrGroupVM studentOrGroupVm = null;
			if (studentSession != null)
				studentOrGroupVm = StudentsList.GetStudentVm(studentSession.Student.Id);
			else if (groupSession != null)
				studentOrGroupVm = StudentsList.GetGroupVm(groupSession.StudentGroup.Id);

			return studentOrGroupVm;
		}

		private void WorkspaceActiveStudentGroupChanged(StudentGroup studentGroup)
		{
			SelectedStudentOrGroup = studentGroup == null ? null : StudentsList.GetGroupVm(studentGroup.Id);
		}

		private void WorkspaceActiveStudentChanged(Student student)
		{
			SelectedStudentOrGroup = student == null ? null : StudentsList.GetStudentVm(student.Id);
		}

		/// <summary>
		/// Runs <paramref name="refreshAsync"/> for each request, cancelling a refresh still running when a new
		/// request arrives. Failures are logged and do not end the pipeline.
		/// </summary>
		internal static IObservable<Unit> BuildSessionRefreshPipeline(IObservable<Unit> refreshRequests,
			Func<CancellationToken, Task> refreshAsync)
		{
			ArgumentNullException.ThrowIfNull(refreshRequests, nameof(refreshRequests));
			ArgumentNullException.ThrowIfNull(refreshAsync, nameof(refreshAsync));

			// Switch drops the inner observable of the previous request when a new one arrives,
			// which disposes FromAsync and cancels its token. The Catch sits on each inner
			// observable so one failed refresh does not end the outer stream and later requests
			// still run.
			return refreshRequests
				.Select(_ => Observable.FromAsync(refreshAsync)
					.Catch((Exception e) =>
					{
						Log.VM.Error(e, "Failed to refresh the sessions of the selected student or group");
						return Observable.Empty<Unit>();
					}))
				.Switch();
		}

		/// <summary>
		/// Emits whether downloadable recordings are available, rechecked on each request. A failed check hides free content.
		/// </summary>
		internal static IObservable<bool> BuildFreeContentPipeline(IObservable<Unit> refreshRequests,
			IDownloadableRecordingModel downloadableRecordingModel)
		{
			ArgumentNullException.ThrowIfNull(refreshRequests, nameof(refreshRequests));
			ArgumentNullException.ThrowIfNull(downloadableRecordingModel, nameof(downloadableRecordingModel));

			// SelectMany rather than Switch: every license change starts its own check and all
			// results are emitted, so overlapping checks can finish in any order. A failed check
			// yields false instead of ending the stream.
			return refreshRequests
				.SelectMany(_ => Observable.FromAsync(() => downloadableRecordingModel.CountAvailableRecordings())
					.Select(count => count > 0)
					.Catch((Exception e) =>
					{
						Log.VM.Warn(e, "Could not check for downloadable recordings; hiding free content");
						return Observable.Return(false);
					}));
		}

        /// <summary>Removes the deleted session from the list and prunes its takes from the selection
        /// on the UI scheduler.</summary>
        private void OnUnitOfWorkDeletedSession(ISession session, List<int> relatedTakeIds)
        {
            var groupSession = session as SessionGroup;
            var studentSession = session as SessionStudent;

            if (studentSession != null)
            {
                // Remove is given null when no listed session matches, for example when the
                // deleted session belongs to another student.
                _sessions.Edit(list => list.Remove(
                    list.FirstOrDefault(s => s.StudentSessionId == studentSession.Id)));
            }

            if (groupSession != null)
            {
                _sessions.Edit(list => list.Remove(
                    list.FirstOrDefault(s => s.GroupSessionId == groupSession.Id)));
            }

            // Raised after the session is removed from the list; the prune itself runs later on
            // the UI thread.
            _deletedTakeIds.OnNext(TakeIdsToDropFromSelection(session, relatedTakeIds));
        }

        private void OnUnitOfWorkDeletedStudent(Student student, List<int> deletedTakeIds)
        {
            // Takes were deleted as well — prune those from the selection on the UI thread.
            _deletedTakeIds.OnNext(deletedTakeIds ?? new List<int>());
        }

        private void OnUnitOfWorkDeletedTake(Take take)
        {
            if (take == null)
                return;

            _deletedTakeIds.OnNext([take.Id]);
        }

		/// <summary>
		/// Take ids dropped from the explorer selection because a session was deleted: those of a
		/// deleted student session. Group session takes are not dropped.
		/// </summary>
		internal static List<int> TakeIdsToDropFromSelection(ISession session, IEnumerable<int> relatedTakeIds)
		{
			// Only student sessions contribute ids; for any other session type or null ids the
			// result is an empty list, so the selection is left untouched.
			if (session is not SessionStudent || relatedTakeIds == null)
				return new List<int>();

			return relatedTakeIds.ToList();
		}

		/// <summary>
		/// The selected entries whose take was deleted, the take to be last selected afterwards and
		/// whether range selection is to be left. <paramref name="LastSelected"/> becomes the last
		/// surviving entry when the previous last selected one was removed; <paramref name="ExitRangeSelection"/>
		/// is true when the range anchor was removed.
		/// </summary>
		internal sealed record SelectionPrune<T>(List<T> RemovedEntries, T LastSelected, bool ExitRangeSelection)
			where T : class;

		/// <summary>
		/// Pure planning step kept separate from the UI collections. Example: selection [t5, t7,
		/// t9] with deleted ids {7, 9}, last selected t9 and anchor t5 gives removed [t7, t9], last
		/// selected t5 and no range exit.
		/// </summary>
		internal static SelectionPrune<T> PlanSelectionPrune<T>(
			IEnumerable<T> selection,
			Func<T, int> takeIdOf,
			IEnumerable<int> deletedTakeIds,
			T lastSelected,
			T rangeSelectionAnchor)
			where T : class
		{
			ArgumentNullException.ThrowIfNull(selection, nameof(selection));
			ArgumentNullException.ThrowIfNull(takeIdOf, nameof(takeIdOf));
			ArgumentNullException.ThrowIfNull(deletedTakeIds, nameof(deletedTakeIds));

			// Duplicate ids in the input collapse here; an empty input yields an empty removal and
			// leaves last selected and anchor unchanged.
			var deleted = new HashSet<int>();
			foreach (var id in deletedTakeIds)
				deleted.Add(id);

			var selectedList = selection.ToList();

			// Entries are matched by take id.
			bool Affected(T entry) => entry is not null && deleted.Contains(takeIdOf(entry));

			var removed = selectedList.Where(Affected).ToList();
			// Lazily evaluated; only read when the last selected entry is affected, and then it
			// yields the last surviving entry in selection order, or null if none survive.
			var survivors = selectedList.Where(v => !Affected(v));

			return new SelectionPrune<T>(
				removed,
				Affected(lastSelected) ? survivors.LastOrDefault() : lastSelected,
				Affected(rangeSelectionAnchor));
		}

		/// <summary>
		/// Runs on the UI scheduler via _deletedTakeIds. The disposed check covers notifications
		/// already queued on the dispatcher when Dispose ran.
		/// </summary>
		private void ApplySelectionPrune(List<int> deletedTakeIds)
		{
			if (_isDisposed)
				return;

			var plan = PlanSelectionPrune(_selectedTakes, take => take.TakeID, deletedTakeIds,
				LastSelectedTake, _rangeSelectionAnchor);

			foreach (var entry in plan.RemovedEntries)
				_selectedTakes.Remove(entry);

			if (plan.ExitRangeSelection)
				ExitRangeSelectionMode();

			// Assigning LastSelectedTake always raises LastSelectedTakeChanged, so it is only set
			// when the plan actually changes it.
			if (!ReferenceEquals(plan.LastSelected, LastSelectedTake))
				LastSelectedTake = plan.LastSelected;

			UpdateVisibleSelections();
			NotifySelectionChanged();
		}

		/// <summary>
		/// Resolve the session view model matching the given student or group session id.
		/// </summary>
		private ISessionVM GetSessionVM(int? studentSessionId, int? groupSessionId)
		{
			// A group id wins when both ids are given. First throws if no listed session matches;
			// the callers catch and log.
			return groupSessionId is { } groupSessionIdValue
				? _sessions.Items.First(s => s.GroupSessionId == groupSessionIdValue)
				: studentSessionId is { } studentSessionIdValue
					? _sessions.Items.First(s => s.StudentSessionId == studentSessionIdValue)
					: throw new ArgumentException($"At least one ID must be non-null.", nameof(studentSessionId));
		}



		/// <summary>
		/// Open the takes of the TakeDrop controls if they were changed through dropping, otherwise
		/// the selected takes (see OpenSelectedTakesAsync).
		/// </summary>
		private Task OpenTakeAsync()
		{
			var vmA = TakeDropA;
			var vmB = TakeDropB;
			
			var takeA = vmA.Take;
			var takeB = vmB.Take;

			var selected = TakesToActOn();
			if (selected.Count == 0 && takeA == null && takeB == null)
			{
				return Task.CompletedTask;
			}
			
			// Determine which takes to open in A and/or B.
			var tasks = new List<Task>();
			
			// A take that was dropped is only opened when DropChanged is set; otherwise the
			// selected takes are opened, and if there are none nothing happens.
			if (takeA != null || takeB != null)
			{
				// A drop is present. Open it only if it has actually been changed via the drop UI.
				// Otherwise fall through to the selected-takes path below.
				if (DropChanged)
				{
					if (takeA != null)
						tasks.Add(Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeA, takeA.TakeID)));
					if (takeB != null)
						tasks.Add(Task.Run(() => _workModel.OpenTakeAsync(ViewPort.TakeB, takeB.TakeID)));
				}
				else
				{
					// Drop present but unchanged - behave as if only the selected takes path applies.
					if (selected.Count > 0)
					{
						return OpenSelectedTakesAsync();
					}
				}
			}
			else
			{
				// No drops at all - fall back to selected takes.
				if (selected.Count > 0)
					return OpenSelectedTakesAsync();
			}

			// The dialog only closes when something is actually opened.
			if (tasks.Count != 0)
			{
				RaiseCloseDialog();
			}

			return Task.WhenAll(tasks);
		}

		private bool CanOpenTake()
		{
            if (TotalSelectedCount > 0 || TakeDropA.Take != null || TakeDropB.Take != null)
                return true;

			return false;
		}

		private void OpenShopTourSwingsWebsite()
		{
			BrowserHelper.Browser.TryOpenUrl("https://shop.example/products");
		}

		/// <summary>
		/// Whether the visible selected takes can be uploaded to ObvaNex. Ensures only one concurrent upload.
		/// </summary>
		public bool CanUploadTakesToObvaNex => 
			!_isUploadingTake && 
			VisibleSelectedCount > 0 && 
			SelectedStudentOrGroup?.StudentDetails != null && !SelectedStudentOrGroup.StudentDetails.IsReadOnly;

		/// <summary>
		/// The flag is cleared in finally so a failed upload does not leave the command disabled.
		/// CanUploadTakesToObvaNex is not re-raised here.
		/// </summary>
		private async Task UploadTakesToObvaNexAsync()
		{
			_isUploadingTake = true;
			try
			{
				await UploadTakesToObvaNexInternalAsync();
			}
			finally
			{
				_isUploadingTake = false;
			}
		}

		private async Task UploadTakesToObvaNexInternalAsync()
		{
			// The login dialog is shown when not logged in; the check is repeated afterwards
			// because the user may close the dialog without logging in.
			if (!_onlineModel.LoginModel.IsLoggedIn)
			{
				using var loginVM = new ObvaNexLoginVM(_settingsModel.General, _onlineModel);
				ShowOnlineLoginDialog?.Invoke(loginVM);
			}
			
			if (!_onlineModel.LoginModel.IsLoggedIn)
			{
				return;
			}

			// Load the visible selected takes from the database together with their share permission.
			var takes = await ResolveTakesToUploadAsync(
				TakeIdsToActOn(),
				takeId => _unitOfWork.DoReadOnlyAsync(db => db.GetTakeWithVideoAndData(takeId)),
				CanShareTake);
			if (takes.Count == 0)
			{
				Log.VM.Warn("None of the selected takes are in the database, nothing to upload");
				_messageDialogService.ShowErrorDialog(FailedToUploadTakesTitle, FailedToUploadTakesMessage);
				return;
			}

			IUploadToObvaNexDialogVM vm = new UploadTakesToObvaNexDialogVM(
				_onlineModel,
				takes.AsReadOnly(),
				0,
				_messageDialogService);
			ShowOnlineUploadDialog?.Invoke(vm);
		}

		/// <summary>
		/// Resolve the selected take ids to their domain entities and share permission. Takes that no
		/// longer exist in the database are skipped.
		/// </summary>
		internal static async Task<List<(Take Take, bool CanShareTake)>> ResolveTakesToUploadAsync(
			IEnumerable<int> takeIds,
			Func<int, Task<Take>> loadTakeAsync,
			Func<Take, Task<bool>> canShareTakeAsync)
		{
			ArgumentNullException.ThrowIfNull(takeIds, nameof(takeIds));
			ArgumentNullException.ThrowIfNull(loadTakeAsync, nameof(loadTakeAsync));
			ArgumentNullException.ThrowIfNull(canShareTakeAsync, nameof(canShareTakeAsync));

			var takes = new List<(Take Take, bool CanShareTake)>();
			// Takes are loaded one after another, so the order follows the selection; missing
			// takes are skipped and not treated as errors.
			foreach (var takeId in takeIds)
			{
				var take = await loadTakeAsync(takeId);

				if (take == null)
				{
					Log.VM.Warn($"Take {takeId} no longer exists in the database, skipping upload");
					continue;
				}

				takes.Add((take, await canShareTakeAsync(take)));
			}
			return takes;
		}

		/// <summary>
		/// The share permission recorded on the online copy of a take, or null when the recordings
		/// cache holds no entry for it (e.g. the take has no OnlineID yet, or the cache has not been
		/// populated). Callers resolve null by asking ObvaNex.
		/// </summary>
		internal static bool? TryGetCachedSharePermission(RecordingDto dto)
		{
			// Null when there is no cache entry or it carries no permissions; false from the cache
			// is returned as is and does not lead to a server call.
			return dto?.Permissions?.CanShare;
		}
		
		/// <summary>
		/// A take with OnlineID 0 is always shareable. Otherwise the cached permission is used,
		/// then the server, and any error on the server call counts as shareable.
		/// </summary>
		private async Task<bool> CanShareTake(Take take)
		{
			if (take.OnlineID == 0)
			{
				// Not uploaded before, so it can be uploaded.
				return true;
			}

			// Try the recordings cache first: it holds the online copy's share permission, so the common
			// case avoids a per-take round trip to ObvaNex.
			// Only when the cache has no entry at all do we ask ObvaNex.
			var cachedCanShare = TryGetCachedSharePermission(
				_onlineCacheModel.OnlineRecordingsCache.Items.FirstOrDefault(r => r.Id == take.OnlineID));
			if (cachedCanShare != null)
			{
				return cachedCanShare.Value;
			}

			try
			{
				var onlineRecording = await CheckRecordingPermissionsAsync(take);
				return onlineRecording.CanShare;
			}
			catch (Exception)
			{
				// If server is not available, or if the recording doesn't exist, assume it can be uploaded.
				return true;
			}
		}

		private async Task<PermissionsDto> CheckRecordingPermissionsAsync(Take take, CancellationToken token = default)
		{
			var result = await _onlineModel.ObvaNexRepository.GetRecordingInformation(take.OnlineID, token);
			return result.Permissions;
		}
		#endregion private methods

		/// <summary>
		/// Rebuilds the session list for the current student or group. Runs inside the refresh
		/// pipeline, so a newer request cancels this one through the token; the list is cleared
		/// first so stale sessions never show beside new ones, and every removed session VM is
		/// disposed.
		/// </summary>
		private async Task UpdateSessionsForSelectedStudentOrGroupAsync(CancellationToken cancellationToken)
		{
			using var busy = _workModel.CreateBusyScope();

			_sessions.Edit(list =>
			{
				foreach (var session in list)
				{
					session.Dispose();
				}

				list.Clear();
			});

			IsBusy = true;
			// Checked after the clear and the busy flag so a cancelled refresh still leaves an
			// empty list rather than the previous owner's sessions.
			cancellationToken.ThrowIfCancellationRequested();

			try
			{
				// Each element is a task yielding one session VM; they are awaited one at a time
				// below so sessions appear progressively, in the order the factory returns them.
				var groupOrStudentSessionVmTasks = await CreateSessionsViewModelsAsync(_vmFactory, _selectedStudentOrGroup, ExpandAllSessions, cancellationToken);

				var sessionCounter = 0;
				// Cleared again because the list may have been filled between the first clear and
				// the await.
				_sessions.Edit(list => list.Clear());
				
				foreach (var sessionVMTask in groupOrStudentSessionVmTasks)
				{
					cancellationToken.ThrowIfCancellationRequested();

					var sessionVm = await sessionVMTask;

					var isFirstSession = sessionCounter == 0;

					++sessionCounter;

					// Only the first session received is expanded unless ExpandAllSessions is set;
					// the final selection below expands the newest one anyway.
					sessionVm.IsExpanded = isFirstSession || ExpandAllSessions;

					_sessions.Edit(list => list.Add(sessionVm));

					// Busy is dropped as soon as the first session arrives so the info text and
					// list become usable while the rest are still loading.
					IsBusy = false;
				}
			}
			finally
			{
				IsBusy = false;
			}

			// Select and expand the most recent session.
			var sessionVmMaxDate = _sessions.Items.ArgMax(s => s.Date);

			if (sessionVmMaxDate != null)
			{
				SelectedSession = sessionVmMaxDate;
				SelectedSession.IsExpanded = true;
			}
		}

		public bool IsBusy
		{
			get => _isBusy;
			private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
		}
		#region romeo / juliet

		private async Task<IEnumerable<Task<SessionVM>>> CreateSessionsViewModelsAsync(
			TakeRelatedViewModelFactory vmFactory,
			IStudentOrGroupVM selectedGolferOrGroup,
			bool expandAllSessions, 
			CancellationToken cancellationToken
			)
		{
			if (selectedGolferOrGroup == null)
				return Enumerable.Empty<Task<SessionVM>>();
			
			var studentID = selectedGolferOrGroup.StudentID;
			var groupID = selectedGolferOrGroup.GroupID;

			if (studentID.HasValue)
			{
				return await CreateStudentSessionsViewModelsAsync(vmFactory, expandAllSessions, studentID.Value, cancellationToken);
			}

			if (groupID.HasValue)
			{
				return await CreateGroupSessionsViewModelsAsync(expandAllSessions, groupID.Value, cancellationToken);
			}

			throw new NotImplementedException("Selected list item is neither student nor group.");
		}

		private async Task<IEnumerable<Task<SessionVM>>> CreateGroupSessionsViewModelsAsync(bool expandAllSessions, int groupID, CancellationToken cancellationToken)
		{
			return (await _vmFactory.GetBatchedSessionsForGroupAsync (groupID, cancellationToken))
				.Select(async groupSession =>
				{
					cancellationToken.ThrowIfCancellationRequested();
                    var groupSessionResult = await groupSession;
					cancellationToken.ThrowIfCancellationRequested();
					return _vmFactory.CreateSessionVMFromPrefetchedSession(groupSessionResult, expandAllSessions);
				});
		}

		private async Task<IEnumerable<Task<SessionVM>>> CreateStudentSessionsViewModelsAsync(TakeRelatedViewModelFactory vmFactory, bool expandAllSessions, int studentID, CancellationToken cancellationToken)
			{
				return (await _vmFactory.GetSessionsForStudentAsync(studentID, cancellationToken)).Select(async session =>
				{
					var studentSession = await session;
					
					return _vmFactory.CreateSessionVMFromPrefetchedSession(vmFactory, studentSession, expandAllSessions);
				});
			}

			#endregion romeo / juliet
	}
}
