/*
 * Runs the main menu as a state machine. A BehaviorSubject holds the current MenuViewEnum, and the
 * title, the back, close and exit button flags, and the active child view model are all derived
 * from it reactively. Child view models raise events that are routed to flow methods; these pick
 * the next view from the current one, push the view being left onto a history stack and emit the
 * new view, while back navigation pops that stack. Entering Session starts an analysis or
 * assessment session according to the history, then returns to Startup with the history cleared.
 * Importing goes through a messenger file dialog, a validation step and a save that may open a
 * session. Subscriptions gather in a DisposableGroup that Dispose releases.
 */
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MessengerDefault = GalaSoft.MvvmLight.Messaging.Messenger;
using StudentDomain = MelraLin.MotionCatalyst.DomainModel.Entities.Student;

#nullable enable

namespace TelnoRen.ViewModel.Menu
{
    public sealed partial class MainMenuVM : ReactiveObject, IMainMenuVM, ICanCloseView, IDisposable
    {
        /// <summary>
        /// Starts as a no-op lambda, so ShowAboutDialogCommand can raise it with no null check even
        /// when no view has subscribed.
        /// </summary>
        public event Action<IHelpVM> ShowAbout = (_) => { };

        /// <summary>
        /// Each command field is created on the first read of its property through ??=, and later
        /// reads return that same instance.
        /// </summary>
        private ICommand? _exitCommand;
        private ICommand? _settingsCommand;
        private ICommand? _privacyCommand;
        private ICommand? _helpCommand;
        private ICommand? _importCommand;
        private ICommand? _backViewCommand;
        /// <summary>
        /// These helpers back the read-only view properties; the constructor builds each from
        /// _activeView, so they change only when a new view is emitted.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _titleProp;
        private readonly ObservableAsPropertyHelper<bool> _showBackButtonProp;
        private readonly ObservableAsPropertyHelper<bool> _showCloseButtonProp;
        private readonly ObservableAsPropertyHelper<bool> _showExitButtonProp;
        private readonly ObservableAsPropertyHelper<object> _activeViewProp;
        /// <summary>
        /// The single source of truth for navigation. Starting at Startup means every derived
        /// property has a value as soon as it subscribes, and the flow methods read Value
        /// synchronously to decide the next step.
        /// </summary>
        private readonly BehaviorSubject<MenuViewEnum> _activeView = new BehaviorSubject<MenuViewEnum>(MenuViewEnum.Startup);
        /// <summary>
        /// NavigateToNextView pushes the view being left, NavigateToPreviousView pops, and
        /// NavigateToStartupView clears it. StartSession also inspects it to choose the kind of
        /// session.
        /// </summary>
        private readonly Stack<MenuViewEnum> _navigationHistoryViews = new Stack<MenuViewEnum>();
        private readonly IDbRepository _dbRepository;
        private readonly ILicensedProductModel _productModel;
        private readonly IApplicationModel _applicationModel;
        private readonly IFeatureFlagsModel _featureFlagsModel;
        private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
        private readonly IWorkModel _workModel;
        private readonly ITakeLoadModel _takeImportModel;
        /// <summary>
        /// Holds the paths from the latest import selection between validation and the later save
        /// events, which take no arguments and read this field. It is empty until the first
        /// selection.
        /// </summary>
        private string[] _filesToImport = Array.Empty<string>();
        /// <summary>
        /// Collects the subscriptions made in the constructor so that Dispose can release them
        /// together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();


        /// <summary>
        /// Subscriptions to _activeView are set up before the possible switch to ChooseUserOrGroup,
        /// so that switch reaches the derived properties and analytics. Because _activeView is a
        /// BehaviorSubject, each subscription also receives the current Startup value at once.
        /// </summary>
        public MainMenuVM(
            ISettingsVM settingsVM,
            IStartupViewVM startupVM,
            ISelectTestSetVM selectTestSetVM,
            ICreateOrEditTestSetVM createOrEditTestSetVM,
            ISelectActivityVM selectActivityVM,
            IChooseNewStudentOrGroupVM chooseNewUserOrGroupVM,
            ISelectStudentOrGroupVM selectUserOrGroupVM,
            ICreateOrEditGroupVM createOrEditGroupVM,
            ICreateOrEditStudentVM createOrEditUserVM,
            IStartSessionVM startSessionVM,
            TelnoRen.Installation.Info.IApplicationPaths applicationPaths,
            ISportActivityModel sportActivityModel,
            IDbRepository dbRepository,
            IApplicationModel applicationModel,
            ILicensedProductModel productModel,
            IBrandingVM brandingVM,
            IFeatureFlagsModel featureFlagsModel,
            IMessageCenterVM messageCenterVM,
            ICollectAnalyticsFactory collectAnalyticsFactory,
            IWorkModel workModel,
            ITakeLoadModel takeImportModel,
            ISchedulers schedulers)
        {
            this._applicationModel = applicationModel;
            this._productModel = productModel;
            this._dbRepository = dbRepository;
            // Only this dependency and takeImportModel are checked here; a null throws
            // ArgumentNullException before any subscription is made.
            this._featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));
            this._collectAnalyticsFactory = collectAnalyticsFactory;
            this._workModel = workModel;
            this._takeImportModel = takeImportModel ?? throw new ArgumentNullException(nameof(takeImportModel));
            // The search box is cleared whenever a work session ends; Dispose removes this
            // handler.
            workModel.WorkSessionEndedEvent += ClearSearchText;

            Startup = startupVM;
            ChooseNewUserOrGroup = chooseNewUserOrGroupVM;
            SelectUserOrGroup = selectUserOrGroupVM;
            CreateOrEditUser = createOrEditUserVM;
            CreateOrEditGroup = createOrEditGroupVM;
            Settings = settingsVM!;
            SelectTestSet = selectTestSetVM;
            CreateOrEditTestSet = createOrEditTestSetVM;
            SelectActivity = selectActivityVM;
            // Help is built here from the product model, paths and sport activity model rather
            // than being injected like the other child view models.
            Help = new HelpVM(_productModel, applicationPaths, sportActivityModel);
            MessageCenter = messageCenterVM;
            Branding = brandingVM;
            Session = startSessionVM;

            // Every view change, including the initial Startup value, is reported to analytics.
            _activeView.Subscribe(CollectViewChangeForAnalytics).AddTo(_cds);
            _titleProp = _activeView.Select(SetTitleText).ToProperty(this, view => view.Title);
            _showBackButtonProp = _activeView.Select(SetBackButtonVisibility).ToProperty(this, view => view.ShowBackButton);
            _showCloseButtonProp = _activeView.Select(SetCloseButtonVisibility).ToProperty(this, view => view.ShowCloseButton);
            _showExitButtonProp = _activeView.Select(SetExitButtonVisibility).ToProperty(this, view => view.ShowExitButton);
            // WhereNotNull drops views that SetActiveView maps to null, such as Session.
            // ActiveView then keeps showing the previous child instead of becoming null.
            _activeViewProp = _activeView.Select(SetActiveView).WhereNotNull().ToProperty(this, view => view.ActiveView);
            // The toolbar flag is only ever set to true here; nothing in this class sets it back
            // to false.
            _activeView.Where(view => view is MenuViewEnum.SelectStudent or MenuViewEnum.SelectGroup or MenuViewEnum.Recording)
                .Subscribe(_ => SetSelectUserForNextToolbarVisibility())
                .AddTo(_cds);
            _activeView.Where(view => view is MenuViewEnum.Import)
                .Subscribe(_ => SetSelectUserForImportToolbarVisibility())
                .AddTo(_cds);
            // One SelectUserOrGroup view model serves all four of these views, so its next and
            // save handlers must be rewired each time one of them is entered.
            _activeView.Where(view => view is MenuViewEnum.Recording or MenuViewEnum.SelectStudent or MenuViewEnum.SelectGroup or MenuViewEnum.Import)
                .Subscribe(SetSelectUserOrGroupHandlers)
                .AddTo(_cds);
            // Session has no child view of its own. Entering it starts the session on the UI
            // dispatcher scheduler, and StartSession then moves the menu back to Startup.
            _activeView.Where(view => view is MenuViewEnum.Session).ObserveOn(schedulers.UiDispatcher)
                .Subscribe(_ => StartSession())
                .AddTo(_cds);

            // Whenever the supported-selector value changes, Startup's analyze request is rerouted
            // to the matching flow.
            sportActivityModel.SupportsSportActivitySelector.Subscribe(SetSportActivitySelectorHandlers).AddTo(_cds);

            //IF
            //ao base de dados ainda não contém nenhum Student nem Group
            if (selectUserOrGroupVM!.CurrentNumberOfUsers <= 0)
            {
                // This uses ChangeView rather than NavigateToNextView, so the history stays empty
                // and Back from here falls through to Startup.
                ChangeView(MenuViewEnum.ChooseUserOrGroup);
            }

            // The About dialog receives the same Help view model that the Help view shows.
            ShowAboutDialogCommand = new DelegateCommand(() => { ShowAbout(Help); });
            SetDefaultHandlers();

            // Runs once, after all handlers are wired.
            Session.PreStartSwingSession();
        }


        #region Public properties

        /// <summary>
        /// Like the other derived properties, this reads the latest value computed from
        /// _activeView.
        /// </summary>
        public bool ShowBackButton
            => _showBackButtonProp.Value;

        public bool ShowCloseButton
            => _showCloseButtonProp.Value;

        public bool ShowExitButton
            => _showExitButtonProp.Value;

        public string Title
            => _titleProp.Value;

        public object ActiveView
            => _activeViewProp.Value;

        public string ProductVersion => ProductInformation.FormattedVersion;

        /// <summary>
        /// This matches SetCloseButtonVisibility: only the Help and Settings children can be
        /// closed.
        /// </summary>
        public bool CanCloseView
        {
            get
            {
                return ActiveView is IHelpVM || ActiveView is ISettingsVM;
            }
        }

        /// <summary>
        /// ChangeView is used, so nothing is pushed to history. Pressing Settings while Settings is
        /// already active returns to Startup because of ChangeView's toggle rule.
        /// </summary>
        public ICommand SettingsCommand =>
            _settingsCommand ??= new DelegateCommand(() => ChangeView(MenuViewEnum.Settings));

        public ICommand PrivacyCommand =>
            _privacyCommand ??= new DelegateCommand(OpenPrivacyDialog);

        /// <summary>
        /// Help uses the same toggle behaviour as Settings.
        /// </summary>
        public ICommand HelpCommand =>
            _helpCommand ??= new DelegateCommand(() => ChangeView(MenuViewEnum.Help));

        public ICommand ShowAboutDialogCommand { get; }

        public ICommand ImportCommand =>
            _importCommand ??= new DelegateCommand(StartImportRecordings);

        /// <summary>
        /// Pops the history with no filter, returning to the last view pushed or to Startup if the
        /// history is empty.
        /// </summary>
        public ICommand BackViewCommand =>
            _backViewCommand ??= new DelegateCommand(() => NavigateToPreviousView());

        /// <summary>
        /// The exit request passes this view model to the application model.
        /// </summary>
        public ICommand ExitCommand =>
            _exitCommand ??= new DelegateCommand(() => _applicationModel.RequestExit(this));

        #endregion Public properties


        #region Child view modes

        public IStartupViewVM Startup { get; }

        public IChooseNewStudentOrGroupVM ChooseNewUserOrGroup { get; }

        public ISelectStudentOrGroupVM SelectUserOrGroup { get; }

        public ICreateOrEditStudentVM CreateOrEditUser { get; }

        public ICreateOrEditGroupVM CreateOrEditGroup { get; }

        public ISettingsVM Settings { get; }

        public ISelectTestSetVM SelectTestSet { get; }

        public ICreateOrEditTestSetVM CreateOrEditTestSet { get; }

        public ISelectActivityVM SelectActivity { get; }

        public IMessageCenterVM MessageCenter { get; }

        public IHelpVM Help { get; }

        public IBrandingVM Branding { get; }

        public IStartSessionVM Session { get; }

        #endregion Child view modes


        /// <summary>
        /// The menu view's name is parsed case-insensitively into ViewCollectNameEnum. A view with
        /// no matching name makes Enum.Parse throw, and the catch below swallows it, so that view
        /// change goes unreported without stopping navigation.
        /// </summary>
        private void CollectViewChangeForAnalytics(MenuViewEnum view)
        {
            try
            {
                var viewCollect = _collectAnalyticsFactory.CreateForView();
                var viewName = Enum.Parse<ViewCollectNameEnum>(view.ToString(), true);
                viewCollect.CollectViewChangeAsync(viewName);
            }
            catch
            {
                //Nothing to do. something wrong when trying to collect view change.
            }
        }

        #region View related functions and handlers

        /// <summary>
        /// The group-creation flag is read when the view is emitted. For example, SelectGroup with
        /// the flag on gives "Select a user or group", but a later flag change does not update the
        /// title until the next view change. Startup and Session fall to the default and get an
        /// empty title.
        /// </summary>
        private string SetTitleText(MenuViewEnum view)
        {
            switch (view)
            {
                case MenuViewEnum.ChooseUserOrGroup:
                    return "Create new";
                case MenuViewEnum.NewUser:
                    return "New user";
                case MenuViewEnum.EditUser:
                    return "Edit user";
                case MenuViewEnum.NewGroup:
                    return "New group";
                case MenuViewEnum.EditGroup:
                    return "Edit group";
                case MenuViewEnum.NewTestSet:
                    return "New test set";
                case MenuViewEnum.EditTestSet:
                    return "Edit test set";
                case MenuViewEnum.SelectStudent:
                case MenuViewEnum.SelectGroup:
                case MenuViewEnum.Recording:
                    return "Select a user" +
                        (_featureFlagsModel.Users.GroupsCreation.Value ? " or group" : "");
                case MenuViewEnum.Import:
                    return "Importing recording";
                case MenuViewEnum.SelectTestSet:
                    return "Select test set";
                case MenuViewEnum.SelectActivity:
                    return "Select an activity";
                case MenuViewEnum.Settings:
                    return "Settings";
                case MenuViewEnum.Help:
                    return "Help";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Depends on the declaration order of MenuViewEnum. Every view declared from
        /// ChooseUserOrGroup through SelectTestSet, inclusive, shows Back, so reordering the enum
        /// changes which views show it.
        /// </summary>
        private bool SetBackButtonVisibility(MenuViewEnum view)
            => view >= MenuViewEnum.ChooseUserOrGroup && view <= MenuViewEnum.SelectTestSet;

        private bool SetCloseButtonVisibility(MenuViewEnum view)
            => view == MenuViewEnum.Settings || view == MenuViewEnum.Help;

        /// <summary>
        /// Exit is hidden only in Settings, where the close button is shown instead.
        /// </summary>
        private bool SetExitButtonVisibility(MenuViewEnum view)
            => view != MenuViewEnum.Settings;

        private void SetSelectUserForNextToolbarVisibility()
            => SelectUserOrGroup.ShowNextViewToolbar = true;

        private void SetSelectUserForImportToolbarVisibility()
            => SelectUserOrGroup.ShowImportToolbar = true;

        /// <summary>
        /// Wires the events that do not depend on the current view, once at construction. Both save
        /// events go to PostSaveUser. Startup's assessment request and SelectTestSet's next request
        /// share NextAssessmentFlowRequestedView, which works out the step from the current view.
        /// </summary>
        private void SetDefaultHandlers()
        {
            SelectUserOrGroup.ChooseNewStudentOrGroupViewRequested += RequestChooseNewStudentOrGroup;
            SelectUserOrGroup.EditStudentViewRequested += RequestEditStudent;
            SelectUserOrGroup.EditGroupViewRequested += RequestEditGroup;
            ChooseNewUserOrGroup.NewStudentViewRequested += RequestNewStudent;
            ChooseNewUserOrGroup.NewGroupViewRequested += RequestNewGroup;
            CreateOrEditGroup.PostSaveGroupRequested += PostSaveUser;
            CreateOrEditUser.PostSaveStudentRequested += PostSaveUser;
            Startup.AssessmentTestFlowRequested += NextAssessmentFlowRequestedView;
            SelectTestSet.NextViewRequested += NextAssessmentFlowRequestedView;
            SelectTestSet.NewTestSetRequested += RequestNewTestSet;
            SelectTestSet.EditTestSetRequested += RequestEditTestSet;
            CreateOrEditTestSet.PosSaveTestSetRequested += PostSaveTestSet;
            SelectActivity.NextViewRequested += NextMotionAnalyzeFlowRequestedView;
        }

        /// <summary>
        /// All four next handlers and both save handlers are removed first; removing a handler that
        /// is not attached does nothing. Then one is added for the view being entered, so at most
        /// one of these flows reacts. For example, moving from Recording to Import swaps the
        /// motion-analyze handler for the import handler and adds both save handlers, which only
        /// Import attaches.
        /// </summary>
        private void SetSelectUserOrGroupHandlers(MenuViewEnum view)
        {
            SelectUserOrGroup.NextViewRequested -= NextAssessmentFlowRequestedView;
            SelectUserOrGroup.NextViewRequested -= NextSwingFlowRequestedView;
            SelectUserOrGroup.NextViewRequested -= NextMotionAnalyzeFlowRequestedView;
            SelectUserOrGroup.NextViewRequested -= NextImportFlowRequestedView;

            SelectUserOrGroup.SaveRequested -= SaveImportRecordings;
            SelectUserOrGroup.SaveAndOpenRequested -= SaveAndOpenImportRecordings;

            switch (view)
            {
                case MenuViewEnum.Recording:
                    SelectUserOrGroup.NextViewRequested += NextMotionAnalyzeFlowRequestedView;
                    break;
                case MenuViewEnum.SelectStudent:
                    SelectUserOrGroup.NextViewRequested += NextSwingFlowRequestedView;
                    break;
                case MenuViewEnum.SelectGroup:
                    SelectUserOrGroup.NextViewRequested += NextAssessmentFlowRequestedView;
                    break;
                case MenuViewEnum.Import:
                    SelectUserOrGroup.NextViewRequested += NextImportFlowRequestedView;
                    SelectUserOrGroup.SaveRequested += SaveImportRecordings;
                    SelectUserOrGroup.SaveAndOpenRequested += SaveAndOpenImportRecordings;
                    break;
            }
        }

        /// <summary>
        /// Remove-then-add keeps exactly one of the two handlers attached. True selects the
        /// motion-analyze flow through Recording, and false selects the swing flow through
        /// SelectStudent.
        /// </summary>
        private void SetSportActivitySelectorHandlers(bool supportsSportSelector)
        {
            Startup.AnalyzeFlowRequested -= NextSwingFlowRequestedView;
            Startup.AnalyzeFlowRequested -= NextMotionAnalyzeFlowRequestedView;

            Startup.AnalyzeFlowRequested += supportsSportSelector ? NextMotionAnalyzeFlowRequestedView : NextSwingFlowRequestedView;
        }

        /// <summary>
        /// Maps each view to the child view model that displays it. Session and any unlisted view
        /// return null, which the ActiveView pipeline filters out.
        /// </summary>
        private object? SetActiveView(MenuViewEnum view)
        {
            switch (view)
            {
                case MenuViewEnum.Startup:
                    return Startup;
                case MenuViewEnum.ChooseUserOrGroup:
                    return ChooseNewUserOrGroup;
                case MenuViewEnum.SelectStudent:
                case MenuViewEnum.SelectGroup:
                case MenuViewEnum.Recording:
                case MenuViewEnum.Import:
                    return SelectUserOrGroup;
                case MenuViewEnum.NewGroup:
                case MenuViewEnum.EditGroup:
                    return CreateOrEditGroup;
                case MenuViewEnum.NewUser:
                case MenuViewEnum.EditUser:
                    return CreateOrEditUser;
                case MenuViewEnum.SelectTestSet:
                    return SelectTestSet;
                case MenuViewEnum.NewTestSet:
                case MenuViewEnum.EditTestSet:
                    return CreateOrEditTestSet;
                case MenuViewEnum.SelectActivity:
                    return SelectActivity;
                case MenuViewEnum.Settings:
                    return Settings;
                case MenuViewEnum.Help:
                    return Help;
                default:
                    return null;
            }
        }
        #endregion View related functions and handlers


        #region Session functions and handlers

        private void StartSession()
        {
            // The assessment flow passes through SelectGroup or SelectTestSet, so finding either in
            // the back history picks an assessment session. The history is cleared whenever the
            // menu returns to Startup, so only the current flow counts.
            if (!_navigationHistoryViews.Contains(MenuViewEnum.SelectGroup) && !_navigationHistoryViews.Contains(MenuViewEnum.SelectTestSet))
            {

                Session.StartAnalysisSession(SelectUserOrGroup.SelectedItem);
            }
            else
            {
                // The assessment session also needs the test set chosen in SelectTestSet, while
                // the analysis branch uses only the selected user or group.
                Session.StartAssessmentSession(SelectUserOrGroup.SelectedItem, SelectTestSet.SelectedTestSet);
            }
            // Clearing the history here makes the next session's check see only the flow that
            // leads to it.
            NavigateToStartupView();
        }

        #endregion


        #region Request removal of child view model

        private void RequestChooseNewStudentOrGroup()
        {
            // With group creation off, the choice screen is skipped. A fresh
            // CreateOrEditStudentMessage is sent through the default messenger, and the menu goes
            // straight to NewUser.
            if (_featureFlagsModel.Users.GroupsCreation.Value == false)
            {
                var msg = new CreateOrEditStudentMessage();
                MessengerDefault.Default.Send(msg);
                RequestNewStudent();
                return;
            }
            // Pushes the current view, so Back returns to the selection list.
            NavigateToNextView(MenuViewEnum.ChooseUserOrGroup);
        }

        private void RequestNewStudent()
        {
            NavigateToNextView(MenuViewEnum.NewUser);
        }

        private void RequestNewGroup()
        {
            NavigateToNextView(MenuViewEnum.NewGroup);
        }

        private void RequestEditStudent(CreateOrEditStudentMessage _)
        {
            NavigateToNextView(MenuViewEnum.EditUser);
        }

        private void RequestEditGroup(CreateOrEditGroupMessage _)
        {
            NavigateToNextView(MenuViewEnum.EditGroup);
        }

        /// <summary>
        /// The test sets are reloaded so the saved one appears in the list, then the menu pops back
        /// one step.
        /// </summary>
        private void PostSaveTestSet()
        {
            SelectTestSet.LoadTestSets();
            NavigateToPreviousView();
        }

        private void RequestNewTestSet()
        {
            // The editor is put into new mode before the view is shown, so it is set up when it
            // appears.
            CreateOrEditTestSet.StartNewMode();
            NavigateToNextView(MenuViewEnum.NewTestSet);
        }

        private void RequestEditTestSet(ITestSetVM testSetToEdit)
        {
            // The editor is given the test set to edit before navigating, for the same reason.
            CreateOrEditTestSet.StartEditMode(testSetToEdit);
            NavigateToNextView(MenuViewEnum.EditTestSet);
        }
        #endregion Request removal of child view model


        #region Import recordings related functions and handlers

        /// <summary>
        /// The file dialog is left to whoever handles this message; the chosen paths come back
        /// through the AfterSelectFiles callback.
        /// </summary>
        private void StartImportRecordings()
        {
            var msg = new SelectRecordingsToImportMessage()
            {
                Title = "Import recordings",
                AllowMultiple = true,
                AfterSelectFiles = ValidateImportRecordings
            };
            MessengerDefault.Default.Send(msg);
        }

        private void OpenPrivacyDialog()
        {
            MessengerDefault.Default.Send(new PrivacyDialogMessage());
        }

        private void ValidateImportRecordings(string[] files)
        {
            // Later save handlers read the paths from this field, so it is stored before any
            // branch.
            _filesToImport = files;
            // If ValidateAllFilesTakeExtension returns false, the Import view is shown so a user
            // can be picked; if it returns true, the files go straight to
            // SaveAndOpenImportRecordings. ChangeView pushes no history, and if Import is already
            // active it toggles to Startup instead.
            if (_takeImportModel.ValidateAllFilesTakeExtension(_filesToImport) == false)
            {
                ChangeView(MenuViewEnum.Import);
            }
            else
            {
                SaveAndOpenImportRecordings();
            }
        }

        /// <summary>
        /// The student stays null when nothing is selected, when the selection is a group, or when
        /// it has no StudentID, and the import still runs with that null. When the import reports
        /// completion, the history is cleared and Startup is shown.
        /// </summary>
        private void SaveImportRecordings()
        {
            StudentDomain? selectedStudent = null;
            var selectedUserVm = SelectUserOrGroup.SelectedItem;
            if (selectedUserVm != null && selectedUserVm.IsStudent)
            {
                if (selectedUserVm.StudentID.HasValue)
                {
                    selectedStudent = _dbRepository.DoReadOnly<StudentDomain>(
                        ctx => ctx.GetStudent(SelectUserOrGroup.SelectedItem.StudentID.Value),
                        SqliteTransactionLevel.ReadUncommitted);
                }
            }
            _takeImportModel.ImportTakeFiles(_filesToImport, selectedStudent, (take, student) =>
            {
                NavigateToStartupView();
            });
        }

        /// <summary>
        /// Without a selected student that has an ID, this returns without importing anything. That
        /// includes the direct path from ValidateImportRecordings when no student is selected.
        /// </summary>
        private void SaveAndOpenImportRecordings()
        {
            var selectedUserVm = SelectUserOrGroup.SelectedItem;
            if (selectedUserVm is null || !selectedUserVm.IsStudent || !selectedUserVm.StudentID.HasValue)
            {
                return;
            }
            var selectedStudent = _dbRepository.DoReadOnly<StudentDomain>(
                ctx => ctx.GetStudent(SelectUserOrGroup.SelectedItem.StudentID.Value),
                SqliteTransactionLevel.ReadUncommitted);
            // After the import, the imported student is reselected and the menu switches to
            // Session, which triggers StartSession through the constructor's subscription.
            _takeImportModel.ImportTakeFiles(_filesToImport, selectedStudent, (_, _) =>
            {
                SelectUserAndChangeView(selectedStudent.id, MenuViewEnum.Session);
            });
        }

        /// <summary>
        /// Returns with no change when the ID is null or no matching view model is found. Any
        /// exception is logged and not rethrown. ChangeView is used, so no history entry is pushed.
        /// </summary>
        public void SelectUserAndChangeView(int? studentId, MenuViewEnum newView)
        {
            try
            {
                if (!studentId.HasValue)
                {
                    return;
                }
                SelectUserOrGroup.SelectedItem = SelectUserOrGroup.GetStudentVm(studentId.Value);
                if (SelectUserOrGroup.SelectedItem is null)
                {
                    return;
                }
                ChangeView(newView);
            }
            catch (Exception ex)
            {
                _ = Log.General.Error(ex, "Failed selecting user and changing view");
            }
        }
        #endregion Import recordings related functions and handlers


        #region Navigation functions
        /// <summary>
        /// Requesting the view that is already active goes to Startup instead, which makes Settings
        /// and Help act as toggles. Startup requested while on Startup re-emits Startup. The
        /// history is left untouched.
        /// </summary>
        private void ChangeView(MenuViewEnum newView)
        {
            _activeView.OnNext(newView == _activeView.Value && newView != MenuViewEnum.Startup ? MenuViewEnum.Startup : newView);
        }

        public void NavigateToStartupView()
        {
            // The history is cleared before the view changes, so subscribers of the Startup
            // emission, including StartSession's successors, see no stale entries.
            _navigationHistoryViews.Clear();
            ChangeView(MenuViewEnum.Startup);
        }

        /// <summary>
        /// Function to change to the next view of the assessment flow
        /// </summary>
        private void NextAssessmentFlowRequestedView()
        {
            // From Startup, the flow goes to SelectGroup, or to SelectTestSet when the user
            // selection is skipped. SelectGroup leads to SelectTestSet, SelectTestSet leads to
            // Session, and any other view restarts at SelectGroup.
            MenuViewEnum nextView = _activeView.Value switch
            {
                MenuViewEnum.Startup => SkipUserSelection() ? MenuViewEnum.SelectTestSet : MenuViewEnum.SelectGroup,
                MenuViewEnum.SelectGroup => MenuViewEnum.SelectTestSet,
                MenuViewEnum.SelectTestSet => MenuViewEnum.Session,
                _ => MenuViewEnum.SelectGroup,
            };

            NavigateToNextView(nextView);
        }

        /// <summary>
        /// Function to change to the next view of the motion analyze flow
        /// </summary>
        private void NextMotionAnalyzeFlowRequestedView()
        {
            // From Startup, the flow goes to Recording, or straight to Session when skipped.
            // Recording and SelectActivity both lead to Session, and any other view goes to
            // Recording.
            MenuViewEnum nextView = _activeView.Value switch
            {
                MenuViewEnum.Startup => SkipUserSelection() ? MenuViewEnum.Session : MenuViewEnum.Recording,
                MenuViewEnum.Recording => MenuViewEnum.Session,
                MenuViewEnum.SelectActivity => MenuViewEnum.Session,
                _ => MenuViewEnum.Recording,
            };

            NavigateToNextView(nextView);
        }

        /// <summary>
        /// Function to change to the next view of the swing flow
        /// </summary>
        private void NextSwingFlowRequestedView()
        {
            // From Startup, the flow goes to SelectStudent, or to Session when skipped.
            // SelectStudent leads to Session, and any other view goes to SelectStudent.
            MenuViewEnum nextView = _activeView.Value switch
            {
                MenuViewEnum.Startup => SkipUserSelection() ? MenuViewEnum.Session : MenuViewEnum.SelectStudent,
                MenuViewEnum.SelectStudent => MenuViewEnum.Session,
                _ => MenuViewEnum.SelectStudent,
            };
            NavigateToNextView(nextView);
        }

        /// <summary>
        /// Function to transition to the next view of the import flow
        /// </summary>
        private void NextImportFlowRequestedView()
            => NavigateToNextView((_activeView.Value == MenuViewEnum.Import) ? MenuViewEnum.Session : MenuViewEnum.Import);

        /// <summary>
        /// True only when an item is already selected and the license enables skipping. For
        /// example, with no selection the flows always show the selection view.
        /// </summary>
        private bool SkipUserSelection()
            => SelectUserOrGroup.SelectedItem is not null && _productModel.Features.Licenses.SkipUserSelection.Value;

        /// <summary>
        /// The view being left is pushed before the change. For example, Startup to SelectStudent
        /// pushes Startup, and Back then pops Startup. Heading to Session also clears the search
        /// text first.
        /// </summary>
        private void NavigateToNextView(MenuViewEnum newView)
        {
            if (newView == MenuViewEnum.Session)
            {
                ClearSearchText();
            }

            _navigationHistoryViews.Push(_activeView.Value);
            ChangeView(newView);
        }

        /// <summary>
        /// With an empty history this goes to Startup, and the loop then has nothing to pop. With a
        /// filter, popped views that are not in it are discarded. If none match, the history ends
        /// empty and the view does not change.
        /// </summary>
        private void NavigateToPreviousView(MenuViewEnum[]? backToPossibleViews = null)
        {
            if (_navigationHistoryViews.Count == 0)
            {
                NavigateToStartupView();
            }

            while (_navigationHistoryViews.Count > 0)
            {
                MenuViewEnum fromView = _navigationHistoryViews.Pop();

                if (backToPossibleViews is null || backToPossibleViews.Contains(fromView))
                {
                    ChangeView(fromView);
                    return;
                }
            }
        }

        #endregion Navigation functions

        private void ClearSearchText()
        {
            // Guards the call from WorkSessionEndedEvent and from NavigateToNextView.
            if (SelectUserOrGroup is not null)
            {
                // An empty search string resets the list filter of the selection view.
                SelectUserOrGroup.SearchText = "";
            }
        }

        /// <summary>
        /// The work-session handler is removed first. Then the view subject and every derived
        /// property helper are disposed, followed by the collected subscriptions.
        /// </summary>
        public void Dispose()
        {
            _workModel.WorkSessionEndedEvent -= ClearSearchText;
            _activeView.Dispose();
            _titleProp.Dispose();
            _showBackButtonProp.Dispose();
            _showCloseButtonProp.Dispose();
            _showExitButtonProp.Dispose();
            _activeViewProp.Dispose();
            _cds?.Dispose();
        }
    }
}
