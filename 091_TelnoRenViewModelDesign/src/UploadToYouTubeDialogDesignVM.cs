using System;
using System.IO;
using System.Windows.Input;
using TelnoRen.Utilities.YouTube;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// UploadToYouTubeDialogDesignVM
    /// </summary>
    public class UploadToYouTubeDialogDesignVM : MelraLin.WpfFramework.VM.ViewModelDialogBase, IUploadToYouTubeDialogVM
    {
        #region IPoperty implementations

        /// <summary>
        /// Gets or sets the name of the lesson.
        /// </summary>
        /// <value>
        /// The name of the lesson.
        /// </value>
        public string LessonName { get; set; }

        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        /// <value>
        /// The recipient.
        /// </value>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IUploadToYouTubeDialogVM" /> is public.
        /// </summary>
        /// <value><c>true</c> if is public; otherwise, <c>false</c>.</value>
        public bool IsPublic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IUploadToYouTubeDialogVM" /> is private.
        /// </summary>
        /// <value><c>true</c> if is private; otherwise, <c>false</c>.</value>
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IUploadToYouTubeDialogVM" /> is unlisted.
        /// </summary>
        /// <value><c>true</c> if is unlisted; otherwise, <c>false</c>.</value>
        public bool IsUnlisted { get; set; }

        /// <summary>
        /// Gets the upload command.
        /// </summary>
        /// <value>The upload command.</value>
        public ICommand UploadCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether is uploadin.
        /// </summary>
        /// <value>
        /// <c>true</c> if is uploading; otherwise, <c>false</c>.
        /// </value>
        public bool IsUploading { get; private set; }

        /// <summary>
        /// Occurs when [upload started].
        /// </summary>
        public event Action UploadStarted;

        #endregion // IPoperty implementations

        // IUploadToYouTubeDialogVM

        /// <summary>
        /// Gets or sets the media path.
        /// </summary>
        /// <value>
        /// The media path.
        /// </value>
        public FileInfo MediaPath { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IUploadToYouTubeDialogVM" /> is valid.
        /// </summary>
        /// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the video privacy.
        /// </summary>
        /// <value>The video privacy.</value>
        public YouTubeVideoPrivacy VideoPrivacy { get; private set; }

        /// <summary>
        /// Gets or sets the name of the student, "Student XXX" format.
        /// </summary>
        /// <value>The name of the student.</value>
        public string StudentName { get; set; }

        /// <summary>
        /// Gets a value indicating whether we can upload.
        /// </summary>
        /// <value><c>true</c> if this instance can upload; otherwise, <c>false</c>.</value>
        public bool CanUpload { get; }
        
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadToYouTubeDialogDesignVM" /> class.
        /// </summary>
        public UploadToYouTubeDialogDesignVM()
        {
            // Fixed sample values; only the Public privacy flag is set, and UploadCommand stays
            // null.
            LessonName = @"TelnoRen lesson";
            Recipient = @"testuser@test.example";
            IsPublic = true;
            Description = @"A new lesson from Northfield Golf Centre";
            StudentName = @"Test example";
            // Set once here; the property has no setter, so it stays true.
            CanUpload = true;
        }

        #endregion Constructors
    }
}
