using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// UploadToObvaNexDialogDesignVM
    /// </summary>
    public class UploadToObvaNexDialogDesignVM  : ViewModelDialogBase, IUploadToObvaNexDialogVM
    {
        /// <summary>
        /// Created lazily on first read and cached, so bindings always get the same command
        /// instance.
        /// </summary>
        private ICommand _cancelUploadCommand;

        #region IPoperty implementations

        /// <summary>
        /// Gets the cancel upload command.
        /// </summary>
        /// <value>The cancel upload command.</value>
        public ICommand CancelUploadCommand => _cancelUploadCommand ??
                                               (_cancelUploadCommand =
                                                       ReactiveCommand.Create(CancelUpload));

        /// <summary>
        /// Gets or sets the share to.
        /// </summary>
        /// <value>The share to.</value>
        public ObservableCollection<IObvaNexUserProfileVM> ShareTo { get; set; }

        /// <summary>
        /// Gets or sets the add share user profile command.
        /// </summary>
        /// <value>The add share user profile command.</value>
        public ICommand AddShareUserProfileCommand { get; private set; }

        /// <summary>
        /// Gets or sets the remove selected share user profile command.
        /// </summary>
        /// <value>The remove selected share user profile command.</value>
        public ICommand RemoveSelectedShareUserProfileCommand { get; private set; }

        /// <summary>
        /// Gets or sets the selected share online user profile.
        /// </summary>
        /// <value>The selected share online user profile.</value>
        public IObvaNexUserProfileVM SelectedShareOnlineUserProfile { get; set; }

        /// <summary>
        /// Gets or sets the enable remove selected share user profile.
        /// </summary>
        /// <value>The enable remove selected share user profile.</value>
        public bool EnableRemoveSelectedShareUserProfile { get; private set; }

        /// <summary>
        /// Shows the add share user profile dialog.
        /// </summary>
        public event Action<ISearchForOnlineUserProfileVM> ShowAddShareUserProfileDialog;

        #endregion // IPoperty implementations

        // IUploadToObvaNexDialogVM

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets the upload command.
        /// </summary>
        /// <value>The upload command.</value>
        public ICommand UploadToOnlineCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IUploadToObvaNexDialogVM" /> is upload.
        /// </summary>
        /// <value><c>true</c> if upload; otherwise, <c>false</c>.</value>
        public bool CanUpload { get; private set; }


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UploadToObvaNexDialogDesignVM" /> class.
        /// </summary>
        public UploadToObvaNexDialogDesignVM()
        {
            // The long multi-line comment exercises wrapping and scrolling of the comment box.
            Title = "test title";
            Comment = "test comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\ntest comment\ntest\n";
            ShareTo = new ObservableCollection<IObvaNexUserProfileVM>();
            // Five sample recipients numbered from 1, such as "First1 Last1" through "First5
            // Last5", all with the same thumbnail.
            for (var i = 0; i < 5; i++)
            {
                // The initializer runs after the constructor, so these names replace the defaults
                // "First" and "Last".
                ShareTo.Add(new ObvaNexUserProfileDesignVM
                {
                    FirstName = @"First" + (i + 1).ToString(),
                    LastName = @"Last" + (i + 1).ToString(),
                    ThumbnailUrl = @"http://4.vgc.no/drfront/images/2013/10/02/c=392,201,666,343;w=338;h=174;111313.jpg"
                });
            }
        }

        #endregion Constructors

        private void CancelUpload()
        {
        }
    }
}
