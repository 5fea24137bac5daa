/*
 * Backs a library dialog that lists the recorded sessions of the selected student or group, newest
 * first, and lets the user pick a take or fill two drop slots, A and B, whose takes are opened
 * into viewports through the workspace. Sessions are rebuilt by UpdateSessionsForSelectedItem,
 * which runs on Open and whenever SelectedItem changes while IsDialogOpen is true. Workspace
 * events for added or deleted sessions, deleted takes, club, filter and active student changes
 * keep the lists, selection and drop slots in step. Playback changes of the active take are
 * mirrored into the drop slots. Close disposes the session view models.
 */
using System.Linq;
using Ookii.Dialogs.Wpf;
using TelnoRen.Collect.Video.Prosilica;
using TelnoRen.Collect.Video.VimbaCamera;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Licensing;
using TelnoRen.Model.Common;
using TelnoRen.Model.Devices;
using TelnoRen.Model.DeviceSettings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Present.Common;
using TelnoRen.Common.Commands;
using TelnoRen.Present.Common.Reports;
using TelnoRen.Services.Communication.Interfaces;
using TelnoRen.Services.Services;
using TelnoRen.Utilities.Extensions;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Library.Filters;
using TelnoRen.ViewModel.Menu;

namespace TelnoRen.ViewModel.Library
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Windows.Data;
	using System.Windows.Input;

	using TelnoRen.ViewModel.Interfaces;

	public class LibraryVM : ViewModelBase, ILibraryVM, IDisposable
	{
		/// <summary>
		/// Default collection view of Sessions, exposed as SortedSessions; the date sort is applied
		/// to it, not to Sessions itself.
		/// </summary>
		private readonly ICollectionView _collectionView;
		private readonly LicenseService _licenseService;
		private readonly PersistenceModel _persistenceModel;
		private readonly PlaybackModel _playback;
		private readonly SettingsModel _settingsModel;
		private readonly SortDescription _sortDescription;
		private readonly StateModel _stateModel;
		private readonly WorkModel _workModel;

		private DelegateCommand _closeCommand;
		private UnitSystem _currentUnitSystem;
		private string _infoText;
		private string _mediaElementSource;
		private DelegateCommand _openCommand;
		private string _searchText;
		private IStudentGroupVM _selectedItem;
		private ISessionVM _selectedSession;
		private ITakeVM _selectedTake;
		/// <summary>
		/// Drop slots feeding viewports A and B; OpenTake prefers them over SelectedTake.
		/// </summary>
		private ITakeDropVM _takeDropA;
		private ITakeDropVM _takeDropB;
		/// <summary>
		/// Gates whether a change of SelectedItem rebuilds Sessions immediately; when false the
		/// rebuild waits for Open.
		/// </summary>
		private bool _isDialogOpen;
		private bool _hasNoSessions;

		public LibraryVM(
			SettingsModel settingsModel,
			StateModel stateModel,
			PersistenceModel persistenceModel,
			WorkModel workModel,
			LicenseService licenseService,
			SelectStudentVM selectStudent,
			PlaybackModel playback)
		{
			// Only these five dependencies are validated; the remaining two arguments are stored
			// as given.
			if (settingsModel == null)
			{
				throw new ArgumentNullException("settingsModel");
			}

			if (stateModel == null)
			{
				throw new ArgumentNullException("stateModel");
			}

			if (persistenceModel == null)
			{
				throw new ArgumentNullException("persistenceModel");
			}

			if (workModel == null)
			{
				throw new ArgumentNullException("workModel");
			}

			if (licenseService == null)
			{
				throw new ArgumentNullException("licenseService");
			}

			_stateModel = stateModel;
			_persistenceModel = persistenceModel;
			_workModel = workModel;
			_licenseService = licenseService;
			_playback = playback;
			_settingsModel = settingsModel;

			ExplorerPreviewControl = new ExplorerPreviewControlVM();
			CurrentUnitSystem = settingsModel.General.Units;

			StudentsList = selectStudent;

			// Subscribed before any session exists so that a change to the filtered student list
			// can move the selection at once.
			StudentsList.SortedStudentsAndGroups.CollectionChanged += SortedStudentsAndGroupsCollectionChanged;

			StudentMedia = new StudentMediaVM(_stateModel, _settingsModel);
			LibraryMenu = new LibraryMenuVM(this, _stateModel, StudentMedia, _persistenceModel, _licenseService, _workModel);
			ImportVideo = new ImportVideoVM(_stateModel, _persistenceModel, _workModel);

			Sessions = new ThreadSafeObservableCollection<ISessionVM>();

			_stateModel.Workspace.UpdatingLibrary += WorkspaceUpdatingLibrary;
			_stateModel.Workspace.ClubChanged += WorkspaceClubChanged;
			_stateModel.Workspace.SearchFilterChanged += WorkspaceSearchFilterChanged;
			_stateModel.Workspace.WorkSessionEndedEvent += WorkspaceWorkSessionEnded;
			_stateModel.Workspace.ActiveStudentChanged += WorkspaceActiveStudentChanged;
			_stateModel.Workspace.ActiveStudentGroupChanged += WorkspaceActiveStudentGroupChanged;
			_stateModel.Workspace.SessionAdded += WorkspaceSessionAdded;
			_stateModel.Workspace.SessionDeleted += WorkspaceSessionDeleted;
			_stateModel.Workspace.TakeDeleted += WorkspaceTakeDeleted;

			// Sessions are ordered by their Session.Date, newest first, in the view the dialog
			// binds to.
			_sortDescription = new SortDescription("Session.Date", ListSortDirection.Descending);
			_collectionView = CollectionViewSource.GetDefaultView(Sessions);
			// SortedSessions returns _collectionView, so this line needs the view fetched just
			// above.
			SortedSessions.SortDescriptions.Add(_sortDescription);

			SearchFilter = new SearchFilterVM(_stateModel, _settingsModel, this);

			TakeDropA = new TakeDropVM(this);
			TakeDropB = new TakeDropVM(this);
			_playback.ActivePlaybackTakeChanged += TakeOpened;
		}

		/// <summary>
		/// Mirrors the playback model's active take into a drop slot: viewport A fills slot A and
		/// any other viewport fills slot B. A null take clears the slot; otherwise a new TakeVM
		/// wraps the take each time.
		/// </summary>
		private void TakeOpened(ViewPort viewport, ITake take)
		{
			ITakeVM takeVM = null;
			if (take != null)
			{
				takeVM = new TakeVM(_stateModel, this, _settingsModel, take, _persistenceModel);
			}

			if (viewport == ViewPort.A)
			{
				if (take == null)
				{
					TakeDropA.Take = null;
				}
				else
				{
					TakeDropA.Take = takeVM;
				}
			}
			else
			{
				if (take == null)
				{
					TakeDropB.Take = null;
				}
				else
				{
					TakeDropB.Take = takeVM;
				}
			}
		}

		public ISearchFilterVM SearchFilter { get; set; }

		public ITakeDropVM TakeDropA
		{
			get { return _takeDropA; }
			set { SetValue(ref _takeDropA, value); }
		}

		public ITakeDropVM TakeDropB
		{
			get { return _takeDropB; }
			set { SetValue(ref _takeDropB, value); }
		}

		public bool IsDialogOpen
		{
			get { return _isDialogOpen; }
			set { SetValue(ref _isDialogOpen, value); }
		}

		/// <summary>
		/// Releases every session view model, empties the list, clears the preview and resets the
		/// search text, which SearchText also forwards to the student list.
		/// </summary>
		public void Close()
		{
			foreach (SessionVM sessionVM in Sessions)
			{
				sessionVM.Dispose();
			}

			Sessions.Clear();

			ExplorerPreviewControl.ActiveTake = null;
			SearchText = string.Empty;
			GC.Collect();
		}

		public IClubFilterVM ClubFilter { get; set; }

		public ICollectionView SortedSessions
		{
			get { return _collectionView; }
		}

		public ISelectStudentVM StudentsList { get; set; }

		public ObservableCollection<ISessionVM> Sessions { get; set; }

		public ILibraryMenuVM LibraryMenu { get; set; }

		public IStudentMediaVM StudentMedia { get; set; }

		public IImportVideoVM ImportVideo { get; set; }

		public UnitSystem CurrentUnitSystem
		{
			get { return _currentUnitSystem; }
			set
			{
				SetValue(ref _currentUnitSystem, value);
			}
		}

		public string MediaElementSource
		{
			get { return _mediaElementSource; }

			set
			{
				if (_mediaElementSource == value)
				{
					return;
				}

				SetValue(ref _mediaElementSource, value);
			}
		}

		public IStudentGroupVM SelectedItem
		{
			get { return _selectedItem; }

			set
			{
				if (_selectedItem == value)
				{
					return;
				}

				SetValue(ref _selectedItem, value);

				// The take is cleared before the session, so preview and SelectedTakeChanged
				// listeners see the cleared take before the session list is rebuilt.
				SelectedTake = null;
				SelectedSession = null;

				// Lets the view bring the newly selected student or group into sight.
				if (ScrollIntoView != null)
				{
					ScrollIntoView(_selectedItem);
				}

				if (IsDialogOpen)
				{
					UpdateSessionsForSelectedItem();
				}
			}
		}

		public ITakeVM SelectedTake
		{
			get { return _selectedTake; }

			set
			{
				if (_selectedTake == value)
				{
					return;
				}

				// Listeners and the preview control are notified only when the take actually
				// changes, because of the early return above.
				SetValue(ref _selectedTake, value);
				if (SelectedTakeChanged != null)
				{
					SelectedTakeChanged(_selectedTake);
				}

				ExplorerPreviewControl.ActiveTake = _selectedTake;
			}
		}

		public string SearchText
		{
			get { return _searchText; }

			set
			{
				SetValue(ref _searchText, value);
				// Forwarding the text makes the student list filter itself, which can fire
				// SortedStudentsAndGroupsCollectionChanged and move SelectedItem.
				StudentsList.SearchText = value;
			}
		}

		public ICommand OpenCommand
		{
			get
			{
				// Created once on first access; CanOpenTake uses the same condition that OpenTake
				// checks.
				return _openCommand ??
					(_openCommand = new DelegateCommand(OpenTake, CanOpenTake));
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				return _closeCommand ?? (_closeCommand = new DelegateCommand(RequestCloseDialog));
			}
		}

		public ISessionVM SelectedSession
		{
			get { return _selectedSession; }
			set
			{
				if (_selectedSession == value)
				{
					return;
				}

				// Only the newly chosen session is flagged IsSelected; the previously selected one
				// is unflagged first. Clearing the session also clears SelectedTake.
				if (value != null)
				{
					if (_selectedSession != null)
					{
						_selectedSession.IsSelected = false;
					}

					_selectedSession = value;

					_selectedSession.IsSelected = true;
				}
				else
				{
					SelectedTake = null;
					_selectedSession = null;
				}

				// The change is raised by hand because the field is assigned directly rather than
				// through SetValue.
				RaisePropertyChanged("SelectedSession");
			}
		}

		public bool HasNoSessions
		{
			get { return _hasNoSessions; }

			private set { SetValue(ref _hasNoSessions, value); }
		}

		public string InfoText
		{
			get { return _infoText; }

			set
			{
				if (_infoText == value)
				{
					return;
				}

				SetValue(ref _infoText, value);
			}
		}

		private void WorkspaceWorkSessionEnded()
		{
		}

		/// <summary>
		/// Keeps the student list's current item on SelectedItem. If the selected item is no longer
		/// in the filtered list, the first remaining entry becomes current and is selected. An
		/// empty list leaves the selection alone.
		/// </summary>
		private void SortedStudentsAndGroupsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (!StudentsList.SortedStudentsAndGroups.IsEmpty)
			{
				if (StudentsList.SortedStudentsAndGroups.Contains(SelectedItem))
				{
					if (StudentsList.SortedStudentsAndGroups.CurrentItem != SelectedItem)
					{
						StudentsList.SortedStudentsAndGroups.MoveCurrentTo(SelectedItem);
					}
				}
				else
				{
					StudentsList.SortedStudentsAndGroups.MoveCurrentToFirst();
					SelectedItem = (IStudentGroupVM)StudentsList.SortedStudentsAndGroups.CurrentItem;
				}
			}
		}

		/// <summary>
		/// Rebuilds the visible sessions first when the dialog is open. The loop has no break, so
		/// when several students or groups own the new session, the last one in StudentsAndGroups
		/// ends up selected.
		/// </summary>
		private void WorkspaceSessionAdded(ISession session, IStudent student)
		{
			if (IsDialogOpen)
			{
				UpdateSessionsForSelectedItem();
			}

			foreach (var studentOrGroupVm in StudentsList.StudentsAndGroups)
			{
				if (studentOrGroupVm.Sessions.Contains(session))
				{
					// make the user the currently selected item.
					SelectedItem = studentOrGroupVm;
				}
			}
		}

		/// <summary>
		/// A null group is ignored; otherwise the first GroupVM wrapping that same group instance
		/// becomes SelectedItem.
		/// </summary>
		private void WorkspaceActiveStudentGroupChanged(IStudentGroup group)
		{
			if (group == null)
			{
				return;
			}

			foreach (var studentOrGroupVm in StudentsList.StudentsAndGroups)
			{
				var studentVM = studentOrGroupVm as GroupVM;
				if (studentVM != null)
				{
					if (studentVM.Group == group)
					{
						SelectedItem = studentOrGroupVm;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Selects the first StudentVM whose Student is the given student; if none matches, the
		/// selection is unchanged.
		/// </summary>
		private void WorkspaceActiveStudentChanged(IStudent student)
		{
			foreach (var studentOrGroupVm in StudentsList.StudentsAndGroups)
			{
				var studentVM = studentOrGroupVm as StudentVM;
				if (studentVM != null)
				{
					if (studentVM.Student == student)
					{
						SelectedItem = studentOrGroupVm;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Re-filters the takes of every session. With no filters, every session is shown again and
		/// its expansion follows ExpandAllSessions.
		/// </summary>
		private void WorkspaceSearchFilterChanged(List<SearchFilter> filters)
		{
			bool isEmpty = true;
			foreach (SessionVM session in Sessions)
			{
				session.FilterTakes();

				if (filters.Count == 0)
				{
					session.IsVisible = true;
					session.IsExpanded = ExpandAllSessions;
				}

				if (!session.FilteredTakes.IsEmpty)
				{
					isEmpty = false;
				}
			}

			// isEmpty stays true unless some session has a filtered take left, so an empty
			// Sessions list also shows the message.
			if (isEmpty)
			{
				// Display no sessions message

				HasNoSessions = true;
				InfoText = "No search match the criteria";
			}
			else
			{
				HasNoSessions = false;
			}

			// Whatever the filters did, the selected session stays open.
			if (SelectedSession != null)
			{
				SelectedSession.IsExpanded = true;
			}
		}

		private void WorkspaceClubChanged(ITake take, IClub club)
		{
			foreach (var session in Sessions)
			{
				foreach (TakeVM t in session.Takes)
				{
					if (t.Take == take)
					{
						// The label is the enum name of the club type, or "Not set..." for
						// ClubType.NotSet; every TakeVM wrapping the take in any session is
						// updated.
						t.ClubTitle = club.Type == ClubType.NotSet
							? "Not set..."
							: club.Type.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Relays the workspace flag to this view model's UpdatingLibrary listeners.
		/// </summary>
		private void WorkspaceUpdatingLibrary(bool isUpdatingLibrary)
		{
			if (UpdatingLibrary != null)
			{
				UpdatingLibrary(isUpdatingLibrary);
			}
		}

		public event Action<IStudentGroupVM> ScrollIntoView;

		public event Action<ITakeVM> SelectedTakeChanged;

		public event Action<bool> UpdatingLibrary;

		/// <summary>
		/// Finds the view model of the deleted session by Equals, clearing drop slots along the
		/// way, then removes it from Sessions.
		/// </summary>
		private void WorkspaceSessionDeleted(ISession session, IStudent student, List<int> takesToDelete)
		{
			SessionVM removeSession = null;
			foreach (SessionVM sessionVM in Sessions)
			{
				if (sessionVM.Session.Equals(session))
				{
					removeSession = sessionVM;
				}

				// Takes in either drop slot are cleared when they belong to the deleted session.
				if (sessionVM == removeSession && (TakeDropA.Take != null || TakeDropB.Take != null))
				{
					foreach (TakeVM takeVM in sessionVM.Takes)
					{
						if (TakeDropA.Take != null && takeVM.Take.Equals(TakeDropA.Take.Take))
						{
							TakeDropA.Take = null;
						}

						if (TakeDropB.Take != null && takeVM.Take.Equals(TakeDropB.Take.Take))
						{
							TakeDropB.Take = null;
						}
					}
				}
			}

			if (removeSession != null)
			{
				Sessions.Remove(removeSession);

				// Each take of the removed session then goes through WorkspaceTakeDeleted, which
				// also re-picks SelectedTake from the selected session.
				foreach (ITake take in removeSession.Session.Takes)
				{
					WorkspaceTakeDeleted(take, removeSession.Session);
				}
			}


			// The no-sessions state is set here without changing InfoText.
			if (Sessions.Count == 0)
			{
				HasNoSessions = true;
			}
		}

		/// <summary>
		///     Removes a take from the work space, and updates "SelectedTake" if that was the
		///     take removed, and the selected session still has another take. Also removes take
		///     drop take if it was the take removed.
		/// </summary>
		/// <param name="take"></param>
		/// <param name="session"></param>
		private void WorkspaceTakeDeleted(ITake take, ISession session)
		{
			TakeVM removeTake = null;
			foreach (SessionVM s in Sessions)
			{
				foreach (TakeVM t in s.Takes)
				{
					if (take.Equals(t.Take))
					{
						removeTake = t;

						if (removeTake == SelectedTake)
						{
							SelectedTake = null;
						}

						if (TakeDropA.Take != null && TakeDropA.Take == t)
						{
							TakeDropA.Take = null;
						}

						if (TakeDropB.Take != null && TakeDropB.Take.Equals(t))
						{
							TakeDropB.Take = null;
						}
					}
				}

				if (removeTake != null)
				{
					s.Takes.Remove(removeTake);
				}
			}

			// Whenever the selected session still has takes, its first take becomes SelectedTake,
			// whether or not the deleted take was the selected one. For example, with takes [t1,
			// t2] and t1 deleted, t2 is selected.
			if (SelectedSession != null && SelectedSession.Takes.Count > 0)
			{
				SelectedTake = SelectedSession.Takes[0];
			}
		}

		public event Action CloseDialog;

		/// <summary>
		/// Disposes and discards the current session view models, then builds one SessionVM per
		/// session of SelectedItem. IsUpdatingLibrary is raised for the whole rebuild and lowered
		/// on both exit paths.
		/// </summary>
		private void UpdateSessionsForSelectedItem()
		{
			_stateModel.Workspace.IsUpdatingLibrary = true;

			foreach (SessionVM sessionVM in Sessions)
			{
				sessionVM.Dispose();
			}

			Sessions.Clear();
			if (_selectedItem == null)
			{
				_stateModel.Workspace.IsUpdatingLibrary = false;
				return;
			}

			// Select is lazy; the SessionVM objects are created while the loop below enumerates
			// it, once each.
			var newSessions = _selectedItem.Sessions
				.Select(a => new SessionVM(_stateModel, this, _settingsModel, _persistenceModel) { Session = a });

			foreach (SessionVM s in newSessions)
			{
				Sessions.Add(s);
				if (ExpandAllSessions)
				{
					s.IsExpanded = true;
				}
			}

			// The newest session by Date is selected and expanded. ArgMax gives null for an empty
			// list, which leads to the no-sessions message.
			var maxSession = Sessions.ArgMax(a => a.Session.Date);

			if (maxSession != null)
			{
				SelectedSession = maxSession;
				SelectedSession.IsExpanded = true;
				// Active filters are re-applied to the new sessions; that call decides
				// HasNoSessions and InfoText itself.
				if (_stateModel.Workspace.SearchFilters.Count > 0)
				{
					WorkspaceSearchFilterChanged(_stateModel.Workspace.SearchFilters);
				}
				else
				{
					HasNoSessions = false;
				}
			}
			else
			{
				InfoText = "No sessions exist for this user";
				HasNoSessions = true;
			}

			_stateModel.Workspace.IsUpdatingLibrary = false;
		}

		/// <summary>
		/// Filled drop slots take precedence: if either slot holds a take, SelectedTake is ignored.
		/// For example, with slot A filled, slot B empty and a take selected, only slot A's take
		/// opens, into viewport A. The dialog closes only when something was opened.
		/// </summary>
		private void OpenTake()
		{
			if (SelectedTake != null || TakeDropA.Take != null || TakeDropB.Take != null)
			{
				if (TakeDropA.Take != null || TakeDropB.Take != null)
				{
					if (TakeDropA.Take != null)
					{
						// Load take into main window 
						_stateModel.Workspace.OpenTake(ViewPort.A, TakeDropA.Take.Take);
					}

					if (TakeDropB.Take != null)
					{
						_stateModel.Workspace.OpenTake(ViewPort.B, TakeDropB.Take.Take);
					}
				}
				else if (SelectedTake != null)
				{
					// Load take into main window 
					_stateModel.Workspace.OpenTake(ViewPort.A, SelectedTake.Take);
				}

				RequestCloseDialog();
			}
		}

		/// <summary>
		/// Closes the dialog before asking the workspace to open the take; a null take does
		/// neither.
		/// </summary>
		public void OpenTake(ViewPort viewport, ITakeVM take)
		{
			// Load take into main window
			if (take != null)
			{
				RequestCloseDialog();
				_stateModel.Workspace.OpenTake(viewport, take.Take);
			}
		}

		public IExplorerPreviewControlVM ExplorerPreviewControl { get; set; }

		private bool CanOpenTake()
		{
			if (SelectedTake != null || TakeDropA.Take != null || TakeDropB.Take != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sessions are built on demand here, since changes of SelectedItem while the dialog is
		/// closed do not rebuild them.
		/// </summary>
		public void Open()
		{
			UpdateSessionsForSelectedItem();
		}

		private bool _expandAllSessions = false;
		public bool ExpandAllSessions
		{
			get { return _expandAllSessions; }
			// Expanding sets every session open. Collapsing closes them all but keeps the selected
			// session open.
			set
			{
				SetValue(ref _expandAllSessions, value);
				if (_expandAllSessions)
				{
					foreach (ISessionVM sessionVM in Sessions)
					{
						sessionVM.IsExpanded = true;
					}
				}
				else
				{
					foreach (ISessionVM sessionVM in Sessions)
					{
						sessionVM.IsExpanded = false;
					}

					if (SelectedSession != null)
					{
						SelectedSession.IsExpanded = true;
					}
				}
			}
		}

		/// <summary>
		/// The dialog closes only through listeners of CloseDialog; with none attached this does
		/// nothing.
		/// </summary>
		public void RequestCloseDialog()
		{
			if (CloseDialog != null)
			{
				CloseDialog();
			}
		}

		/// <summary>
		/// Disposes the preview control and drops the reference.
		/// </summary>
		public void Dispose()
		{
			ExplorerPreviewControl.Dispose();
			ExplorerPreviewControl = null;
		}
	}
}
