/*
 * Exposes the toolbars and panels for test report mode and links them to models: selecting a
 * non-null take in the takes stack opens it through the report mode model, and the end of a work
 * session raises ExitTestReportModeRequested. Dispose detaches from the work model and disposes
 * the hot-key and home menu view models and the selection subscription.
 */
using ReactiveUI;
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Assessment
{
    public class TestReportModeVM : ReactiveObject, ITestReportModeVM
    {
        /// <summary>
        /// Holds the take-selection subscription; clearing the selection sends nothing because null
        /// selections are filtered out before OpenTake.
        /// </summary>
        readonly DisposableGroup _cds = new DisposableGroup();
        private readonly IWorkModel _workModel;
        private bool _isDisposed;

        public TestReportModeVM(IToolsVM toolsVM, IHomeMenuVM homeMenuVM, IHotKeyVM hotKeyVM,
            ITasksProgressVM tasksVM, IWorkModel workModel, ObvaNexCurrentLoginVM obvaNexCurrentLoginVM,
            ITestReportModeModel  reportModeModel, ITakesStackVM takesStackVM, IActivityInfoVM activityInfoVM)
        {
            _workModel = workModel;
            HomeMenu = homeMenuVM;
            HotKey = hotKeyVM;
            Tasks = tasksVM;
            ObvaNexLogin = obvaNexCurrentLoginVM;
            Tools = toolsVM;
            TakesStackVM = takesStackVM;
            ActivityInfoVM = activityInfoVM;

            // Subscribe to model work-session ending
            _workModel.WorkSessionEnding += HandleWorkspaceWorkSessionEnding;

            // When a Take is selected in the middle stack, open it via the report mode model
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
        
        /// <summary>
        /// The selection subscription is bound to the instance given at construction, so assigning
        /// a new stack later does not move it.
        /// </summary>
        public ITakesStackVM TakesStackVM { get; set; }
        
        public IActivityInfoVM ActivityInfoVM { get; }

        private void HandleWorkspaceWorkSessionEnding()
        {
            // Does nothing when no listener is attached.
            ExitTestReportModeRequested?.Invoke();
        }

        public event Action ExitTestReportModeRequested;

        /// <summary>
        /// Of the injected view models only HotKey and HomeMenu are disposed here; if one throws,
        /// the later disposals are skipped, yet the flag still marks the object disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
                _workModel.WorkSessionEnding -= HandleWorkspaceWorkSessionEnding;
                HotKey.Dispose();
                HomeMenu.Dispose();
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
