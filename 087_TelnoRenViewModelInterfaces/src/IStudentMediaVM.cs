/*
 * Defines an export list of takes that also accepts drag and drop through IDropTarget and
 * IDropTargetEx. Callers add, remove or clear takes, open an export session for a chosen path,
 * which returns a please-wait view model, and then export. MakeButtonEnabled and MakeCommand drive
 * the export button, and StartExporting is an Action event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IStudentMediaVM: IDropTarget, IDropTargetEx
    {
        bool ExportAsMail { get; set; }
        /// <summary>
        /// Read-only through this interface, so changes to the list go through AddTake,
        /// RemoveFromExportList and ClearExportList.
        /// </summary>
        ReadOnlyObservableCollection<IExportTakeVM> TakesToExport { get; }
        bool ExportAsSwing { get; }
        bool ExportAsVideo { get; }

        //Button that starts an Export
        bool MakeButtonEnabled { get; }
        ICommand MakeCommand { get; }
        event Action StartExporting;

        bool ShowDropZoneIndication { get; set; }
        bool IsListEmpty { get; set; }

        IProcessingPleaseWaitVM StartNewExportSession(string selectedPath);
        /// <summary>
        /// When no position is given, index defaults to -1.
        /// </summary>
        void AddTake(ITakeVM takeVm, int index = -1);
        void Export();
        void ExportToExternalMedia();
        void ClearExportList();
        void RemoveFromExportList(IExportTakeVM exportTakeVM);
    }
}
