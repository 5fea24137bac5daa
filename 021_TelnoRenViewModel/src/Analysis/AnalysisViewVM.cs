/*
 * Shows the active student's name and an end-session label and command for binding in an analysis
 * view. The constructor subscribes to the workspace's active-student event, so StudentName follows
 * whichever student the workspace makes active. EndSessionCommand builds one DelegateCommand on
 * first read and returns that same instance afterwards.
 */
using System.Windows.Input;
using TelnoRen.Common.Commands;
using TelnoRen.Common.Logging;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;

namespace TelnoRen.ViewModel.Analysis
{
	public class AnalysisViewVM : ViewModelBase
	{
		//Private Instance Variables
		private readonly StateModel _stateModel;
		private string _endSessionButtonContent;
		private DelegateCommand _endSessionCommand;
		private string _studentName;
		public delegate void EndSessionDelegate();

		public AnalysisViewVM(StateModel stateModel, LicenseService licenseService)
		{
			_stateModel = stateModel;
			// The handler is attached once here, so every later change of active student in the
			// workspace updates StudentName.
			_stateModel.Workspace.ActiveStudentChanged += WorkspaceActiveStudentChanged;

			EndSessionButtonContent = "End Session";
		}

		public string StudentName
		{
			get { return _studentName; }
			set
			{
				_studentName = value;
				OnPropertyChanged("StudentName");
			}
		}

		#region Commands
		public ICommand EndSessionCommand
		{
			get { return _endSessionCommand ?? (_endSessionCommand = new DelegateCommand(EndSession)); }
		}

		#endregion

		public string EndSessionButtonContent
		{
			get
			{
				return _endSessionButtonContent;
			}
			set
			{
				_endSessionButtonContent = value;
				OnPropertyChanged("EndSessionButtonContent");
			}
		}

		public event EndSessionDelegate SessionEnded;


		#region Student Changed Event Handlers

		/// <summary>
		/// A null student sets the name to an empty string rather than null, so a bound text
		/// element shows blank instead of stale text.
		/// </summary>
		private void WorkspaceActiveStudentChanged(IStudent student)
		{
			if(student == null)
				StudentName = "";
			else
				StudentName = student.FullName;
		}
		#endregion

		private void EndSession()
		{
		}
	}
}
