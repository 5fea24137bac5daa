using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;



namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	/// <summary>
	/// Design-time quick start panel; it is visible but the commands and events are never set or
	/// raised.
	/// </summary>
	public class QuickStartPanelDesignVM : IQuickStartPanelVM
	{

		#region ConstructorsAndCommands

		public QuickStartPanelDesignVM()
		{
			// Set here so the panel appears in the designer; the setter is private.
			IsVisible = true;
		}

        #endregion ConstructorsAndCommands

        #region Events

        /// <summary>
        /// Event is triggered when the SwingExplorer dialog should be shown. 
        /// </summary>
        public event Action ShowSwingExplorerDialog;

        /// <summary>
        /// Event is triggered when the filebrowser dialog should be shown
        /// </summary>
        public event Action ShowFileBrowserDialog;

        /// <summary>
        /// Event is triggered when the select student dialog should be shown
        /// </summary>
        public event Action ShowSelectStudentDialog;

        #endregion Events

        #region Properties

        public bool CanEnable { get; set; }

		public bool IsVisible { get; private set; }

        /// <summary>
        /// Backing property for the command triggering QuickStart button "Select..." for selecting assessments
        /// </summary>
        public ICommand OpenSwingExplorerCommmand { get; set; }

        /// <summary>
        /// Backing command for quickStart Playback tool.  Called when the Start Capture button is
        /// pressed.  This command starts the QuickStart Capture state.
        /// </summary>
        public ICommand StartCaptureCommand { get; set; }

        /// <summary>
        /// Import file command backing property and accessor
        /// </summary>
        public ICommand ImportFileCommand { get; private set; }

        #endregion Properties

        /// <summary>
        /// Returns null, so no import wait screen exists at design time.
        /// </summary>
        public IExportImportPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths, TelnoRen.Model.Interfaces.IStudent student)
        {
            return null;
        }

        /// <summary>
        /// Intentionally does nothing at design time.
        /// </summary>
        public void AddSwingToStack(TelnoRen.Model.Interfaces.ITake swing)
	    {
	    }
	}
}
