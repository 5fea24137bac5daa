/*
 * Lists test sets as a read-only observable list, holds the selected one and has a LoadTestSets
 * call. The new and edit commands sit beside NewTestSetRequested and EditTestSetRequested, and the
 * edit event carries the set to edit. NextViewCommand sits beside NextViewRequested.
 */
using System.Collections.ObjectModel;

using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ISelectTestSetVM
{
 ReadOnlyObservableCollection<ITestSetVM> TestSets { get; }

 ITestSetVM SelectedTestSet { get; set; }

 event Action NewTestSetRequested;

 ICommand NewTestSetCommand { get; }

 event Action<ITestSetVM> EditTestSetRequested;
 ICommand EditTestSetCommand { get; }

 ICommand DeleteTestSetCommand { get; }

 event Action NextViewRequested;

 ICommand NextViewCommand { get; }

 void LoadTestSets();
}
