/*
 * Editor for a test set, put into new mode by StartNewMode or into edit mode for a given
 * ITestSetVM by StartEditMode. Activities sit in two read-only lists, Selected and NotSelected.
 * SaveCommand works with the settable name, description and group. PosSaveTestSetRequested is the
 * event for listeners.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ICreateOrEditTestSetVM
{

 ReadOnlyObservableCollection<IActivitySelectableItem> Selected { get; }
 ReadOnlyObservableCollection<IActivitySelectableItem> NotSelected { get; }

 ICommand SaveCommand { get; }

 string Name { get; set; }
 string Description { get; set; }
 string Group { get; set; }

 void StartNewMode();

 void StartEditMode(ITestSetVM testSet);

 event Action PosSaveTestSetRequested;
}
