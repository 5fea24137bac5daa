/*
 * A dialog view model that lists the recording sessions of the chosen student or group and manages
 * a multi-take selection over them. Changing SelectedStudentOrGroup, directly or through the
 * active-student events and repository session events, starts a reload through a Switch pipeline
 * that rebuilds the _sessions source list, and DynamicData keeps SortedSessions, newest first,
 * bound on the UI scheduler. Selection commands and the IMultiSelectManager members all edit
 * _selectedTakes, then call UpdateVisibleSelections and NotifySelectionChanged, in that order, so
 * the visible subset and the count properties follow the filters. Opening, stacking, exporting,
 * deleting and uploading act on that selection or on the two drop slots, and Dispose tears down
 * the subscriptions and event handlers built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.ShaftFitting.PelviRa;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.Dialogs;
using TelnoRen.Model.Interfaces.Interaction.MultiSelect;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis.UnitValue;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Library.Filters;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;
using BrowserHelper = TelnoRen.Utilities.BrowserHelper;

namespace TelnoRen.ViewModel.Library;

public class SwingExplorerVM : ViewModelDialogReactiveBase, ISwingExplorerVM, IMultiSelectManager<IExplorerTakeVM>
{
	/// <summary>
	/// Source of every session view model. Code that reads or edits it takes lock(_sessions),
	/// because reloads and repository events change it while UI commands read it.
	/// </summary>
	private readonly SourceList<ISessionVM> _sessions = new SourceList<ISessionVM>();

	private readonly TelnoRenOnlineModel _onlineModel;

	private readonly IUnitOfWork _repository;

	private readonly TelnoRen.Model.Interfaces.Platform.IMessageDialogService _messageDialogService;

	private readonly OnlineCacheModel _onlineCacheModel;

	private readonly IActiveStudentService _activeStudentService;

	private readonly ISettingsModel _settingsModel;

	private readonly TakeRelatedViewModelFactory _vmFactory;

	private readonly WorkModel _workModel;

	private bool _expandAllSessions;

	private bool _isUploadingTake;

	private DelegateCommand _openCommand;

	private ExplorerSection _selectedSection;

	private ISessionVM _selectedSession;

	private IStudentOrGroupVM _selectedStudentOrGroup;

	private IStudentOrGroupVM _selectedRegularStudentOrGroup;

	private IStudentOrGroupVM _selectedDownloadableStudent;

	/// <summary>
	/// The full selection, in the order takes were added. It can hold takes that the current
	/// filters hide.
	/// </summary>
	private readonly ObservableCollection<IExplorerTakeVM> _selectedTakes = new ObservableCollection<IExplorerTakeVM>();

	private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _selectedTakesReadOnly;

	/// <summary>
	/// The part of _selectedTakes that is currently visible, rebuilt by UpdateVisibleSelections in
	/// the same order. Both counts and SelectionCountText come from these two lists.
	/// </summary>
	private readonly ObservableCollection<IExplorerTakeVM> _visibleSelectedTakes = new ObservableCollection<IExplorerTakeVM>();

	private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _visibleSelectedTakesReadOnly;

	private IExplorerTakeVM _lastSelectedTake;

	/// <summary>
	/// Fixed end of a shift-style range; while _isInRangeSelectionMode is set, later range calls
	/// measure from here rather than from their own start take.
	/// </summary>
	private IExplorerTakeVM _rangeSelectionAnchor;

	private bool _isInRangeSelectionMode;

	private DelegateCommand _shopTourSwingsWebsiteCommand;

	private DelegateCommand _downloadableContentPopupCommand;

	private bool _showShop;

	private DelegateCommand _uploadTakesToObvaNexCommand;

	/// <summary>
	/// True while sessions are being reloaded; ShowInfoText stays false while this is set.
	/// </summary>
	private bool _isBusy;

	/// <summary>
	/// Sorted, UI-thread view of _sessions, filled by the Bind call in the constructor.
	/// </summary>
	private readonly ReadOnlyObservableCollection<ISessionVM> _sortedSessions;

	private readonly ObservableAsPropertyHelper<bool> _showInfoTextProp;

	private readonly ObservableAsPropertyHelper<string> _infoTextProp;

	private readonly ObservableAsPropertyHelper<bool> _enableFreeContentProp;

	private readonly ObservableAsPropertyHelper<bool> _showFreeContentProp;

	private bool _isDisposed;

	private readonly DisposableGroup _subscriptions = new DisposableGroup();

	private readonly IStackModel _stackModel;

	public ISearchFilterVM SearchFilter { get; }

	public ITakeDropVM TakeDropA { get; }

	public ITakeDropVM TakeDropB { get; }

	public INotificationSettingsVM NotificationSettings { get; }

	/// <summary>
	/// When true, the takes dropped on TakeDropA and TakeDropB win over the list selection in
	/// OpenTakeAsync; Close resets it to false.
	/// </summary>
	public bool DropChanged { private get; set; }

	public bool ShowShop
	{
		get
		{
			return _showShop;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _showShop, value, "ShowShop");
		}
	}

	/// <summary>
	/// Resets the explorer to empty: each session view model is disposed and removed under the
	/// lock, search and selection are cleared and the drop flag reset, then a full garbage
	/// collection is forced.
	/// </summary>
	public void Close()
	{
		lock (_sessions)
		{
			foreach (ISessionVM item in _sessions.Items)
			{
				((IDisposable)item).Dispose();
			}
			_sessions.Clear();
		}
		SearchFilter.SearchVisible = false;
		ClearAllSelections();
		DropChanged = false;
		if (StudentsList != null)
		{
			StudentsList.SearchText = "";
		}
		GC.Collect();
	}

	public ReadOnlyObservableCollection<ISessionVM> SortedSessions => _sortedSessions;

	public ISelectStudentOrGroupVM StudentsList { get; }

	public IExplorerMenuVM ExplorerMenu { get; }

	public IExplorerPreviewControlVM PreviewControl { get; }

	public IStudentMediaVM StudentMedia { get; }

	public IImportVideoVM ImportVideo { get; }

	/// <summary>
	/// Every real change clears the take selection and the selected session, because those belong
	/// to the previous student or group; the new value also reaches the reload pipeline set up in
	/// the constructor.
	/// </summary>
	public IStudentOrGroupVM SelectedStudentOrGroup
	{
		get
		{
			return _selectedStudentOrGroup;
		}
		set
		{
			if (_selectedStudentOrGroup != value)
			{
				this.RaiseAndSetIfChanged(ref _selectedStudentOrGroup, value, "SelectedStudentOrGroup");
				// A selection made here rather than in one of the two lists (the active student, a new
				// session, the list's first entry) is shown in the list it belongs to.
				if (value != _selectedRegularStudentOrGroup && value != _selectedDownloadableStudent)
				{
					bool downloadable = value != null && StudentsList.SortedDownloadableContents.Contains(value);
					_selectedRegularStudentOrGroup = downloadable ? null : value;
					_selectedDownloadableStudent = downloadable ? value : null;
					this.RaisePropertyChanged("SelectedRegularStudentOrGroup");
					this.RaisePropertyChanged("SelectedDownloadableStudent");
				}
				ClearAllSelections();
				SelectedSession = null;
				ScrollIntoView?.Invoke(_selectedStudentOrGroup);
				if (value != null)
				{
					Log.VM.Debug($"Selected {(value.IsStudent ? "student" : "group")} [{value.Name}].");
				}
				else
				{
					Log.VM.Debug("Selection cleared.");
				}
			}
		}
	}

	/// <summary>
	/// Picking from the regular list empties the downloadable-list selection, so at most one of the
	/// two lists shows a choice; SelectedStudentOrGroup then sees a value equal to this field and
	/// skips re-sorting it.
	/// </summary>
	public IStudentOrGroupVM SelectedRegularStudentOrGroup
	{
		get
		{
			return _selectedRegularStudentOrGroup;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _selectedRegularStudentOrGroup, value, "SelectedRegularStudentOrGroup");
			_selectedDownloadableStudent = null;
			this.RaisePropertyChanged("SelectedDownloadableStudent");
			SelectedStudentOrGroup = value;
		}
	}

	/// <summary>
	/// Mirror of SelectedRegularStudentOrGroup for the downloadable list: it clears the regular
	/// selection before passing the value on.
	/// </summary>
	public IStudentOrGroupVM SelectedDownloadableStudent
	{
		get
		{
			return _selectedDownloadableStudent;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _selectedDownloadableStudent, value, "SelectedDownloadableStudent");
			_selectedRegularStudentOrGroup = null;
			this.RaisePropertyChanged("SelectedRegularStudentOrGroup");
			SelectedStudentOrGroup = value;
		}
	}

	public ISwingExplorerOnlineVM SwingExplorerOnline { get; }

	public ISwingExplorerLessonsVM SwingExplorerLessons { get; }

	public ReadOnlyObservableCollection<IExplorerTakeVM> SelectedTakes => _selectedTakesReadOnly;

	public ReadOnlyObservableCollection<IExplorerTakeVM> VisibleSelectedTakes => _visibleSelectedTakesReadOnly;

	public IExplorerTakeVM LastSelectedTake
	{
		get
		{
			return _lastSelectedTake;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _lastSelectedTake, value, "LastSelectedTake");
			this.RaisePropertyChanged("CanUploadTakesToObvaNex");
			LastSelectedTakeChanged?.Invoke(value);
		}
	}

	ReadOnlyObservableCollection<IExplorerTakeVM> IMultiSelectManager<IExplorerTakeVM>.SelectedItems => SelectedTakes;

	IExplorerTakeVM IMultiSelectManager<IExplorerTakeVM>.LastSelectedItem => LastSelectedTake;

	public int TotalSelectedCount => _selectedTakes.Count;

	public int VisibleSelectedCount => _visibleSelectedTakes.Count;

	/// <summary>
	/// Example: 5 takes selected with 3 visible gives "3 visible, 5 total selected"; 1 selected and
	/// visible gives "1 take selected"; none gives an empty string.
	/// </summary>
	public string SelectionCountText
	{
		get
		{
			if (TotalSelectedCount == 0)
			{
				return "";
			}
			string takeWord = ((TotalSelectedCount == 1) ? "take" : "takes");
			if (TotalSelectedCount != VisibleSelectedCount)
			{
				return $"{VisibleSelectedCount} visible, {TotalSelectedCount} total selected";
			}
			return $"{TotalSelectedCount} {takeWord} selected";
		}
	}

	/// <summary>
	/// With no visible takes this is true, since All over an empty sequence returns true.
	/// </summary>
	public bool AllVisibleSelected => GetAllVisibleTakes().All((IExplorerTakeVM t) => _selectedTakes.Contains(t));

	public bool HasHiddenSelections => TotalSelectedCount > VisibleSelectedCount;

	public bool HasMultipleTakesSelected => TotalSelectedCount > 1;

	/// <summary>
	/// Built once and cached; the open runs without being awaited, and CanOpenTake needs a selected
	/// take or a filled drop slot.
	/// </summary>
	public ICommand OpenCommand => _openCommand ?? (_openCommand = new DelegateCommand(delegate
	{
		this.OpenTakeAsync().ForgetAsync();
	}, CanOpenTake));

	public ICommand ShopTourSwingsWebsiteCommand => _shopTourSwingsWebsiteCommand ?? (_shopTourSwingsWebsiteCommand = new DelegateCommand(OpenShopTourSwingsWebsite));

	public ICommand DownloadableContentPopupCommand => _downloadableContentPopupCommand ?? (_downloadableContentPopupCommand = new DelegateCommand(delegate
	{
		Messenger.Default.Send(new PromoteDownloadableRecordingMessage());
	}));

	/// <summary>
	/// On failure an error dialog is shown and the exception is rethrown to the command.
	/// </summary>
	public ICommand UploadTakesToObvaNexCommand => _uploadTakesToObvaNexCommand ?? (_uploadTakesToObvaNexCommand = new DelegateCommand(async delegate
	{
		try
		{
			await UploadTakesToObvaNexAsync();
		}
		catch (Exception)
		{
			MessageDialog.Current.ShowErrorDialog("Failed to upload take(s)", "Failed to upload take(s) to online.");
			throw;
		}
	}, () => CanUploadTakesToObvaNex));

	/// <summary>
	/// A parameter that is not a take, such as a click on empty space, clears the whole selection.
	/// </summary>
	public ICommand SelectTakeCommand => new DelegateCommand<object>(delegate(object obj)
	{
		if (obj is IExplorerTakeVM take)
		{
			SelectTake(take);
		}
		else
		{
			ClearAllSelections();
		}
	});

	public ICommand ToggleTakeSelectionCommand => new DelegateCommand<IExplorerTakeVM>(ToggleTakeSelection);

	/// <summary>
	/// Expects at least two arguments, start take then end take; anything else is ignored.
	/// </summary>
	public ICommand SelectRangeCommand => new DelegateCommand<object[]>(delegate(object[] args)
	{
		if (args != null && args.Length >= 2 && args[0] is IExplorerTakeVM fromTake && args[1] is IExplorerTakeVM toTake)
		{
			SelectRange(fromTake, toTake);
		}
	});

	public ICommand ClearAllSelectionsCommand => new DelegateCommand(ClearAllSelections);

	public ICommand SelectAllVisibleCommand => new DelegateCommand(delegate
	{
		foreach (IExplorerTakeVM allVisibleTake in GetAllVisibleTakes().ToList())
		{
			if (!_selectedTakes.Contains(allVisibleTake))
			{
				_selectedTakes.Add(allVisibleTake);
			}
		}
		UpdateVisibleSelections();
		NotifySelectionChanged();
	});

	/// <summary>
	/// Only visible takes are removed. If the last selected take was one of them, it falls back to
	/// the last remaining selected take, or null when none is left.
	/// </summary>
	public ICommand ClearVisibleSelectionCommand => new DelegateCommand(delegate
	{
		HashSet<IExplorerTakeVM> visibleTakes = GetAllVisibleTakes().ToHashSet();
		foreach (IExplorerTakeVM item in _selectedTakes.Where((IExplorerTakeVM t) => visibleTakes.Contains(t)).ToList())
		{
			_selectedTakes.Remove(item);
		}
		if (LastSelectedTake != null && visibleTakes.Contains(LastSelectedTake))
		{
			LastSelectedTake = _selectedTakes.LastOrDefault();
		}
		UpdateVisibleSelections();
		NotifySelectionChanged();
	});

	/// <summary>
	/// Drops the selected takes that the current filters hide and keeps the visible ones;
	/// LastSelectedTake is left as it is.
	/// </summary>
	public ICommand ClearHiddenSelectionsCommand => new DelegateCommand(delegate
	{
		HashSet<IExplorerTakeVM> visibleTakes = GetAllVisibleTakes().ToHashSet();
		foreach (IExplorerTakeVM item in _selectedTakes.Where((IExplorerTakeVM t) => !visibleTakes.Contains(t)).ToList())
		{
			_selectedTakes.Remove(item);
		}
		UpdateVisibleSelections();
		NotifySelectionChanged();
	});

	/// <summary>
	/// These selection commands build a new command object each time the property is read, unlike
	/// the cached ones above.
	/// </summary>
	public ICommand OpenSelectedTakesCommand => new DelegateCommand(async delegate
	{
		await OpenSelectedTakesAsync();
	}, () => TotalSelectedCount > 0);

	public ICommand DeleteSelectedTakesCommand => new DelegateCommand(DeleteSelectedTakes, () => TotalSelectedCount > 0);

	/// <summary>
	/// Sends every selected take, hidden ones included, to the stack in selection order.
	/// </summary>
	public ICommand AddSelectedToStackCommand => new DelegateCommand(delegate
	{
		List<int> takeIds = _selectedTakes.Select((IExplorerTakeVM t) => t.TakeID).ToList();
		_stackModel.Add(takeIds);
	}, () => TotalSelectedCount > 0);

	public ICommand AddSelectedToExportCommand => new DelegateCommand(delegate
	{
		foreach (IExplorerTakeVM item in _selectedTakes.ToList())
		{
			StudentMedia.AddTake(item);
		}
	}, () => TotalSelectedCount > 0);

	public ExplorerSection SelectedSection
	{
		get
		{
			return _selectedSection;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _selectedSection, value, "SelectedSection");
			SelectedSectionChanged?.Invoke(value);
		}
	}

	/// <summary>
	/// Keeps the IsSelected flags of the session view models in step: the old session is cleared
	/// and the new one marked before the change is raised. Setting the same value again does
	/// nothing.
	/// </summary>
	public ISessionVM SelectedSession
	{
		get
		{
			return _selectedSession;
		}
		set
		{
			ISessionVM selectedSession = _selectedSession;
			if (selectedSession == value)
			{
				return;
			}
			if (selectedSession != null)
			{
				selectedSession.IsSelected = false;
			}
			if (value != null)
			{
				value.IsSelected = true;
			}
			this.RaiseAndSetIfChanged(ref _selectedSession, value, "SelectedSession");
			SelectedSessionChanged?.Invoke(value);
		}
	}

	public bool ShowInfoText => _showInfoTextProp.Value;

	public bool EnableFreeContent => _enableFreeContentProp.Value;

	public bool ShowFreeContent => _showFreeContentProp.Value;

	public string InfoText => _infoTextProp.Value;

	public event Action<IExplorerTakeVM> LastSelectedTakeChanged;
	public event Action<ExplorerSection> SelectedSectionChanged;
	public event Action<IStudentOrGroupVM> ScrollIntoView;
	public event Action<IExplorerTakeVM> SelectedTakeChanged;
	public event NotifyCollectionChangedEventHandler SelectionChanged;
	public event Action<ISessionVM> SelectedSessionChanged;
	public event Action<ILessonPreviewDialogVM> ShowLessonPreviewDialog;

	/// <summary>
	/// Only some dependencies are null-checked here. The order matters: the read-only wrappers and
	/// child view models are built before the reactive pipelines that read them, and the event
	/// handlers are attached last.
	/// </summary>
	public SwingExplorerVM(ISettingsModel settingsModel, PersistenceModel persistenceModel, WorkModel workModel, ISelectStudentOrGroupVM selectStudent, IPlaybackModel playback, IDialogsVM dialogsVM, IApplicationPaths applicationPaths, UnitValueVMFactory unitVMFactory, TelnoRenOnlineModel onlineModel, IUnitOfWork repository, TaskModel taskModel, ILicensedProductModel productModel, OnlineCacheModel onlineCacheModel, IStudentsAndGroupsModel studentsAndGroupsModel, TsvDataExporter tsvDataExporter, ISearchFiltersVM searchFiltersVM, IMailSettingsVM mailSettingsVM, IActiveStudentService activeStudentService, IStackModel stackModel, IGolfClubsVM golfClubsVM, ISchedulers schedulers, ICreateOrEditStudentVM createOrEditStudentVM, ISportActivityModel sportActivityModel, IFeatureFlagsModel featureFlagsModel, IGolfClubsVM goldClubsVM, IActivityFlagsModel activityFlagsModel, ILicenseService licenseService, IEmailProviderFactory emailProviderFactory, ICollectAnalyticsFactory collectAnalyticsFactory, INotificationSettingsVM notificationSettingsVM, IDownloadableRecordingModel downloadableRecordingModel, TelnoRen.Model.Interfaces.Platform.IMessageDialogService messageDialogService, IApplicationModel applicationModel, IStationModel stationModel)
	{
		_repository = repository ?? throw new ArgumentNullException("repository");
		_messageDialogService = messageDialogService;
		_onlineCacheModel = onlineCacheModel;
		_activeStudentService = activeStudentService ?? throw new ArgumentNullException("activeStudentService");
		_stackModel = stackModel ?? throw new ArgumentNullException("stackModel");
		_settingsModel = settingsModel ?? throw new ArgumentNullException("settingsModel");
		_workModel = workModel ?? throw new ArgumentNullException("workModel");
		_onlineModel = onlineModel ?? throw new ArgumentNullException("onlineModel");
		_selectedTakesReadOnly = new ReadOnlyObservableCollection<IExplorerTakeVM>(_selectedTakes);
		_visibleSelectedTakesReadOnly = new ReadOnlyObservableCollection<IExplorerTakeVM>(_visibleSelectedTakes);
		base.HideOnClose = true;
		StudentsList = selectStudent ?? throw new ArgumentNullException("selectStudent");
		// The shop entry is shown only for the Trial license product.
		ShowShop = productModel.ProductType == MotionCatalystLicense.LicenseProducts.Trial;
		StudentMedia = new StudentMediaVM(repository, schedulers);
		ImportVideo = new ImportVideoVM(studentsAndGroupsModel, repository, _settingsModel.General, activeStudentService, createOrEditStudentVM, featureFlagsModel);
		ExplorerMenu = new ExplorerMenuVM(this, StudentMedia, persistenceModel, workModel, dialogsVM, tsvDataExporter, repository, activeStudentService, stackModel, sportActivityModel, schedulers, messageDialogService, Messenger.Default, applicationModel);
		PreviewControl = new ExplorerPreviewControlVM(settingsModel, this);
		SearchFilter = new SearchFilterVM(searchFiltersVM, this, unitVMFactory, sportActivityModel, workModel, goldClubsVM, productModel, activityFlagsModel, licenseService);
		TakeDropA = new TakeDropVM(this);
		TakeDropB = new TakeDropVM(this);
		NotificationSettings = notificationSettingsVM;
		SwingExplorerOnline = new SwingExplorerOnlineVM(schedulers);
		SwingExplorerLessons = new SwingExplorerLessonsVM(_repository, onlineModel, _settingsModel, mailSettingsVM, applicationPaths, taskModel, activeStudentService, productModel, emailProviderFactory, collectAnalyticsFactory, messageDialogService);
		_vmFactory = new TakeRelatedViewModelFactory(this, settingsModel, repository, workModel, activeStudentService, unitVMFactory, tsvDataExporter, dialogsVM, searchFiltersVM, playback, stackModel, golfClubsVM, messageDialogService, studentsAndGroupsModel, stationModel);
		// Sorting by Date descending after an empty composite comparer lists the newest session
		// first; the result is marshalled to the UI scheduler before it reaches _sortedSessions.
		_sessions.Connect().Sort(ComparerExtensions.ThenByDescending(CompositeComparer<ISessionVM>.Empty, new ValueComparer<ISessionVM>(v => v.Date)))
			.ObserveOn(ThreadingDiscipline.UiScheduler)
			.Bind(out _sortedSessions)
			.Subscribe()
			.AddTo(_subscriptions);
		// When the repository reports an updated take, the first session view model that holds a
		// take with that Id re-reads it from the database and copies its Activity and shaft onto
		// the take view model.
		Observable.FromEvent<Take>(delegate(Action<Take> add)
		{
			repository.UpdatedTake += add;
		}, delegate(Action<Take> remove)
		{
			repository.UpdatedTake -= remove;
		}).SubCatchLog(delegate(Take takeInfo)
		{
			foreach (ISessionVM session in _sessions.Items)
			{
				IExplorerTakeVM takeVm = session.Takes.Items.FirstOrDefault((IExplorerTakeVM f) => f.TakeID == takeInfo.Id);
				if (takeVm != null)
				{
					_repository.Do(delegate(IScDbContext db)
					{
						Take dbTake = db.GetTake(takeInfo.Id);
						takeVm.Activity = dbTake.Activity;
						// A shaft name that does not parse, case-insensitively, as a
						// PelviRaShaftEnum value clears the shaft to null.
						takeVm.PelviRaShaft = (Enum.TryParse<PelviRaShaftEnum>(dbTake.ShaftFitting?.Shaft, ignoreCase: true, out var result) ? result : ((PelviRaShaftEnum?)null));
					});
					// Only the first match is refreshed; the other sessions are not searched.
					break;
				}
			}
		}).AddTo(_subscriptions);
		// The info text is shown only when there are no sessions and no reload is running.
		IObservable<bool> hasSessions = _sessions.CountChanged.Select((int v) => v > 0);
		IObservable<bool> isBusy = this.WhenAnyValue((SwingExplorerVM vm) => vm.IsBusy);
		_showInfoTextProp = hasSessions.CombineLatest(isBusy, (bool anySessions, bool busy) => !anySessions && !busy).Catch(delegate(Exception e)
		{
			Log.VM.Error(e, "Error when determining whether the info text is to be shown");
			return Observable.Empty(false);
		}).ToProperty(this, (SwingExplorerVM v) => v.ShowInfoText);
		// Each change of the student and group list goes to
		// SortedStudentsAndGroupsCollectionChanged, which can move the selection to the first
		// entry.
		_subscriptions.Add(StudentsList.SortedStudentsAndGroups.ToObservableChangeSet().ToCollection().Subscribe(SortedStudentsAndGroupsCollectionChanged));
		// Free content starts enabled and afterwards is enabled only when the task model reports
		// zero remaining tasks.
		_enableFreeContentProp = Observable.FromEvent(delegate(Action<int> h)
		{
			taskModel.RemainingTasksChanged += h;
		}, delegate(Action<int> h)
		{
			taskModel.RemainingTasksChanged -= h;
		}).Select((int count) => count == 0).StartWith(true)
			.ToProperty(this, (SwingExplorerVM v) => v.EnableFreeContent);
		// Counts the available downloadable recordings once at start and again on each license
		// change; free content is shown only when the count is above zero.
		_showFreeContentProp = Observable.FromEvent(delegate(Action h)
		{
			licenseService.LicenseChanged += h;
		}, delegate(Action h)
		{
			licenseService.LicenseChanged -= h;
		}).StartWith(Unit.Default)
			.SelectMany(async (Unit _) => await downloadableRecordingModel.CountAvailableRecordings().ConfigureAwait(continueOnCapturedContext: false) > 0).ToProperty(this, (SwingExplorerVM v) => v.ShowFreeContent);
		IObservable<bool> isDialogLoaded = this.WhenAnyValue((SwingExplorerVM vm) => vm.IsDialogLoaded);
		IObservable<IStudentOrGroupVM> selectedStudentOrGroup = this.WhenAnyValue((SwingExplorerVM vm) => vm.SelectedStudentOrGroup);
		// Each new selection starts UpdateSessionsForSelectedStudentOrGroupAsync through
		// FromAsync, and Switch drops the previous reload, which cancels its token, so an older
		// and slower reload cannot overwrite a newer one.
		_subscriptions.Add(selectedStudentOrGroup.FreezeBy(isDialogLoaded).Select((IStudentOrGroupVM _) => Observable.FromAsync(UpdateSessionsForSelectedStudentOrGroupAsync)).Switch().Subscribe());
		// True when every session has at least one take, and true for an empty list as well.
		// CombineLatest below emits only after all three sources have produced a value.
		IObservable<bool> takesAvailable = _sessions.Connect().ToCollection().Select((IReadOnlyCollection<ISessionVM> v) => v.All((ISessionVM x) => x.TakesCount > 0));
		IObservable<int> countChanged = searchFiltersVM.SearchFilters.CountChanged;
		// Example: with takes available, one search filter applied and a student selected, the
		// text is the filter message; with no filters and no selection it depends on whether group
		// creation is enabled.
		_infoTextProp = takesAvailable.CombineLatest(selectedStudentOrGroup, countChanged, delegate(bool anyTakes, IStudentOrGroupVM selectedStudentOrGroup, int searchFiltersCount)
		{
			if (!anyTakes)
			{
				return string.Empty;
			}
			return (searchFiltersCount > 0) ? "No takes matching the applied filters." : ((selectedStudentOrGroup != null) ? (selectedStudentOrGroup.IsStudent ? "No recordings for this user." : "No recordings in this group.") : (featureFlagsModel.Users.GroupsCreation.Value ? "Select a user or group" : "Select a user"));
		}).Catch(delegate(Exception e)
		{
			Log.VM.Error(e, "Error when determining the info text");
			return Observable.Empty("");
		}).ToProperty(this, (SwingExplorerVM v) => v.InfoText);
		// Any change to the search filters can change which takes are visible, so the visible
		// selection is rebuilt.
		_subscriptions.Add(searchFiltersVM.SearchFilters.Connect().Subscribe(delegate
		{
			UpdateVisibleSelections();
		}));
		_workModel.TakeClosed += WorkModelOnTakeClosed;
		_activeStudentService.ActiveStudentChanged += WorkspaceActiveStudentChanged;
		_activeStudentService.ActiveStudentGroupChanged += WorkspaceActiveStudentGroupChanged;
		_repository.AddedSession += OnRepositoryAddedSession;
		_repository.DeletedSession += OnRepositoryDeletedSession;
		SwingExplorerLessons.ShowLessonPreviewDialog += SwingExplorerLessonsOnShowLessonPreviewDialog;
		SwingExplorerLessons.CloseDialog += SwingExplorerLessonsOnCloseDialog;
	}

	/// <summary>
	/// Clears the drop slot that belongs to the closed take's viewport; any viewport other than A
	/// clears slot B.
	/// </summary>
	private void WorkModelOnTakeClosed(TakeClosedEventArgs args)
	{
		if (args.ViewPort == TelnoRen.Model.Interfaces.ViewPort.A)
		{
			TakeDropA.Take = null;
		}
		else
		{
			TakeDropB.Take = null;
		}
	}

	/// <summary>
	/// Both drop slots are emptied before the base close logic runs.
	/// </summary>
	public override void RaiseCloseDialog()
	{
		TakeDropA.Take = null;
		TakeDropB.Take = null;
		base.RaiseCloseDialog();
	}

	/// <summary>
	/// Runs once: _isDisposed is set in finally, so a second call returns early even when the first
	/// one threw partway.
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
			_repository.AddedSession -= OnRepositoryAddedSession;
			_repository.DeletedSession -= OnRepositoryDeletedSession;
			((IDisposable)PreviewControl).Dispose();
			((IDisposable)ExplorerMenu).Dispose();
			((IDisposable)SwingExplorerLessons).Dispose();
			((IDisposable)SearchFilter).Dispose();
			_sessions.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}

	private void SwingExplorerLessonsOnCloseDialog()
	{
		RaiseCloseDialog();
	}

	private void SwingExplorerLessonsOnShowLessonPreviewDialog(ILessonPreviewDialogVM lessonPreviewDialogVM)
	{
		this.ShowLessonPreviewDialog?.Invoke(lessonPreviewDialogVM);
	}

	/// <summary>
	/// An empty list changes nothing. If the current selection is no longer in the list, it is
	/// kept. Otherwise, when there is no selection or it is still listed, the first entry becomes
	/// the selection; for example, with [Ann, Bob] and Bob selected, Ann becomes selected.
	/// </summary>
	private void SortedStudentsAndGroupsCollectionChanged(IReadOnlyCollection<IStudentOrGroupVM> studentOrGroupVmsList)
	{
		if (studentOrGroupVmsList.Count <= 0)
		{
			return;
		}
		if (SelectedStudentOrGroup != null && !studentOrGroupVmsList.Contains(SelectedStudentOrGroup))
		{
			return;
		}
		IStudentOrGroupVM studentOrGroupVM = studentOrGroupVmsList.FirstOrDefault();
		if (studentOrGroupVM != null)
		{
			SelectedStudentOrGroup = studentOrGroupVM;
		}
	}

	/// <summary>
	/// A new session for the selected student or group reloads the sessions in place. A new session
	/// for someone else switches the selection to them, and the setter then triggers the reload
	/// through the pipeline.
	/// </summary>
	private void OnRepositoryAddedSession(ISession session, Student student)
	{
		try
		{
			IStudentOrGroupVM studentOrGroupVmForSession = GetStudentOrGroupVmForSession(session);
			if (studentOrGroupVmForSession != null)
			{
				if (studentOrGroupVmForSession == SelectedStudentOrGroup)
				{
					// The reload is started and not awaited; the empty continuation does nothing.
					UpdateSessionsForSelectedStudentOrGroupAsync(CancellationToken.None).GetAwaiter().OnCompleted(delegate
					{
					});
				}
				else
				{
					SelectedStudentOrGroup = studentOrGroupVmForSession;
				}
			}
		}
		catch (Exception ex)
		{
			Log.VM.Error(ex, "Error occurred.");
		}
	}

	/// <summary>
	/// Returns null for a student session without a Student and for any session that is neither a
	/// student nor a group session.
	/// </summary>
	private IStudentOrGroupVM GetStudentOrGroupVmForSession(ISession session)
	{
		ArgumentNullException.ThrowIfNull(session, "session");
		SessionStudent studentSession = session as SessionStudent;
		SessionGroup groupSession = session as SessionGroup;
		IStudentOrGroupVM result = null;
		if (studentSession != null)
		{
			if (studentSession.Student != null)
			{
				result = StudentsList.GetStudentVm(studentSession.Student.Id);
			}
		}
		else if (groupSession != null)
		{
			result = StudentsList.GetGroupVm(groupSession.StudentGroup.Id);
		}
		return result;
	}

	/// <summary>
	/// Removes the view model whose student or group session Id matches the deleted session; the
	/// list of ints is not used.
	/// </summary>
	private void OnRepositoryDeletedSession(ISession session, List<int> ints)
	{
		SessionGroup groupSession = session as SessionGroup;
		SessionStudent studentSession = session as SessionStudent;
		if (studentSession != null)
		{
			lock (_sessions)
			{
				_sessions.Remove(_sessions.Items.FirstOrDefault((ISessionVM s) => s.StudentSessionId == studentSession.Id));
			}
		}
		if (groupSession != null)
		{
			lock (_sessions)
			{
				_sessions.Remove(_sessions.Items.FirstOrDefault((ISessionVM s) => s.GroupSessionId == groupSession.Id));
			}
		}
	}

	/// <summary>
	/// The group Id is checked first, so when both are given only the group session is looked up.
	/// First throws when no session matches; the public callers catch and log this.
	/// </summary>
	private ISessionVM GetSessionVM(int? studentSessionId, int? groupSessionId)
	{
		lock (_sessions)
		{
			if (groupSessionId.HasValue)
			{
				return _sessions.Items.First((ISessionVM s) => s.GroupSessionId == groupSessionId.Value);
			}
			if (studentSessionId.HasValue)
			{
				return _sessions.Items.First((ISessionVM s) => s.StudentSessionId == studentSessionId.Value);
			}
		}
		throw new ArgumentException("At least one ID must be non-null.", "studentSessionId");
	}

	/// <summary>
	/// Passing null clears the explorer's selection; otherwise the matching group view model from
	/// the list is selected.
	/// </summary>
	private void WorkspaceActiveStudentGroupChanged(StudentGroup studentGroup)
	{
		SelectedStudentOrGroup = ((studentGroup == null) ? null : StudentsList.GetGroupVm(studentGroup.Id));
	}

	private void WorkspaceActiveStudentChanged(Student student)
	{
		SelectedStudentOrGroup = ((student == null) ? null : StudentsList.GetStudentVm(student.Id));
	}

	/// <summary>
	/// Old session view models are disposed at once but stay in the list until the new fetch
	/// completes, and then the list is cleared. Cancellation is checked before the fetch and before
	/// each session is awaited.
	/// </summary>
	private async Task UpdateSessionsForSelectedStudentOrGroupAsync(CancellationToken cancellationToken)
	{
		using (_workModel.CreateBusyScope())
		{
			lock (_sessions)
			{
				foreach (ISessionVM item in _sessions.Items.ToList())
				{
					((IDisposable)item).Dispose();
				}
			}
			IsBusy = true;
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				// Reads the field _selectedStudentOrGroup at this point, so the selection current
				// when the reload runs is used.
				IEnumerable<Task<SessionVM>> sessionTasks = await CreateSessionsViewModelsAsync(_vmFactory, _selectedStudentOrGroup, ExpandAllSessions, cancellationToken);
				int sessionCounter = 0;
				lock (_sessions)
				{
					_sessions.Clear();
				}
				foreach (Task<SessionVM> item in sessionTasks)
				{
					cancellationToken.ThrowIfCancellationRequested();
					SessionVM sessionVM = await item;
					bool isFirstSession = sessionCounter == 0;
					sessionCounter++;
					// Example: with ExpandAllSessions off, only the first session awaited is
					// expanded; with it on, every session is.
					sessionVM.IsExpanded = isFirstSession || ExpandAllSessions;
					lock (_sessions)
					{
						_sessions.Add(sessionVM);
					}
					// The busy flag drops as soon as the first session has been added, so the info
					// text logic sees the list as loading only until something appears.
					IsBusy = false;
				}
			}
			finally
			{
				IsBusy = false;
			}
			lock (_sessions)
			{
				// After loading, the session with the latest Date becomes the selected session and
				// is expanded.
				ISessionVM latestSession = _sessions.Items.ArgMax((ISessionVM s) => s.Date);
				if (latestSession != null)
				{
					SelectedSession = latestSession;
					SelectedSession.IsExpanded = true;
				}
			}
		}
	}

	public bool IsBusy
	{
		get
		{
			return _isBusy;
		}
		private set
		{
			this.RaiseAndSetIfChanged(ref _isBusy, value, "IsBusy");
		}
	}

	/// <summary>
	/// A null selection yields no sessions. A student Id is checked before a group Id, and an item
	/// with neither throws.
	/// </summary>
	private async Task<IEnumerable<Task<SessionVM>>> CreateSessionsViewModelsAsync(TakeRelatedViewModelFactory vmFactory, IStudentOrGroupVM selectedGolferOrGroup, bool expandAllSessions, CancellationToken cancellationToken)
	{
		if (selectedGolferOrGroup == null)
		{
			return Enumerable.Empty<Task<SessionVM>>();
		}
		int? studentID = selectedGolferOrGroup.StudentID;
		int? groupID = selectedGolferOrGroup.GroupID;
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

	/// <summary>
	/// Returns one task per session without awaiting them, so the caller can add each session as
	/// soon as it is ready. Each task checks the token before and after its batch result arrives.
	/// </summary>
	private async Task<IEnumerable<Task<SessionVM>>> CreateGroupSessionsViewModelsAsync(bool expandAllSessions, int groupID, CancellationToken cancellationToken)
	{
		return from v in await _vmFactory.GetBatchedSessionsForGroupAsync(groupID, cancellationToken)
			select CreateGroupSessionVMAsync(v, cancellationToken);

		async Task<SessionVM> CreateGroupSessionVMAsync(Task<GroupSessionResult> groupSession, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			GroupSessionResult groupSessionResult = await groupSession;
			ct.ThrowIfCancellationRequested();
			return _vmFactory.CreateSessionVMFromPrefetchedSession(groupSessionResult, expandAllSessions);
		}
	}

	/// <summary>
	/// Only the fetch receives the token here; the per-session tasks do not check it.
	/// </summary>
	private async Task<IEnumerable<Task<SessionVM>>> CreateStudentSessionsViewModelsAsync(TakeRelatedViewModelFactory vmFactory, bool expandAllSessions, int studentID, CancellationToken cancellationToken)
	{
		return (await _vmFactory.GetSessionsForStudentAsync(studentID, cancellationToken)).Select(async (Task<StudentSessionResult> session) =>
		{
			StudentSessionResult studentSessionResult = await session;
			return _vmFactory.CreateSessionVMFromPrefetchedSession(vmFactory, studentSessionResult, expandAllSessions);
		});
	}

	/// <summary>
	/// When DropChanged is set and at least one drop slot holds a take, each filled slot is opened
	/// in its own viewport and the dialog closes. Otherwise a list selection is opened through
	/// OpenSelectedTakesAsync.
	/// </summary>
	private Task OpenTakeAsync()
	{
		ITakeVM takeA = TakeDropA.Take;
		ITakeVM takeB = TakeDropB.Take;
		if (_selectedTakes.Count == 0 && takeA == null && takeB == null)
		{
			return Task.CompletedTask;
		}
		List<Task> openTasks = new List<Task>();
		if ((takeA != null || takeB != null) && DropChanged)
		{
			if (takeA != null)
			{
				openTasks.Add(Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, takeA.TakeID)));
			}
			if (takeB != null)
			{
				openTasks.Add(Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.B, takeB.TakeID)));
			}
		}
		else if (_selectedTakes.Count > 0)
		{
			return OpenSelectedTakesAsync();
		}
		// Example: nothing selected, take in slot A, DropChanged false; no branch adds a task, so
		// the dialog stays open and WhenAll over the empty list completes at once.
		if (openTasks.Count != 0)
		{
			RaiseCloseDialog();
		}
		return Task.WhenAll(openTasks);
	}

	private bool CanOpenTake()
	{
		if (TotalSelectedCount <= 0 && TakeDropA.Take == null && TakeDropB.Take == null)
		{
			return false;
		}
		return true;
	}

	private void OpenShopTourSwingsWebsite()
	{
		BrowserHelper.Browser.TryOpenUrl("https://vendor.example/products");
	}

	/// <summary>
	/// Upload needs no upload in progress, at least one selected take, and a selected entry whose
	/// StudentDetails exist and are not read-only.
	/// </summary>
	public bool CanUploadTakesToObvaNex
	{
		get
		{
			if (!_isUploadingTake && TotalSelectedCount > 0)
			{
				if (SelectedStudentOrGroup?.StudentDetails != null)
				{
					return !SelectedStudentOrGroup.StudentDetails.IsReadOnly;
				}
				return false;
			}
			return false;
		}
	}

	private async Task UploadTakesToObvaNexAsync()
	{
		// While an upload is running, CanUploadTakesToObvaNex is false and the command is
		// disabled, which blocks a second concurrent upload. The finally block always enables it
		// again.
		_isUploadingTake = true;
		_uploadTakesToObvaNexCommand.RaiseCanExecuteChanged();
		try
		{
			await UploadTakesToObvaNexInternalAsync();
		}
		finally
		{
			_isUploadingTake = false;
			_uploadTakesToObvaNexCommand.RaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// If no one is logged in, the login dialog is raised. Login is checked again afterwards, so
	/// closing the dialog without logging in ends the upload quietly.
	/// </summary>
	private async Task UploadTakesToObvaNexInternalAsync()
	{
		if (!_onlineModel.LoginModel.IsLoggedIn)
		{
			using ObvaNexLoginVM obvaNexLoginVM = new ObvaNexLoginVM(_settingsModel.General, _onlineModel);
			this.ShowOnlineLoginDialog?.Invoke(obvaNexLoginVM);
		}
		if (!_onlineModel.LoginModel.IsLoggedIn)
		{
			return;
		}
		// A lazy query over the selection, read by the loop below; each take is loaded with its
		// video and data and paired with its share permission.
		IEnumerable<int> takeIds = _selectedTakes.Select((IExplorerTakeVM v) => v.TakeID);
		List<(Take, bool)> takes = new List<(Take, bool)>();
		foreach (int takeId in takeIds)
		{
			Take take = await _repository.DoReadOnlyAsync((IScDbContext db) => db.GetTakeWithVideoAndData(takeId)).ConfigureAwait(continueOnCapturedContext: false);
			bool canShare = await CanShareTake(take);
			takes.Add((take, canShare));
		}
		UploadTakesToObvaNexDialogVM uploadTakesToObvaNexDialogVM = new UploadTakesToObvaNexDialogVM(_onlineModel, takes.AsReadOnly(), 0, _messageDialogService);
		this.ShowOnlineUploadDialog?.Invoke(uploadTakesToObvaNexDialogVM);
	}

	/// <summary>
	/// A take with OnlineID 0 is allowed. For other takes, the cached online recording's permission
	/// is used if one is found; otherwise the server is asked, and any error while asking counts as
	/// allowed.
	/// </summary>
	private async Task<bool> CanShareTake(Take take)
	{
		if (take.OnlineID == 0)
		{
			return true;
		}
		RecordingDto recordingDto = _onlineCacheModel.OnlineRecordingsCache.Items.FirstOrDefault((RecordingDto r) => r.Id == take.OnlineID);
		if (recordingDto != null)
		{
			return recordingDto.Permissions.CanShare;
		}
		try
		{
			return (await CheckRecordingPermissionsAsync(take)).CanShare;
		}
		catch (Exception)
		{
			return true;
		}
	}

	private async Task<PermissionsDto> CheckRecordingPermissionsAsync(Take take, CancellationToken token = default(CancellationToken))
	{
		return (await _onlineModel.ObvaNexRepository.GetRecordingInformation(take.OnlineID, token)).Permissions;
	}

	public event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
	public event Action<IObvaNexLoginDialogVM> ShowOnlineLoginDialog;

	/// <summary>
	/// Applies the new flag to every session. When collapsing, the selected session stays expanded
	/// so the current selection remains in view.
	/// </summary>
	public bool ExpandAllSessions
	{
		get
		{
			return _expandAllSessions;
		}
		set
		{
			ISessionVM selectedSession = _selectedSession;
			this.RaiseAndSetIfChanged(ref _expandAllSessions, value, "ExpandAllSessions");
			lock (_sessions)
			{
				foreach (ISessionVM item in _sessions.Items.ToList())
				{
					item.IsExpanded = _expandAllSessions;
				}
			}
			if (!_expandAllSessions && SelectedSession != null)
			{
				SelectedSession.IsExpanded = true;
			}
			SelectedSession = selectedSession;
		}
	}

	/// <summary>
	/// A plain click: the selection is replaced by this one take, and range mode ends, so the next
	/// range selection anchors afresh.
	/// </summary>
	public void SelectTake(IExplorerTakeVM take)
	{
		if (take == null)
		{
			return;
		}
		_selectedTakes.Clear();
		ExitRangeSelectionMode();
		if (!_selectedTakes.Contains(take))
		{
			_selectedTakes.Add(take);
		}
		LastSelectedTake = take;
		UpdateVisibleSelections();
		NotifySelectionChanged();
	}

	/// <summary>
	/// A ctrl-style click that adds or removes one take. Removing the last selected take moves
	/// LastSelectedTake to the most recently added take that remains, or to null.
	/// </summary>
	public void ToggleTakeSelection(IExplorerTakeVM take)
	{
		if (take == null)
		{
			return;
		}
		ExitRangeSelectionMode();
		if (_selectedTakes.Remove(take))
		{
			if (LastSelectedTake == take)
			{
				LastSelectedTake = _selectedTakes.LastOrDefault();
			}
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
	/// The first call sets fromTake as the anchor. While range mode lasts, later calls ignore
	/// fromTake and extend from that anchor. Example: over visible takes t0..t5, anchor t1 and
	/// target t4 select t1..t4; a next call with target t0 selects t0..t1.
	/// </summary>
	public void SelectRange(IExplorerTakeVM fromTake, IExplorerTakeVM toTake)
	{
		if (!_isInRangeSelectionMode)
		{
			StartRangeSelection(fromTake);
			if (fromTake != toTake)
			{
				SelectRangeFromAnchor(toTake);
			}
		}
		else
		{
			SelectRangeFromAnchor(toTake);
		}
	}

	/// <summary>
	/// Starts range mode with the selection reduced to the anchor alone. A null anchor leaves
	/// everything unchanged.
	/// </summary>
	private void StartRangeSelection(IExplorerTakeVM anchorItem)
	{
		if (anchorItem == null)
		{
			return;
		}
		_selectedTakes.Clear();
		_isInRangeSelectionMode = true;
		_rangeSelectionAnchor = anchorItem;
		_selectedTakes.Add(anchorItem);
		LastSelectedTake = anchorItem;
		UpdateVisibleSelections();
		NotifySelectionChanged();
	}

	/// <summary>
	/// Positions come from the visible takes across all sessions in display order. If the anchor or
	/// the target is not visible, the selection is left unchanged.
	/// </summary>
	private void SelectRangeFromAnchor(IExplorerTakeVM targetItem)
	{
		if (!_isInRangeSelectionMode || _rangeSelectionAnchor == null || targetItem == null)
		{
			return;
		}
		List<IExplorerTakeVM> allVisibleTakesAcrossAllSessions = GetAllVisibleTakesAcrossAllSessions().ToList();
		int anchorIndex = allVisibleTakesAcrossAllSessions.IndexOf(_rangeSelectionAnchor);
		int targetIndex = allVisibleTakesAcrossAllSessions.IndexOf(targetItem);
		if (anchorIndex >= 0 && targetIndex >= 0)
		{
			int startIndex = Math.Min(anchorIndex, targetIndex);
			int endIndex = Math.Max(anchorIndex, targetIndex);
			HashSet<IExplorerTakeVM> rangeTakes = new HashSet<IExplorerTakeVM>();
			for (int i = startIndex; i <= endIndex; i++)
			{
				rangeTakes.Add(allVisibleTakesAcrossAllSessions[i]);
			}
			// This makes the selection exactly the range. Takes selected earlier outside the
			// range are dropped, and takes already inside it are kept rather than removed and
			// re-added.
			foreach (IExplorerTakeVM take in _selectedTakes.Except(rangeTakes).ToList()) _selectedTakes.Remove(take);
			foreach (IExplorerTakeVM take in rangeTakes.Except(_selectedTakes).ToList()) _selectedTakes.Add(take);
			LastSelectedTake = targetItem;
			UpdateVisibleSelections();
			NotifySelectionChanged();
		}
	}

	/// <summary>
	/// Called by every non-range selection action, so a later range selection starts from a new
	/// anchor.
	/// </summary>
	private void ExitRangeSelectionMode()
	{
		_isInRangeSelectionMode = false;
		_rangeSelectionAnchor = null;
	}

	private IEnumerable<IExplorerTakeVM> GetAllVisibleTakesAcrossAllSessions()
	{
		return from session in SortedSessions
			from take in session.FilteredTakes
			select take;
	}

	/// <summary>
	/// Empties the selection and the last selected take, ends range mode and raises every count
	/// property.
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
	/// Adds the session's filtered takes, or all of its takes when visibleOnly is false, to the
	/// current selection without replacing it; LastSelectedTake is not changed.
	/// </summary>
	public void SelectAllInSession(ISessionVM session, bool visibleOnly = true)
	{
		if (session == null)
		{
			return;
		}
		foreach (IExplorerTakeVM item in visibleOnly ? session.FilteredTakes : session.Takes.Items)
		{
			if (!_selectedTakes.Contains(item))
			{
				_selectedTakes.Add(item);
			}
		}
		UpdateVisibleSelections();
		NotifySelectionChanged();
	}

	private IEnumerable<IExplorerTakeVM> GetAllVisibleTakes()
	{
		return from s in SortedSessions
			from t in s.FilteredTakes
			select t;
	}

	/// <summary>
	/// Rebuilt from scratch on each call, so it stays correct after filter changes as well as after
	/// selection edits.
	/// </summary>
	private void UpdateVisibleSelections()
	{
		HashSet<IExplorerTakeVM> currentVisible = GetAllVisibleTakes().ToHashSet();
		List<IExplorerTakeVM> visibleSelected = _selectedTakes.Where((IExplorerTakeVM t) => currentVisible.Contains(t)).ToList();
		_visibleSelectedTakes.Clear();
		foreach (IExplorerTakeVM item in visibleSelected)
		{
			_visibleSelectedTakes.Add(item);
		}
	}

	/// <summary>
	/// The count properties are computed, so each one has to be raised here. The Reset event tells
	/// listeners to re-read the whole selection.
	/// </summary>
	private void NotifySelectionChanged()
	{
		this.RaisePropertyChanged("TotalSelectedCount");
		this.RaisePropertyChanged("VisibleSelectedCount");
		this.RaisePropertyChanged("SelectionCountText");
		this.RaisePropertyChanged("AllVisibleSelected");
		this.RaisePropertyChanged("HasHiddenSelections");
		this.RaisePropertyChanged("CanUploadTakesToObvaNex");
		this.RaisePropertyChanged("HasMultipleTakesSelected");
		this.SelectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	void IMultiSelectManager<IExplorerTakeVM>.SelectItem(IExplorerTakeVM item)
	{
		SelectTake(item);
	}

	void IMultiSelectManager<IExplorerTakeVM>.ToggleItemSelection(IExplorerTakeVM item)
	{
		ToggleTakeSelection(item);
	}

	/// <summary>
	/// The availableItems argument is ignored; the range is measured over the visible takes in
	/// SortedSessions.
	/// </summary>
	void IMultiSelectManager<IExplorerTakeVM>.SelectRange(IExplorerTakeVM fromItem, IExplorerTakeVM toItem, IEnumerable<IExplorerTakeVM> availableItems)
	{
		SelectRange(fromItem, toItem);
	}

	void IMultiSelectManager<IExplorerTakeVM>.ClearAllSelections()
	{
		ClearAllSelections();
	}

	/// <summary>
	/// Adds the given items to the selection, skipping any already selected, and does not replace
	/// the current selection.
	/// </summary>
	void IMultiSelectManager<IExplorerTakeVM>.SelectAll(IEnumerable<IExplorerTakeVM> items)
	{
		foreach (IExplorerTakeVM item in items)
		{
			if (!_selectedTakes.Contains(item))
			{
				_selectedTakes.Add(item);
			}
		}
		UpdateVisibleSelections();
		NotifySelectionChanged();
	}

	/// <summary>
	/// Deletion waits for the user to answer Yes in the question dialog, which calls
	/// DeleteSelectedTakesCallback.
	/// </summary>
	public void DeleteSelectedTakes()
	{
		string message = "Are you sure you want to delete the selected recording(s)?";
		Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Delete recording(s)", message, MessageBoxButton.YesNo, new NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteSelectedTakesCallback)));
	}

	private void DeleteSelectedTakesCallback(MessageBoxResult messageBoxResult)
	{
		if (messageBoxResult != MessageBoxResult.Yes)
		{
			return;
		}
		try
		{
			// A lazy query over _selectedTakes, read inside the Do call, so ClearAllSelections has
			// to stay after the delete or the query would find no Ids.
			IEnumerable<int> takeIdsToDelete = _selectedTakes.Select((IExplorerTakeVM v) => v.TakeID);
			_repository.Do(delegate(IScDbContext ctx)
			{
				ctx.DeleteTakes(takeIdsToDelete);
				ctx.DeleteEmptySessions();
			});
			// Deleting the takes also removes sessions left empty; selections are cleared only
			// after the database work succeeds.
			ClearAllSelections();
		}
		catch (Exception)
		{
			TelnoRenDialogMessage error = new TelnoRenDialogMessage("Error while deleting recording(s)", "An unexpected error occurred while deleting selected recording(s).", MessageBoxButton.OK, TelnoRenDialogsEnum.Error, null, null, null);
			Messenger.Default.Send(error);
			throw;
		}
	}

	/// <summary>
	/// Adds every take of the session, including takes hidden by filters. An Id that matches no
	/// session, or two null Ids, is logged and not rethrown.
	/// </summary>
	public void AddSessionToStack(int? studentSessionId, int? groupSessionId)
	{
		try
		{
			ISessionVM sessionVM = GetSessionVM(studentSessionId, groupSessionId);
			_stackModel.Add(sessionVM.Takes.Items.Select((IExplorerTakeVM t) => t.TakeID));
		}
		catch (Exception ex)
		{
			Log.VM.Error(ex, "Unexpected error.");
		}
	}

	/// <summary>
	/// Only a session that is not the active one is deleted. When both Ids are given, both the
	/// student session and the group session are deleted.
	/// </summary>
	public void DeleteSession(int? studentSessionId, int? groupSessionId)
	{
		ISession activeSession = _activeStudentService.ActiveSession;
		SessionStudent studentSession = activeSession as SessionStudent;
		SessionGroup groupSession;
		if ((studentSession == null || !(studentSessionId == studentSession.Id)) && ((groupSession = activeSession as SessionGroup) == null || !(groupSessionId == groupSession.Id)))
		{
			if (studentSessionId.HasValue)
			{
				_repository.Do(delegate(IScDbContext db)
				{
					db.DeleteStudentSession(studentSessionId.Value);
				});
			}
			if (groupSessionId.HasValue)
			{
				_repository.Do(delegate(IScDbContext db)
				{
					db.DeleteGroupSession(groupSessionId.Value);
				});
			}
		}
		else
		{
			TelnoRenDialogMessage error = new TelnoRenDialogMessage("Can't delete session", "Can't delete the active session. Try again after starting a new student session.", MessageBoxButton.OK, TelnoRenDialogsEnum.Error, null, null, null);
			Messenger.Default.Send(error);
		}
	}

	public void AddTakeToExportList(ITakeVM takeVm)
	{
		StudentMedia.AddTake(takeVm);
	}

	/// <summary>
	/// Adds every take of the session to the export list; lookup errors are logged, as in
	/// AddSessionToStack.
	/// </summary>
	public void AddSessionToExportList(int? studentSessionId, int? groupSessionId)
	{
		try
		{
			ISessionVM sessionVM = GetSessionVM(studentSessionId, groupSessionId);
			foreach (IExplorerTakeVM item in sessionVM.Takes.Items.ToList().ToList())
			{
				StudentMedia.AddTake(item);
			}
		}
		catch (Exception ex)
		{
			Log.VM.Error(ex, "Unexpected error.");
		}
	}

	/// <summary>
	/// The viewport is converted by enum value cast between the two ViewPort types. The dialog
	/// closes before the open starts, and a null take does nothing.
	/// </summary>
	public Task OpenTakeAsync(ViewPort viewport, ITakeVM take)
	{
		if (take != null)
		{
			RaiseCloseDialog();
			return Task.Run(async () => await _workModel.OpenTakeAsync((TelnoRen.Model.Interfaces.ViewPort)viewport, take.TakeID));
		}
		return Task.CompletedTask;
	}

	private async Task OpenSelectedTakesAsync()
	{
		List<IExplorerTakeVM> selectedTakes = _selectedTakes.ToList();
		if (selectedTakes.Count != 0)
		{
			RaiseCloseDialog();
			// One take opens in viewport A, two open in A and B together, and three or more open
			// only the first in A. Example: five selected takes open take 1 and send all five Ids
			// to the stack.
			if (selectedTakes.Count == 1)
			{
				await Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, selectedTakes[0].TakeID));
			}
			else if (selectedTakes.Count == 2)
			{
				await Task.WhenAll(Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, selectedTakes[0].TakeID)), Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.B, selectedTakes[1].TakeID)));
			}
			else
			{
				await Task.Run(async () => await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, selectedTakes[0].TakeID));
			}
			_stackModel.Add(selectedTakes.Select((IExplorerTakeVM t) => t.TakeID));
		}
	}
}
