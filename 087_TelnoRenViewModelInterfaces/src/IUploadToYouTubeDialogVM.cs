/*
 * Video upload dialog with lesson, recipient and student names, three privacy flags beside a
 * read-only VideoPrivacy value, the media file, and UploadCommand with CanUpload. UploadStarted
 * tells listeners that an upload has begun.
 */
using System;
using System.IO;
using System.Windows.Input;

using TelnoRen.Utilities.YouTube;

namespace TelnoRen.ViewModel.Interfaces;

public interface IUploadToYouTubeDialogVM
{
    string LessonName { get; set; }

    string Recipient { get; set; }

    string StudentName { get; set; }

    bool IsPublic { get; set; }

    bool IsPrivate { get; set; }

    bool IsUnlisted { get; set; }

    ICommand UploadCommand { get; }

    bool IsUploading { get; } // disable dialog controls when this is true

    FileInfo MediaPath { get; set; }

    string Description { get; }

    YouTubeVideoPrivacy VideoPrivacy { get; }

    event Action UploadStarted;

    bool CanUpload { get; }
}
