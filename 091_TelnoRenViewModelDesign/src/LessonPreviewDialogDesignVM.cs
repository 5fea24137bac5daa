/*
 * Lesson-preview dialog view model for the designer. It only satisfies ILessonPreviewDialogVM: its
 * commands stay at their defaults and Dispose does nothing. It inherits its dialog behaviour from
 * ViewModelDialogBase.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public class LessonPreviewDialogDesignVM : ViewModelDialogBase, ILessonPreviewDialogVM
{
    public void Dispose()
    {
    }

    public event Action? PausePlayback;
    public event Action? StartPlayback;
    public event Action<IObvaNexLoginDialogVM>? ShowOnlineLoginDialog;
    /// <summary>
    /// The only settable state, so a designer can point the preview at a media file.
    /// </summary>
    public string MediaPath { get; set; }
    public event Action? CloseMediaFile;
    public event Action<IGoogleSettingsVM> ShowYouTubeLoginDialog;
    public ICommand ShowEmailDialogCommand { get; private set; }
    public ICommand ShowOnlineUploadCommand { get; private set; }
    public ICommand SaveCommand { get; private set; }
    public ICommand DiscardCommand { get; private set; }
    public ICommand ShowYoutubeDialogCommand { get; private set; }
    public event Action<IQuickEmailVM> ShowEmailDialog;
    public event Action<IUploadToYouTubeDialogVM> ShowYoutubeDialog;
    /// <summary>
    /// A plain flag with no notification; setting it does not update bound views.
    /// </summary>
    public bool IsUploadToYouTubeStarted { get; set; }
    public event Action<IUploadToObvaNexDialogVM> ShowOnlineUploadDialog;
}
