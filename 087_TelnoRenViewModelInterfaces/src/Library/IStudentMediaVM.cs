/*
 * Export list for recordings that also acts as a drag-and-drop target. Takes are added with
 * AddTake and removed or cleared through methods and a command, and Export starts the export. User
 * and recording counts, one-or-more text, and the list-empty and drop-zone flags feed the view.
 */
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Library;

public interface IStudentMediaVM : IDropTarget, IDropTargetEx
{
    bool MakeButtonEnabled { get; }

    void AddTake(ITakeVM takeVm);
    void Export();

    bool ShowDropZoneIndication { get; set; }

    bool IsListEmpty { get; set; }

    ICommand MakeCommand { get; }
    ICommand ClearListOfRecordingsCommand { get; }

    ReadOnlyObservableCollection<IExportTakeVM> TakesToExport { get; }

    void ClearExportList();

    void RemoveFromExportList(IExportTakeItemVM takeToRemove);

    int NumberOfUsers { get; }

    int NumberOfRecordings { get; }

    string OneOrMoreUsers { get; }
    string OneOrMoreRecordings { get; }
}
