/*
 * View model for the main menu. It holds the student selection, settings, message center and help
 * view models, and it deletes students or groups through the repository. It also mirrors the
 * licensed product's branding stream into two display flags. When a debug student id is
 * configured, it waits until the view calls SetUiLoaded, then starts a work session for that
 * student on the UI dispatcher. Dispose releases the settings and student selection view models
 * along with the branding subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.WpfFramework.VM;
using Nito.AsyncEx;
using TelnoRen.Installation.Info;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Licensing;


namespace TelnoRen.ViewModel.Menu
{
	public class MenuVM : ViewModelBase, IMenuVM, IDisposable
	{
		private readonly IWorkModel _workModel;
		private readonly IActiveStudentService _activeStudentService;
		private readonly IApplicationModel _applicationModel;
		private readonly IDisposable _brandingSubscription;
		private bool _showSkiJumpBranding;
		private bool _showBaseballBranding;
		private readonly IDbRepository _repository;

		public MenuVM(
			IDialogsVM dialogsVM,
			ISettingsModel settingsModel,
			IWorkModel workModel,
			IActiveStudentService activeStudentService,
			IApplicationModel applicationModel,
			IApplicationPaths applicationPaths,
			ILicensedProductModel productModel,
			LicenseService licenseService,
			ISelectStudentVM selectStudentVM,
			ISettingsVM settingsVM,
			IDbRepository repository )
		{
			// These two arguments are used only inside the constructor, so they are checked but
			// not kept.
			if( dialogsVM == null )
				throw new ArgumentNullException( nameof( dialogsVM ) );
			if( settingsModel == null )
				throw new ArgumentNullException( nameof( settingsModel ) );

			_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
			_activeStudentService =
				activeStudentService ?? throw new ArgumentNullException( nameof( activeStudentService ) );
			_applicationModel = applicationModel;
			Settings = settingsVM;

			_repository = repository ?? throw new ArgumentNullException( nameof( repository ) );

			SelectStudentGroup = selectStudentVM;
			HelpSettings = new HelpVM( productModel, applicationPaths );

			{
				//automatically enter student session
				int? preStartSessionWithStudentId = settingsModel.Debug.PreStartStudentId;
				// This is a debug shortcut: when a pre-start student id is configured, the session
				// start is deferred until the UI reports it has loaded.
				if( preStartSessionWithStudentId != null )
				{
					// WaitAsync completes once SetUiLoaded sets the event. The continuation may
					// run off the UI thread, which is why StartSessionWithStudent marshals its
					// work to the dispatcher.
					_uiLoadedEvent
					   .WaitAsync()
					   .ContinueWith( t => StartSessionWithStudent( preStartSessionWithStudentId.Value ) );
				}
			}

			MessageCenterVM = new MessageCenterVM( licenseService, dialogsVM, settingsModel.Hardware.LaunchMonitor );
			// Each emitted branding sets both flags, so at most one of them is true and any other
			// branding clears both. The subscription is kept so Dispose can end it.
			_brandingSubscription = productModel.Branding.Subscribe(branding =>
			{
				ShowBaseballBranding =	branding == MotionCatalystLicense.LicenseSoftwareBranding.Baseball;
				ShowSkiJumpBranding = branding == MotionCatalystLicense.LicenseSoftwareBranding.SkiJump;
			} );
		}

		/// <summary>
		/// This is a manual-reset event, so once it is set it stays set, and any wait that starts
		/// afterwards completes at once.
		/// </summary>
		readonly AsyncManualResetEvent _uiLoadedEvent = new AsyncManualResetEvent( false );


		public ISelectStudentVM SelectStudentGroup { get; }
		public ISettingsVM Settings { get; }
		public IMessageCenterVM MessageCenterVM { get; }
		public IHelpVM HelpSettings { get; }
		public bool ShowSkiJumpBranding
		{
			get => _showSkiJumpBranding;
			private set
			{
				_showSkiJumpBranding = value;
				// The change notification is raised on every assignment, even when the value has
				// not changed.
				RaisePropertyChanged();
			}
		}
		public bool ShowBaseballBranding
		{
			get => _showBaseballBranding;
			private set
			{
				_showBaseballBranding = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// StudentID takes precedence. If both ids are null, nothing is deleted.
		/// </summary>
		public void Delete( IStudentOrGroupVM studentOrGroup )
		{
			if(studentOrGroup.StudentID != null)
			{
				DeleteStudent( studentOrGroup .StudentID.Value);
			}
			else if(studentOrGroup.GroupID != null)
			{
				DeleteGroupFromCurrentInstructor(studentOrGroup.GroupID.Value);
			}
		}
		public void SetUiLoaded()
		{
			_uiLoadedEvent.Set();
		}

		public void RequestExitApplication( object sender )
		{
			_applicationModel.RequestExit( sender );
		}

		public event Action<IStudentDialogVM> ShowEditStudentDialog = delegate { };
		public event Action<IGroupDialogVM> ShowEditStudentGroupDialog = delegate { };
		public void ShowEditSelectedStudentDialog()
		{
		}


		/// <summary>
		/// The deletion is flushed immediately inside a write transaction.
		/// </summary>
		private void DeleteGroupFromCurrentInstructor( int groupID )
		{
			_repository.Do( db =>
			{
				db.DeleteStudentGroup( groupID );
			}, SessionFlushAction.Immediate , SqliteTransactionLevel.Write);

		}

		private void DeleteStudent( int studentID )
		{
			_repository.Do( db =>
			{
				db.DeleteStudent( studentID );
			}, SessionFlushAction.Immediate , SqliteTransactionLevel.Write);

		}


		private void StartSessionWithStudent( int studentId )
		{
			Application.Current.Dispatcher.BeginInvoke( new Action( () =>
			{
				// The id is checked first, because the configured student may no longer exist; in
				// that case no session is started. The session type is set before the active
				// student changes, and then the work session is started.
				if( _repository.DoReadOnly( c => c.Exists<Student>( studentId ) ) == true )
				{
					_activeStudentService.CurrentSessionType = SessionType.StudentSession;
					_activeStudentService.ChangeActiveStudent( studentId );
					_workModel.StartWorkSession();
				}
			} ) );
		}

		/// <summary>
		/// Settings and SelectStudentGroup are passed in through the constructor but are disposed
		/// here, so this object ends their lifetime.
		/// </summary>
		public void Dispose()
		{
			Settings.Dispose();
			SelectStudentGroup.Dispose();
			_brandingSubscription.Dispose();
		}
	}
}
