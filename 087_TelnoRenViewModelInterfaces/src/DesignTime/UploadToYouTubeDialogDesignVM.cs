/*
 * Design-time YouTube upload dialog filled with sample lesson, recipient, description and student
 * text. The dialog is marked valid and ready to upload. Of the three visibility flags only
 * IsPublic is set, so a group of options bound to them shows public as selected. The upload
 * command is null, IsUploading stays false and UploadStarted is never raised.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class UploadToYouTubeDialogDesignVM : IUploadToYouTubeDialogVM
    {
        public UploadToYouTubeDialogDesignVM()
        {
            LessonName = "TelnoRen lesson";
            Recipient = "testuser@mail.example";
            IsPublic = true;
            IsValid = true;
            Description = "A new lesson from Example Golf Center";
            StudentName = "Test example";
            CanUpload = true;
        }

        public string LessonName { get; set; }

        public string Recipient { get; set; }

        public bool IsPublic { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsUnlisted { get; set; }

        public ICommand UploadCommand { get; private set; }

        public bool IsUploading { get; private set; }

        public string MediaPath { get; set; }

        public bool IsValid { get; private set; }

        public string Description { get; set; }

        public YouTubeVideoType VideoType { get; private set; }

        public string StudentName { get; set; }

        public event Action UploadStarted;

        public bool CanUpload { get; private set; }
    }
}
