/*
 * Upload dialog with a title, a comment, an upload command and a CanUpload flag. It keeps a
 * settable list of user profiles to share with, changed by add and remove commands, and a selected
 * profile whose removal EnableRemoveSelectedShareUserProfile allows. ShowAddShareUserProfileDialog
 * passes an ISearchForOnlineUserProfileVM to its listeners.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface IUploadToObvaNexDialogVM
{
    string Comment { get; set; }

    string Title { get; set; }

    ICommand UploadToOnlineCommand { get; }

    bool CanUpload { get; }

    ObservableCollection<IObvaNexUserProfileVM> ShareTo { get; set; }

    ICommand AddShareUserProfileCommand { get; }

    ICommand RemoveSelectedShareUserProfileCommand { get; }

    IObvaNexUserProfileVM SelectedShareOnlineUserProfile { get; set; }

    bool EnableRemoveSelectedShareUserProfile { get; }

    event Action<ISearchForOnlineUserProfileVM> ShowAddShareUserProfileDialog;
}
