/*
 * Gives the analysis session view design-time data, setting only the active golfer text and the
 * group-session flag. Students, clubs, the sorted view and all commands stay null, so bindings to
 * them receive null. RequestSwingExplorerDialog is never raised here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
	public class AnalysisSessionDesignVM : IAnalysisSessionVM
	{
		public AnalysisSessionDesignVM()
		{
			ActiveGolfer = "Test Data";
			IsGroupSession = true;
		}
		public event Action RequestSwingExplorerDialog;
		public bool IsGroupSession { get; set; }
		public string SearchText { get; set; }
		public ICollectionView SortedStudents { get; private set; }
		public ObservableCollection<IStudentVM> Students { get; set; }
		public string ActiveGolfer { get; set; }
		public ICommand GolferCommand { get; private set; }
		public ICommand KeyDownCommand { get; private set; }
		public bool IsPopupOpen { get; set; }
		public IStudentVM SelectedGolfer { get; set; }
		public ObservableCollection<ITreeViewItemVM> Clubs { get; set; }
		public ICommand OpenSwingExplorerCommmand { get; private set; }
		public  bool GolferMenuChecked { get; set; }
	}
}
