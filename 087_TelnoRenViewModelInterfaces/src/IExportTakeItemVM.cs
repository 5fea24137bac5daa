/*
 * Declares one take in an export list: an int TakeId, titles and a description, a thumbnail URI
 * string, a settable expanded flag, and a command to remove the take.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IExportTakeItemVM
    {
        string Description { get; }

        bool IsExpanded { get; set; }

        string ThumbnailURI { get; }

        string Title { get; }

        string TitleForExportList { get; }

        ICommand RemoveCommand { get; }

        int TakeId { get; }
    }
}
