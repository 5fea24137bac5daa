/*
 * Runs the main menu as a state machine over MenuViewEnum. A BehaviorSubject holds the current
 * view and feeds reactive properties for the title, the button visibility and the child view model
 * on screen. It also drives side effects such as analytics, toolbar setup, handler rebinding and
 * starting a session. Child view models raise events, and this class answers each one by picking
 * the next view from the current one, pushing the old view onto a history stack that Back,
 * post-save returns and session start all read. Reaching ReviewTakeChapters starts an assessment
 * or analysis session for the selection and then returns to Startup with the history cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;

using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using MelraLin.Video.Filtering;

using ReactiveUI;

using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Privacy;
using TelnoRen.Model.Interfaces.State;

using TelnoRen.Model.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

using UnitsNet;
using TakeTypeEnum = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum;

namespace TelnoRen.ViewModel.Menu;

public sealed partial class MainMenuVM : ReactiveObject, IMainMenuVM, ICanCloseView, IDisposable
{
    /// <summary>
    /// Builds every reactive pipeline before any view change happens. Because _activeView is a
    /// BehaviorSubject that starts at Startup, each subscription below receives Startup at once. So
    /// the title, the buttons and ActiveView hold values right after construction, and analytics is
    /// asked to record Startup.
    /// </summary>
    public MainMenuVM(ISettingsVM settingsVM,
        IStartupViewVM startupVM,
        ISelectTestSetVM selectTestSetVM,
        ICreateOrEditTestSetVM createOrEditTestSetVM,
        ISelectActivityVM selectActivityVM,
        IChooseNewStudentOrGroupVM chooseNewUserOrGroupVM,
        ISelectStudentOrGroupVM selectUserOrGroupVM,
        ICreateOrEditGroupVM createOrEditGroupVM,
        ICreateOrEditStudentVM createOrEditUserVM,
        IStartSessionVM startSessionVM,
        IApplicationPaths applicationPaths,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        IUnitOfWork unitOfWork,
        IApplicationModel applicationModel,
        ILicensedProductModel productModel,
        PersistenceModel persistenceModel,
        IStackModel stackModel,
        IBrandingVM brandingVM,
        IFeatureFlagsModel featureFlagsModel,
        IMessageCenterVM messageCenterVM,
        ICollectAnalyticsFactory collectAnalyticsFactory,
        IWorkModel workModel,
        IMessageDialogService messageDialogService)
    {
        _messageDialogService = messageDialogService;
        _applicationModel = applicationModel;
        _productModel = productModel;
        _unitOfWork = unitOfWork;
        _persistenceModel = persistenceModel;
        _stackModel = stackModel;
        // Fails construction early when the feature flags are missing, since the title text and
        // the new-user path read them on demand.
        _featureFlagsModel = featureFlagsModel ?? throw new ArgumentNullException(nameof(featureFlagsModel));
        _activeStudentService = activeStudentService;
        _sportActivityModel = sportActivityModel;
        _collectAnalyticsFactory = collectAnalyticsFactory;
        _workModel = workModel;
        // Clears the user search whenever a work session ends; Dispose detaches this handler
        // again.
        _workModel.WorkSessionEndedEvent += ClearSearchText;

        Startup = startupVM;
        ChooseNewUserOrGroup = chooseNewUserOrGroupVM;
        SelectUserOrGroup = selectUserOrGroupVM;
        CreateOrEditUser = createOrEditUserVM;
        CreateOrEditGroup = createOrEditGroupVM;
        Settings = settingsVM;
        SelectTestSet = selectTestSetVM;
        CreateOrEditTestSet = createOrEditTestSetVM;
        SelectActivity = selectActivityVM;
        // Help is the one child view model built here rather than injected.
        Help = new HelpVM(_productModel, applicationPaths, sportActivityModel, _messageDialogService);
        MessageCenter = messageCenterVM;
        Branding = brandingVM;
        Session = startSessionVM;

        // Every view emission, including the initial Startup, is reported to analytics.
        _activeView
            .Subscribe(CollectViewChangeForAnalytics)
            .AddTo(_cds);

        // Each ToProperty helper turns the view stream into a bindable property. Its Select
        // function reruns on every view change, so the title reads the feature flags at that
        // moment, not when the flags themselves change.
        _titleProp = _activeView
                     .Select(SetTitleText)
                     .ToProperty(this,
                                 view => view.Title);

        _showBackButtonProp = _activeView
                              .Select(SetBackButtonVisibility)
                              .ToProperty(this,
                                          view => view.ShowBackButton);

        _showCloseButtonProp = _activeView
                               .Select(SetCloseButtonVisibility)
                               .ToProperty(this,
                                           view => view.ShowCloseButton);

        _showExitButtonProp = _activeView
                              .Select(SetExitButtonVisibility)
                              .ToProperty(this,
                                          view => view.ShowExitButton);

        // ReviewTakeChapters, and any view without a child view model, maps to null and is
        // dropped. ActiveView therefore keeps the previous screen's view model while a session is
        // being started.
        _activeViewProp = _activeView
                          .Select(SetActiveView)
                          .WhereNotNull()
                          .ToProperty(this,
                                      view => view.ActiveView);

        // Entering a selection mode for a recording flow turns on the next-view toolbar; this
        // class only ever sets the flag to true.
        _activeView.Where(view => view
                                      is MenuViewEnum.AnalyzeMode
                                      or MenuViewEnum.AssessmentMode
                                      or MenuViewEnum.SwingMode)
                   .Subscribe(_ => SetSelectUserForNextToolbarVisibility())
                   .AddTo(_cds);

        // Entering ImportMode turns on the import toolbar of the same shared selection screen.
        _activeView.Where(view => view
                                      is MenuViewEnum.ImportMode)
                   .Subscribe(_ => SetSelectUserForImportToolbarVisibility())
                   .AddTo(_cds);

        // One SelectUserOrGroup screen serves four modes, so its continue and save events are
        // rebound to the matching flow each time one of these modes becomes active.
        _activeView.Where(view => view
                                      is MenuViewEnum.AssessmentMode
                                      or MenuViewEnum.AnalyzeMode
                                      or MenuViewEnum.SwingMode
                                      or MenuViewEnum.ImportMode)
                   .Subscribe(SetSelectUserOrGroupHandlers)
                   .AddTo(_cds);

        // ReviewTakeChapters acts as a trigger rather than a screen: reaching it starts the
        // session, which on success navigates back to Startup. Failures are handled inside
        // StartSessionContained.
        _activeView.Where(view => view == MenuViewEnum.ReviewTakeChapters)
                   .SubCatchLog(_ => StartSessionContained())
                   .AddTo(_cds);

        // Each emission of the sport selector capability swaps which flow answers the analyze
        // request from Startup.
        _sportActivityModel.SupportsSportActivitySelector.Subscribe(SetSportActivitySelectorHandlers)
                           .AddTo(_cds);

        // With no users yet, the menu opens on the create screen instead of Startup. ChangeView is
        // called directly, so no history entry is pushed, and Back from there reaches Startup
        // through the empty-history path.
        if (selectUserOrGroupVM.CurrentNumberOfUsers <= 0)
        {
            ChangeView(MenuViewEnum.NewStudentOrGroup);
        }

        // Created eagerly, unlike the other commands; it raises ShowAbout with the Help view
        // model.
        ShowAboutDialogCommand = ReactiveCommand.Create(() => { ShowAbout(Help); });

        // Attaches the fixed routes between child view models once. The select-user and Startup
        // analyze handlers are managed by the subscriptions above instead, because they change
        // with the mode.
        SetDefaultHandlers();
        Session.PreStartSwingSession();
    }

    public bool ShowBackButton => _showBackButtonProp.Value;
    public bool ShowCloseButton => _showCloseButtonProp.Value;
    public bool ShowExitButton => _showExitButtonProp.Value;
    public string Title => _titleProp.Value;
    /// <summary>
    /// Starts with an empty lambda, so raising it with no external subscriber never meets a null
    /// delegate.
    /// </summary>
    public event Action<IHelpVM> ShowAbout = _ => { };
    public object ActiveView => _activeViewProp.Value;
    public string ProductVersion => ProductInformation.FormattedVersionWithCommit;
    /// <summary>
    /// Decided by the view model object on screen, not the enum, so it follows ActiveView even
    /// while a null-mapped view is active.
    /// </summary>
    public bool CanCloseView => ActiveView is IHelpVM or ISettingsVM;

    /// <summary>
    /// Commands are created on first access and cached in their backing fields, so bindings always
    /// get the same instance. Choosing Settings while Settings is active toggles back to Startup
    /// through ChangeView.
    /// </summary>
    public ICommand SettingsCommand => _settingsCommand ??= ReactiveCommand.Create(() =>
                                                                                              {
                                                                                                  ChangeView(MenuViewEnum.Settings);
                                                                                              });

    public ICommand PrivacyCommand => _privacyCommand ??= ReactiveCommand.Create(OpenPrivacyDialog);

    public ICommand HelpCommand => _helpCommand ??= ReactiveCommand.Create(() =>
                                                                                     {
                                                                                         ChangeView(MenuViewEnum.Help);
                                                                                     });

    public ICommand ShowAboutDialogCommand { get; }

    public ICommand ImportCommand => _importCommand ??= ReactiveCommand.Create(StartImportRecordings);

    /// <summary>
    /// Back pops the history; NavigateToPreviousView explains the empty-history case.
    /// </summary>
    public ICommand BackViewCommand => _backViewCommand ??= ReactiveCommand.Create(() => NavigateToPreviousView());

    /// <summary>
    /// Exit is delegated to the application model, with this instance passed as the requester.
    /// </summary>
    public ICommand ExitCommand => _exitCommand ??= ReactiveCommand.Create(() => _applicationModel.RequestExit(this));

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
    
    /// <summary>
    /// Determines whether the view is active for the application.
    /// </summary>
    public bool IsShown
    {
        // Volatile access keeps reads and writes from different threads from seeing a stale value.
        // The Request* navigation handlers ignore requests while the flag is false.
        get => Volatile.Read(ref _isShown);
        set => Volatile.Write(ref _isShown, value);
    }

    /// <summary>
    /// Maps the menu view to the analytics enum by name, ignoring case. A view with no matching
    /// name makes Enum.Parse throw, and the catch drops that, along with any factory failure, so
    /// analytics cannot stop navigation. The returned task is discarded, so view changes never wait
    /// on it.
    /// </summary>
    private void CollectViewChangeForAnalytics(MenuViewEnum view)
    {
        try
        {
            IViewCollectAnalytics viewCollectAnalytics = _collectAnalyticsFactory.CreateForView();
            ViewCollectNameEnum viewCollectName = Enum.Parse<ViewCollectNameEnum>(view.ToString(), true);
            _ = viewCollectAnalytics.CollectViewChangeAsync(viewCollectName);
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Selection modes mention groups only when the GroupsCreation flag is on. Views without a
    /// title, such as Startup and ReviewTakeChapters, get an empty string.
    /// </summary>
    private string SetTitleText(MenuViewEnum view)
    {
        switch (view)
        {
            case MenuViewEnum.NewStudentOrGroup:
                return "Create new";
            case MenuViewEnum.NewStudent:
                return "New user";
            case MenuViewEnum.EditStudent:
                return "Edit user";
            case MenuViewEnum.NewGroup:
                return "New group";
            case MenuViewEnum.EditGroup:
                return "Edit group";
            case MenuViewEnum.NewTestSet:
                return "New test set";
            case MenuViewEnum.EditTestSet:
                return "Edit test set";
            case MenuViewEnum.AssessmentMode:
            case MenuViewEnum.AnalyzeMode:
            case MenuViewEnum.SwingMode:
                if (!_featureFlagsModel.Users.GroupsCreation.Value)
                {
                    return "Select a user";
                }
                return "Select a user or group";
            case MenuViewEnum.ImportMode:
                return "Importing recording";
            case MenuViewEnum.SelectTestSet:
                return "Select test set";
            case MenuViewEnum.Activity:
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
    /// Back appears on the creation, selection, test set and activity screens. Startup, Settings,
    /// Help, the test set editors and ReviewTakeChapters have none.
    /// </summary>
    private bool SetBackButtonVisibility(MenuViewEnum view)
    {
        return view is MenuViewEnum.NewStudentOrGroup
                                                or MenuViewEnum.NewStudent
                                                or MenuViewEnum.EditStudent
                                                or MenuViewEnum.NewGroup
                                                or MenuViewEnum.EditGroup
                                                or MenuViewEnum.AssessmentMode
                                                or MenuViewEnum.AnalyzeMode
                                                or MenuViewEnum.SwingMode
                                                or MenuViewEnum.ImportMode
                                                or MenuViewEnum.SelectTestSet
                                                or MenuViewEnum.Activity;
    }

    /// <summary>
    /// Settings and Help show a close button instead of Back, in line with CanCloseView.
    /// </summary>
    private bool SetCloseButtonVisibility(MenuViewEnum view)
    {
        return view is MenuViewEnum.Settings or MenuViewEnum.Help;
    }

    /// <summary>
    /// Exit is hidden in Settings alone; every other view, Help included, keeps it.
    /// </summary>
    private bool SetExitButtonVisibility(MenuViewEnum view)
    {
        // when active view is settings, hide exit button
        return view != MenuViewEnum.Settings;
    }

    private void SetSelectUserForNextToolbarVisibility()
    {
        SelectUserOrGroup.ShowNextViewToolbar = true;
    }

    private void SetSelectUserForImportToolbarVisibility()
    {
        SelectUserOrGroup.ShowImportToolbar = true;
    }

    /// <summary>
    /// Both the student and group editors share PostSaveUser. Startup and SelectTestSet share one
    /// assessment step handler, which decides the next view from the current one.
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
    /// Removes every flow handler first, so repeated entries into selection modes never stack
    /// duplicates; in C# removing a handler that is not attached does nothing. It then attaches the
    /// one handler for the new mode, and only ImportMode also wires the save buttons. Example:
    /// going from AnalyzeMode to ImportMode detaches the analyze handler and attaches the three
    /// import handlers.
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
            case MenuViewEnum.AnalyzeMode:
                SelectUserOrGroup.NextViewRequested += NextMotionAnalyzeFlowRequestedView;
                break;
            case MenuViewEnum.SwingMode:
                SelectUserOrGroup.NextViewRequested += NextSwingFlowRequestedView;
                break;
            case MenuViewEnum.AssessmentMode:
                SelectUserOrGroup.NextViewRequested += NextAssessmentFlowRequestedView;
                break;
            case MenuViewEnum.ImportMode:
                SelectUserOrGroup.NextViewRequested += NextImportFlowRequestedView;
                SelectUserOrGroup.SaveRequested += SaveImportRecordings;
                SelectUserOrGroup.SaveAndOpenRequested += SaveAndOpenImportRecordings;
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Detaching both before attaching one leaves a single analyze handler from this class on
    /// Startup, however often the capability emits.
    /// </summary>
    private void SetSportActivitySelectorHandlers(bool supportsSportSelector)
    {
        Startup.AnalyzeFlowRequested -= NextSwingFlowRequestedView;
        Startup.AnalyzeFlowRequested -= NextMotionAnalyzeFlowRequestedView;

        Startup.AnalyzeFlowRequested += supportsSportSelector ? NextMotionAnalyzeFlowRequestedView : NextSwingFlowRequestedView;
    }

    /// <summary>
    /// Gives the child view model to display for each view; the null results are filtered out by
    /// the ActiveView pipeline.
    /// </summary>
    private object? SetActiveView(MenuViewEnum view)
    {
        return view switch
        {
            MenuViewEnum.Startup => Startup,
            MenuViewEnum.NewStudentOrGroup => ChooseNewUserOrGroup,
            MenuViewEnum.AssessmentMode or MenuViewEnum.AnalyzeMode
                                        or MenuViewEnum.SwingMode or MenuViewEnum.ImportMode =>
                SelectUserOrGroup,
            MenuViewEnum.NewGroup or MenuViewEnum.EditGroup => CreateOrEditGroup,
            MenuViewEnum.NewStudent or MenuViewEnum.EditStudent => CreateOrEditUser,
            MenuViewEnum.SelectTestSet => SelectTestSet,
            MenuViewEnum.NewTestSet or MenuViewEnum.EditTestSet => CreateOrEditTestSet,
            MenuViewEnum.Activity => SelectActivity,
            MenuViewEnum.Settings => Settings,
            MenuViewEnum.Help => Help,
            _ => null
        };
    }

    /// <summary>
    /// Keeps a session start failure out of the view stream: it is logged and shown in an error
    /// dialog. The return to Startup at the end of StartSession is then skipped, so the view stays
    /// on ReviewTakeChapters.
    /// </summary>
    private void StartSessionContained()
    {
        try
        {
            StartSession();
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to start the session");
            _messageDialogService.ShowErrorDialog(Loc.Service.GetString("Dialog.StartSession.Failed.Header"),
                                                 Loc.Service.GetString("Dialog.StartSession.Failed.Content"));
        }
    }

    /// <summary>
    /// Needs a selected user or group. Without one, or without a test set on the assessment path,
    /// it logs a warning and returns without changing the view.
    /// </summary>
    private void StartSession()
    {
        IStudentOrGroupVM selectedItem = SelectUserOrGroup.SelectedItem;
        if (selectedItem == null)
        {
            Log.VM.Warn("No user or group selected, cannot start session");
            return;
        }

        // The assessment path is chosen by whether AssessmentMode or SelectTestSet (reached
        // straight from Startup when user selection is skipped) is anywhere in the back history,
        // not by the current view. That history is cleared only in NavigateToStartupView, so it
        // must still hold the entries from this flow here.
        if (_navigationHistoryViews.Contains(MenuViewEnum.AssessmentMode) || _navigationHistoryViews.Contains(MenuViewEnum.SelectTestSet))
        {
            // If we do not have a test set, we cannot start an assessment session
            if (SelectTestSet.SelectedTestSet == null)
            {
                Log.VM.Warn("No test set selected, cannot start assessment session");
                return;
            }

            // Example: reaching here after Startup, AssessmentMode and SelectTestSet were pushed
            // starts an assessment with the chosen test set. A history of Startup and AnalyzeMode
            // gives an analysis session instead.
            Session.StartAssessmentSession(selectedItem, SelectTestSet.SelectedTestSet);
        }
        else
        {
            Session.StartAnalysisSession(selectedItem);
        }

        // Clears the history, so the next flow's session type is decided from fresh entries.
        NavigateToStartupView();
    }

    /// <summary>
    /// With group creation off, the choose screen is skipped: a CreateOrEditStudentMessage is
    /// broadcast and the new-user editor opens directly. With groups on, the choose screen is
    /// pushed so Back returns to the selection screen.
    /// </summary>
    private void RequestChooseNewStudentOrGroup()
    {
        if (!_featureFlagsModel.Users.GroupsCreation.Value)
        {
            CreateOrEditStudentMessage cos = new();
            Messenger.Default.Send(cos);

            RequestNewStudent();
            return;
        }

        NavigateToNextView(MenuViewEnum.NewStudentOrGroup);
    }

    /// <summary>
    /// Ignored while the menu is not shown, so editor requests cannot move a hidden menu.
    /// </summary>
    private void RequestNewStudent()
    {
        if (!IsShown)
            return;

        NavigateToNextView(MenuViewEnum.NewStudent);
    }

    private void RequestNewGroup()
    {
        if (!IsShown)
            return;

        NavigateToNextView(MenuViewEnum.NewGroup);
    }

    /// <summary>
    /// The message is not read here; navigation depends on IsShown alone.
    /// </summary>
    private void RequestEditStudent(CreateOrEditStudentMessage? _)
    {
        if (!IsShown)
            return;

        NavigateToNextView(MenuViewEnum.EditStudent);
    }
 
    private void RequestEditGroup(CreateOrEditGroupMessage? _)
    {
        if (!IsShown)
            return;

        NavigateToNextView(MenuViewEnum.EditGroup);
    }

    /// <summary>
    /// After a student or group is saved, the menu goes back past the choose/create screens to the
    /// selection screen (or Startup) the editor was reached from; without one in the history it
    /// returns to Startup.
    /// </summary>
    private void PostSaveUser()
    {
        // Startup counts as a selection view, so an editor opened from the Startup flow returns
        // there.
        MenuViewEnum[] selectionViews =
        [
            MenuViewEnum.Startup, MenuViewEnum.AssessmentMode, MenuViewEnum.AnalyzeMode, MenuViewEnum.SwingMode,
            MenuViewEnum.ImportMode
        ];
        // Checked first because NavigateToPreviousView with a filter that matches nothing would
        // pop the whole history without changing the view.
        if (!_navigationHistoryViews.Any(selectionViews.Contains))
        {
            NavigateToStartupView();
            return;
        }

        // Example: after opening NewStudent, the history holds Startup, AnalyzeMode and
        // NewStudentOrGroup on top. NewStudentOrGroup is popped and skipped, AnalyzeMode matches
        // and becomes active, and Startup stays in the history.
        NavigateToPreviousView(selectionViews);
    }

    /// <summary>
    /// The list is reloaded before stepping back one entry, normally to SelectTestSet, where the
    /// editor was opened.
    /// </summary>
    private void PostSaveTestSet()
    {
        SelectTestSet.LoadTestSets();
        NavigateToPreviousView();
    }

    /// <summary>
    /// The editor is switched into new or edit mode before it becomes active, so it has its state
    /// when shown.
    /// </summary>
    private void RequestNewTestSet()
    {
        CreateOrEditTestSet.StartNewMode();
        NavigateToNextView(MenuViewEnum.NewTestSet);
    }

    private void RequestEditTestSet(ITestSetVM testSetToEdit)
    {
        CreateOrEditTestSet.StartEditMode(testSetToEdit);
        NavigateToNextView(MenuViewEnum.EditTestSet);
    }

    /// <summary>
    /// File choice happens outside this class through the messenger; ValidateImportRecordings
    /// receives the chosen paths through AfterSelectFiles.
    /// </summary>
    private void StartImportRecordings()
    {
        SelectRecordingsToImportMessage selectRecordingsToImportMessage = new()
        {
            Title = "Import recordings",
            AllowMultiple = true,
            AfterSelectFiles = ValidateImportRecordings
        };

        Messenger.Default.Send(selectRecordingsToImportMessage);
    }

    private void OpenPrivacyDialog()
    {
        Messenger.Default.Send(new PrivacyDialogMessage());
    }

    /// <summary>
    /// Stores the selection for ProcessImportRecordings. The extension test is exact and
    /// case-sensitive: ["a.take", "b.mp4"] or ["A.TAKE"] goes to ImportMode so a user can be
    /// picked. Lists of only .take files, and an empty array, go straight to
    /// SaveAndOpenImportRecordings with whatever selection is current. ChangeView is used, so no
    /// history entry is pushed.
    /// </summary>
    private void ValidateImportRecordings(string[] files)
    {
        _filesToImport = files;

        if (_filesToImport.Select(fileName => new FileInfo(fileName))
                          .Any(info => info.Extension != ".take"))
        {
            ChangeView(MenuViewEnum.ImportMode);

            return;
        }

        SaveAndOpenImportRecordings();
    }

    /// <summary>
    /// The student may be null, for a group or for no selection. The worker takes the active
    /// instructor, the current sport and the stored files as they are at this call.
    /// </summary>
    private void ProcessImportRecordings(Student? student, Action<Take, Ratio> postProcessAction)
    {
        DatabaseImportWorker databaseTakeWorker = new DatabaseImportWorker(_persistenceModel,
                                                                            _unitOfWork,
                                                                            _activeStudentService.ActiveInstructorId,
                                                                            student,
                                                                            _sportActivityModel.Sport.Value,
                                                                            _filesToImport);

        // Invoke the post-process action after each file is completed
        databaseTakeWorker.ItemComplete += (_, _, take, progress) => { postProcessAction(take, progress); };

        // Move the actual processing to another VM that can actually display the progress
        Messenger.Default.Send(new ProcessImportRecordingsMessage(databaseTakeWorker));
    }

    /// <summary>
    /// Only a selected student resolves to a Student entity; a group or an empty selection imports
    /// with a null student.
    /// </summary>
    private void SaveImportRecordings()
    {
        Student? student = null;

        IStudentOrGroupVM selectedItem = SelectUserOrGroup.SelectedItem;
        if (selectedItem != null && selectedItem.IsStudent && selectedItem.StudentID != null)
        {
            student = _unitOfWork.DoReadOnly(ctx => ctx.GetStudent(SelectUserOrGroup.SelectedItem.StudentID.Value));
        }

        // Returns to Startup, clearing the history, from each per-file completion callback.
        ProcessImportRecordings(student, (_, _) => NavigateToStartupView());
    }

    private void SaveAndOpenImportRecordings()
    {
        Student? student = null;

        IStudentOrGroupVM selectedItem = SelectUserOrGroup.SelectedItem;
        if (selectedItem != null && selectedItem.IsStudent && selectedItem.StudentID != null)
        {
            student = _unitOfWork.DoReadOnly(ctx => ctx.GetStudent(SelectUserOrGroup.SelectedItem.StudentID.Value));
        }

        // Each completed file's take is added to the stack model before any check, so every
        // imported take is stacked, even when no review follows.
        ProcessImportRecordings(student, (take, progress) =>
                                         {
                                             _stackModel.Add(take.Id);

                                             // Ratio.Percent is compared exactly to 100, so only a
                                             // callback reporting full progress goes on to select
                                             // a student and open the review.
                                             if (!progress.Percent.Equals(100d)) { return; }

                                             // Do not change view if a tem take
                                             if (take.Type == TakeTypeEnum.TemTempTake)
                                             {
                                                 return;
                                             }

                                             // Selects the student who owns the imported take's
                                             // session, so StartSession has a selected item.
                                             SelectUserOrGroup.SelectedItem = SelectUserOrGroup.GetStudentVm(take.Session.Student!.Id);

                                             // ChangeView rather than NavigateToNextView, so
                                             // nothing is pushed. StartSession then picks
                                             // assessment or analysis from whatever history
                                             // earlier navigation left.
                                             ChangeView(MenuViewEnum.ReviewTakeChapters);
                                         });
    }

    /// <summary>
    /// Choosing the view that is already active, other than Startup, toggles back to Startup. For
    /// example, Settings while in Settings yields Startup, while Startup chosen again stays
    /// Startup. The history is not touched here.
    /// </summary>
    private void ChangeView(MenuViewEnum newView)
    {
        _activeView.OnNext(newView == _activeView.Value && newView != MenuViewEnum.Startup
            ? MenuViewEnum.Startup
            : newView);
    }

    /// <summary>
    /// The one place the history is cleared, which resets the session type decision for the next
    /// flow.
    /// </summary>
    public void NavigateToStartupView()
    {
        _navigationHistoryViews.Clear();

        ChangeView(MenuViewEnum.Startup);
    }

    /// <summary>
    /// A null id keeps the current selection; the view change is not recorded in the history.
    /// </summary>
    public void SelectUserAndChangeView(int? studentId, MenuViewEnum newView)
    {
        if (studentId != null)
        {
            SelectUserOrGroup.SelectedItem = SelectUserOrGroup.GetStudentVm(studentId.Value);
        }

        ChangeView(newView);
    }

    /// <summary>
    /// One handler serves Startup, AssessmentMode and SelectTestSet, so the next step depends on
    /// the current view. Startup goes to AssessmentMode, or straight to SelectTestSet when user
    /// selection is skipped. AssessmentMode goes to SelectTestSet, and SelectTestSet goes to
    /// ReviewTakeChapters, which starts the session; any other view falls back to AssessmentMode.
    /// </summary>
    private void NextAssessmentFlowRequestedView()
    {
        // Continuing from SelectTestSet with no test set shows an info dialog and leaves the view
        // and history unchanged.
        if (_activeView.Value == MenuViewEnum.SelectTestSet && SelectTestSet.SelectedTestSet == null)
        {
            Log.VM.Warn("Assessment flow asked to continue with no test set selected");
            _messageDialogService.ShowInfoDialog(Loc.Service.GetString("Dialog.Assessment.NoTestSet.Header"),
                                                 Loc.Service.GetString("Dialog.Assessment.NoTestSet.Content"));
            return;
        }

        MenuViewEnum nextView = _activeView.Value switch
                                {
                                    MenuViewEnum.Startup        => SkipUserSelection() ? MenuViewEnum.SelectTestSet : MenuViewEnum.AssessmentMode,
                                    MenuViewEnum.AssessmentMode => MenuViewEnum.SelectTestSet,
                                    MenuViewEnum.SelectTestSet  => MenuViewEnum.ReviewTakeChapters,
                                    _                           => MenuViewEnum.AssessmentMode,
                                };
        NavigateToNextView(nextView);
    }

    /// <summary>
    /// Activity ends at ReviewTakeChapters just as AnalyzeMode does; views not listed fall back to
    /// AnalyzeMode.
    /// </summary>
    private void NextMotionAnalyzeFlowRequestedView()
    {
        MenuViewEnum nextView = _activeView.Value switch
                                {
                                    MenuViewEnum.Startup     => SkipUserSelection() ? MenuViewEnum.ReviewTakeChapters : MenuViewEnum.AnalyzeMode,
                                    MenuViewEnum.AnalyzeMode => MenuViewEnum.ReviewTakeChapters,
                                    MenuViewEnum.Activity    => MenuViewEnum.ReviewTakeChapters,
                                    _                        => MenuViewEnum.AnalyzeMode
                                };
        NavigateToNextView(nextView);
    }

    private void NextSwingFlowRequestedView()
    {
        // Skipping user selection from Startup jumps straight to the session trigger with the
        // selection already made.
        MenuViewEnum nextView = _activeView.Value switch
                                {
                                    MenuViewEnum.Startup   => SkipUserSelection() ? MenuViewEnum.ReviewTakeChapters : MenuViewEnum.SwingMode,
                                    MenuViewEnum.SwingMode => MenuViewEnum.ReviewTakeChapters,
                                    _                      => MenuViewEnum.SwingMode
                                };
        NavigateToNextView(nextView);
    }

    private void NextImportFlowRequestedView()
    {
        // ImportMode continues to the session trigger; any other view enters ImportMode.
        MenuViewEnum nextView = _activeView.Value switch
                                {
                                    MenuViewEnum.ImportMode => MenuViewEnum.ReviewTakeChapters,
                                    _ => MenuViewEnum.ImportMode
                                };
        NavigateToNextView(nextView);
    }

    private bool SkipUserSelection()
    {
        // Skipping needs both an existing selection and the license flag; with nothing selected,
        // the selection screen is shown.
        return SelectUserOrGroup.SelectedItem != null && _productModel.Features.Licenses.SkipUserSelection.Value;
    }

    /// <summary>
    /// Pushes the current view before changing it, so Back, PostSaveUser and StartSession see where
    /// the flow came from. If newView equals the current non-Startup view, ChangeView's toggle
    /// moves to Startup while the pushed entry remains.
    /// </summary>
    private void NavigateToNextView(MenuViewEnum newView)
    {
        _navigationHistoryViews.Push(_activeView.Value);

        ChangeView(newView);

        // Reaching the session trigger also clears the user search text.
        if (newView == MenuViewEnum.ReviewTakeChapters)
        {
            ClearSearchText();
        }
    }

    /// <summary>
    /// With an empty history it goes to Startup. Otherwise it pops entries until one is in
    /// backToPossibleViews, or takes the top entry when no filter is given, and popped non-matching
    /// views are discarded. If none match, the history ends empty and the view does not change.
    /// </summary>
    private void NavigateToPreviousView(MenuViewEnum[]? backToPossibleViews = null)
    {
        if (_navigationHistoryViews.Count == 0)
        {
            NavigateToStartupView();
        }

        while (_navigationHistoryViews.Count > 0)
        {
            MenuViewEnum previousView = _navigationHistoryViews.Pop();

            if (backToPossibleViews == null || backToPossibleViews.Any(v => v == previousView))
            {
                ChangeView(previousView);
                return;
            }
        }
    }

    private void ClearSearchText()
    {
        // WorkSessionEndedEvent is subscribed in the constructor before SelectUserOrGroup is
        // assigned, so this check covers an event raised in between.
        if (SelectUserOrGroup != null)
        {
            SelectUserOrGroup.SearchText = "";
        }
    }


    #region Properties

    /// <summary>
    /// Backing helpers for the read-only reactive properties; each is created once in the
    /// constructor and disposed in Dispose.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _titleProp;

    private readonly ObservableAsPropertyHelper<bool> _showBackButtonProp;

    private readonly ObservableAsPropertyHelper<bool> _showCloseButtonProp;
    private readonly ObservableAsPropertyHelper<bool> _showExitButtonProp;

    private readonly ObservableAsPropertyHelper<object> _activeViewProp;

    /// <summary>
    /// Lazily created command instances; each stays null until its property is first read.
    /// </summary>
    private ICommand? _exitCommand;

    private ICommand? _settingsCommand;

    private ICommand? _privacyCommand;

    private ICommand? _helpCommand;

    private ICommand? _importCommand;

    private ICommand? _backViewCommand;

    private readonly IUnitOfWork _unitOfWork;

    private readonly ILicensedProductModel _productModel;
    private readonly IApplicationModel _applicationModel;

    private readonly PersistenceModel _persistenceModel;

    private readonly IStackModel _stackModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IFeatureFlagsModel _featureFlagsModel;

    /// <summary>
    /// The current view. It starts at Startup, replays its value to each new subscriber, and is
    /// read synchronously through Value by the navigation methods.
    /// </summary>
    private readonly BehaviorSubject<MenuViewEnum> _activeView = new(MenuViewEnum.Startup);
    /// <summary>
    /// Views left by forward navigation, most recent on top. Back, PostSaveUser and StartSession
    /// read it, and only NavigateToStartupView clears it.
    /// </summary>
    private readonly Stack<MenuViewEnum> _navigationHistoryViews = new();

    /// <summary>
    /// Gathers the constructor's subscriptions so Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    /// <summary>
    /// Starts true, so navigation requests are honoured before any owner sets the flag.
    /// </summary>
    private bool _isShown = true;

    /// <summary>
    /// Set by ValidateImportRecordings and read when the import worker is built; null before the
    /// first file choice.
    /// </summary>
    private string[]? _filesToImport;

    private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
    private readonly IWorkModel _workModel;
    private readonly IMessageDialogService _messageDialogService;

    #endregion

    #region Disposable

    /// <summary>
    /// Detaches from the work model first, so a later WorkSessionEndedEvent cannot reach this
    /// instance. It then disposes the view subject, the property helpers and the subscription
    /// group.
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

    #endregion
}
