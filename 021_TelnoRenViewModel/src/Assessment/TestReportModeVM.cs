/*
 * Runs the test-report screen: it exposes the injected tool, menu, hotkey, task, login,
 * takes-stack and activity view models, and opens a take whenever one is selected in the takes
 * stack. When the work session ends, it asks to leave the screen. Dispose detaches the session
 * handler and disposes the hotkey, the home menu and the selection subscription.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.Utilities;
using System;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Assessment
{

    public class TestReportModeVM : global::ReactiveUI.ReactiveObject, ITestReportModeVM, IDisposable
    {
        private readonly IWorkModel _workModel;
        /// <summary>
        /// Holds the selection subscription; disposing it stops takes from being opened.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();

        public TestReportModeVM(IToolsVM toolsVM,
                              IHomeMenuVM homeMenuVM,
                              IHotKeyVM hotKeyVM,
                              ITasksProgressVM tasksVM,
                              IWorkModel workModel,
                              ObvaNexCurrentLoginVM obvaNexCurrentLoginVM,
                              ITestReportModeModel reportModeModel,
                              ITakesStackVM takesStackVM,
                              IActivityInfoVM activityInfoVM)
        {
            _workModel = workModel;
            HomeMenu = homeMenuVM;
            HotKey = hotKeyVM;
            Tasks = tasksVM;
            ObvaNexLogin = obvaNexCurrentLoginVM;
            Tools = toolsVM;
            TakesStackVM = takesStackVM;
            ActivityInfoVM = activityInfoVM;
            _workModel.WorkSessionEnding += HandleWorkspaceWorkSessionEnding;

            // When a take is selected in the TakesStack, open it
            TakesStackVM.WhenAnyValue(s => s.SelectedItem)
                .WhereNotNull()
                .Subscribe(s => reportModeModel.OpenTake(s.Take))
                .AddTo(_cds);
        }
    

        public IToolsVM Tools { get; }

        public IHotKeyVM HotKey { get; }

        public IHomeMenuVM HomeMenu { get; }

        public ITasksProgressVM Tasks { get; }

        public IObvaNexCurrentLoginVM ObvaNexLogin { get; }

        public ITakesStackVM TakesStackVM { get; set; }

        public IActivityInfoVM ActivityInfoVM { get; }


        private void HandleWorkspaceWorkSessionEnding()
        {
            // With no subscribers this does nothing.
            ExitTestReportModeRequested?.Invoke();
        }

        public event Action? ExitTestReportModeRequested;



        private bool _isDisposed;

        /// <summary>
        /// Dispose VM
        /// </summary>
        public void Dispose()
        {
            // exit if already disposed.
            if (this._isDisposed)
            {
                return;
            }
            // The flag is set in finally, so a failure while disposing still marks the object
            // disposed and later calls return at once. Tools, Tasks, ObvaNexLogin, TakesStackVM
            // and ActivityInfoVM are left undisposed.
            try
            {
                _workModel.WorkSessionEnding -= HandleWorkspaceWorkSessionEnding;

                HotKey.Dispose();
                HomeMenu.Dispose();
                _cds.Dispose();
            }
            finally
            {
                this._isDisposed = true;
            }
        }

    }
}
