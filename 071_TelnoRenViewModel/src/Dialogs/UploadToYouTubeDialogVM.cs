/*
 * Collects the settings for a YouTube upload of a media file: title, description, privacy and
 * email recipients. On command, it queues a YouTubeTask on the task model that records a share
 * analytics event when it completes. The privacy flags and Recipient together drive CanUpload, and
 * the string indexer gives the view a recipient validation message. The dialog closes after every
 * upload attempt, whether queuing succeeded or threw.
 */
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities.YouTube;
using MelraLin.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Reactive;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using ReactiveUI;

namespace TelnoRen.ViewModel.Dialogs;

public sealed class UploadToYouTubeDialogVM : ViewModelDialogBase, IUploadToYouTubeDialogVM, IDataErrorInfo
{
  private readonly TaskModel _tasksModel;
  private readonly ISettingsModel _settingsModel;

  private string _lessonName;
  private bool _isPublic;
  private string _recipient;
  private ReactiveCommand<Unit, Unit> _uploadCommand;
  private string _description;
  private bool _isPrivate;
  private string _studentName;
  private bool _canUpload;
  /// <summary>
  /// Starts true, so a fresh dialog resolves VideoPrivacy to Unlisted.
  /// </summary>
  private bool _isUnlisted = true;

  private readonly IEmailProviderFactory _emailProviderFactory;
  private readonly IShareCollectAnalytics _shareCollectAnalytics;

  public UploadToYouTubeDialogVM(
    IActiveStudentService activeStudentService,
    TaskModel tasksModel,
    ISettingsModel settingsModel,
    IEmailProviderFactory emailProviderFactory,
    IShareCollectAnalytics shareCollectAnalytics,
    string email
  )
  {
    // These two services are required; the other dependencies are stored without checks.
    ArgumentNullException.ThrowIfNull(activeStudentService);
    _tasksModel = tasksModel ?? throw new ArgumentNullException(nameof(tasksModel));
    _shareCollectAnalytics = shareCollectAnalytics;
    _settingsModel = settingsModel;
    _emailProviderFactory = emailProviderFactory;
    // With an active student, the default lesson title is a localized string built from the
    // product and student names; without one, it falls back to a fixed English title.
    if (activeStudentService.ActiveStudent is not null)
    {
      StudentName = activeStudentService.ActiveStudent.FullName;
      LessonName = Loc.Service.GetFormattedString("Dialog.YouTube.DefaultTitle", Installation.Info.ProductInformation.ProductName, StudentName);
    }
    else
    {
      LessonName = Installation.Info.ProductInformation.ProductName + " lesson";
    }

    Recipient = email;

    if (activeStudentService.ActiveStudent is not null)
    {
      StudentName = activeStudentService.ActiveStudent.FullName;
    }
  }

  public string LessonName
  {
    get => _lessonName;
    set => this.RaiseAndSetIfChanged(ref _lessonName, value);
  }

  public string Recipient
  {
    get => _recipient;
    set
    {
      this.RaiseAndSetIfChanged(ref _recipient, value);
      // A recipient is required unless the video is private, so e.g. clearing the field while not
      // private turns CanUpload off.
      CanUpload = _isPrivate || !string.IsNullOrEmpty(_recipient);
    }
  }

  public bool IsPublic
  {
    get => _isPublic;
    set
    {
      if (_isPublic == value)
      {
        return;
      }

      this.RaiseAndSetIfChanged(ref _isPublic, value);
    }
  }

  public bool IsUnlisted
  {
    get => _isUnlisted;
    set
    {
      if (_isUnlisted == value)
      {
        return;
      }

      this.RaiseAndSetIfChanged(ref _isUnlisted, value);
    }
  }

  public bool IsPrivate
  {
    get => _isPrivate;
    set
    {
      if (_isPrivate == value)
      {
        return;
      }

      this.RaiseAndSetIfChanged(ref _isPrivate, value);
      // recipient is required unless video is set to private
      CanUpload = _isPrivate || !string.IsNullOrEmpty(_recipient);
    }
  }

  public string Description
  {
    get => _description;
    set => this.RaiseAndSetIfChanged(ref _description, value);
  }

  public ICommand UploadCommand => _uploadCommand ??= ReactiveCommand.Create(Upload);

  public bool IsUploading { get; private set; }

  public FileInfo MediaPath { get; set; }

  public YouTubeVideoPrivacy VideoPrivacy
  {
    get
    {
      // Later checks win: Public beats Unlisted, which beats Private, and with no flag set the
      // result is Public; e.g. IsPrivate and IsUnlisted both true gives Unlisted.
      YouTubeVideoPrivacy privacy = YouTubeVideoPrivacy.Public;
      if (IsPrivate)
      {
        privacy = YouTubeVideoPrivacy.Private;
      }

      if (IsUnlisted)
      {
        privacy = YouTubeVideoPrivacy.Unlisted;
      }

      if (IsPublic)
      {
        privacy = YouTubeVideoPrivacy.Public;
      }

      return privacy;
    }
  }

  public string StudentName
  {
    get => _studentName;
    set => this.RaiseAndSetIfChanged(ref _studentName, value);
  }

  public event Action UploadStarted;

  public bool CanUpload
  {
    get => _canUpload;
    set => this.RaiseAndSetIfChanged(ref _canUpload, value);
  }

  private void Upload()
  {
    try
    {
      // Private uploads send no email; otherwise the field is split on commas and semicolons, so
      // "a,b;c" gives three recipients, with spaces kept as typed.
      var recipients = _isPrivate
        ? []
        : Recipient.Split([',', ';']);

      IsUploading = true;
      var threadId = new YouTubeTask(_emailProviderFactory, _settingsModel.General, MediaPath, _lessonName, _studentName, _description, recipients, VideoPrivacy);
      // Analytics are recorded only when the queued task reports completion, not at queuing time.
      threadId.TaskCompleted += (_, _) => _shareCollectAnalytics.CollectMethodAsync(ShareCollectMethodEnum.Youtube);
      _tasksModel.AddTask(threadId);
      UploadStarted?.Invoke();
    }
    catch (Exception e)
    {
      Log.General.Error(e);
    }

    RaiseCloseDialog();
  }

  /// <summary>
  /// Only Recipient is validated, and only for being empty; unlike CanUpload, this check does not
  /// look at IsPrivate.
  /// </summary>
  public string this[string columnName] =>
    columnName switch
    {
      "Recipient" when string.IsNullOrEmpty(Recipient) => Loc.Service.GetString("Validation.YouTube.RecipientRequired"),
      _ => string.Empty
    };

  /// <summary>
  /// No object-level error is reported; validation is per property only.
  /// </summary>
  public string Error => string.Empty;
}
