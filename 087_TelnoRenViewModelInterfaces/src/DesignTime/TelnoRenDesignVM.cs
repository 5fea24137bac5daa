/*
 * Design-time root view model that hands a designer a tree of design-time child models. The
 * constructor creates the about, menu, analysis, library, mail, student screen and select-student
 * models. Dialogs, Windows, Tasks and SetupWizard remain null, and ActiveScreenState keeps its
 * default enum value. None of the events are raised, so views bound to those parts show nothing.
 */
using System;
using TelnoRen.ViewModel.Interfaces.SetupWizard;
namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class TelnoRenDesignVM : ITelnoRenVM, IDisposable
    {
        #region Properties

        public IDialogsVM Dialogs { get; private set; }

        public IWindowsVM Windows { get; private set; }

        public IAboutVM About { get; private set; }

        public IMenuVM Menu { get; private set; }

        public IAnalysisVM Analysis { get; private set; }

        public ILibraryVM Library { get; private set; }

        public IMailService MailService { get; private set; }

        public TelnoRenProgramStateEnum ActiveScreenState { get; private set; }

        public ITasksProgressVM Tasks { get; private set; }

        public IStudentScreenVM StudentScreen { get; private set; }

        public ISelectStudentVM SelectStudent { get; set; }

        public ISetupWizardVM SetupWizard { get; set; }
        #endregion
        #region Events

        public event EventHandler<RequestCloseMainWindowEventArgs> RequestCloseMainWindow;
        public event Action<TelnoRenProgramStateEnum> ActiveScreenStateChanged;
        public event Action<string> DataBaseError;

        #endregion
        #region Constructor
        public TelnoRenDesignVM()
        {
            About = new AboutDesignVM();
            Menu = new MenuDesignVM();
            Analysis = new AnalysisDesignVM();
            Library = new LibraryDesignVM();
            MailService = new MailServiceDesignVM();
            StudentScreen = new StudentScreenDesignVM();
            // SelectStudent is typed as ISelectStudentVM but holds the group variant of the design
            // model.
            SelectStudent = new SelectStudentGroupDesignVM();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Exit requests are ignored here.
        /// </summary>
        public void RequestExitApplication(object sender) { }
        #endregion

        /// <summary>
        /// Never set, so it stays false and the designer shows the layout that is not full screen.
        /// </summary>
        public bool UseFullScreen
        {
            get;
            private set;
        }

        public bool IsDialogVisible { get; set; }
        public void Dispose() { }
    }
}
