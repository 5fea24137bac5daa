/*
 * Declares one lesson entry. The int LessonID, creation date and video file name are read-only;
 * the title, comment, favorite flag, thumbnail file name and OnlineID are settable, and a delete
 * command is included.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILessonVM
    {
        int LessonID { get; }

        string Title { get; set; }

        DateTime CreationDate { get; }

        string Comment { get; set; }

        bool Favorite { get; set; }

        string VideoFilename { get; }

        ICommand DeleteLessonCommand { get; }

        string ThumbnailFilename { get; set; }

        int OnlineID { get; set; }
    }
}
