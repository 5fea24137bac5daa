using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Online;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{
  /// <summary>
  /// Validation through IDataErrorInfo only reports on Title and Comment; upload is enabled by
  /// CanUpload, which checks Title alone.
  /// </summary>
  public abstract class BaseUploadToObvaNexDialogVM : ViewModelDialogBase, IUploadToObvaNexDialogVM, IDataErrorInfo
  {
    #region Constructors

    protected BaseUploadToObvaNexDialogVM(TelnoRenOnlineModel onlineModel)
    {
      _onlineModel = onlineModel;
    }

    #endregion // Constructors

    #region Event Handlers

    /// <summary>
    /// Initialised with an empty handler so raising it never needs a null check; if no view
    /// subscribes, the search dialog is never shown and nothing is added.
    /// </summary>
    public event Action<ISearchForOnlineUserProfileVM> ShowAddShareUserProfileDialog = vm => {}; 
    #endregion // Event Handlers

    #region Properties

    protected readonly TelnoRenOnlineModel _onlineModel;

    /// <summary>
    /// Errors are not shown for properties that do not have to be validated in this way, so the error handling is the same for all current properties
    /// </summary>
    public virtual string this[string columnName]
    {
      get
      {
        switch (columnName)
        {
          case "Title":
          {
            if (string.IsNullOrEmpty(Title))
            {
              return Loc.Service.GetString("Validation.Upload.TitleRequired");
            }
            break;
          }
          case "Comment":
          {
            if (string.IsNullOrEmpty(Comment))
            {
              return Loc.Service.GetString("Validation.Upload.CommentRequired");
            }
            break;
          }
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Object-level errors are never reported; only per-property messages are used.
    /// </summary>
    public string Error => String.Empty;

    /// <summary>
    /// Must be assigned before AddShareUserProfileCommand or RemoveSelectedShareUserProfileCommand
    /// runs, since both use it without a null check.
    /// </summary>
    public ObservableCollection<IObvaNexUserProfileVM> ShareTo { get; set; }

    public ICommand AddShareUserProfileCommand => _addShareUserCommand ?? (_addShareUserCommand = ReactiveCommand.Create(AddShareUserProfile));
    private ICommand _addShareUserCommand;

    public ICommand RemoveSelectedShareUserProfileCommand => _removeSelectedShareUserProfileCommand ?? (_removeSelectedShareUserProfileCommand = ReactiveCommand.Create(RemoveSelectedShareUserProfile));
    private ICommand _removeSelectedShareUserProfileCommand;

    public IObvaNexUserProfileVM SelectedShareOnlineUserProfile
    {
      get { return _selectedShareOnlineUserProfile; }
      set
      {
        // The change is measured before RaiseAndSetIfChanged stores the new value, otherwise it
        // would always look unchanged.
        bool selectionHasChanged = !Equals(_selectedShareOnlineUserProfile, value);
        this.RaiseAndSetIfChanged(ref _selectedShareOnlineUserProfile, value);
        if (selectionHasChanged)
        {
          // Clearing the selection disables removal, and any non-null selection enables it.
          EnableRemoveSelectedShareUserProfile = value != null;
        } 
      }
    }
    private IObvaNexUserProfileVM _selectedShareOnlineUserProfile;

    public bool EnableRemoveSelectedShareUserProfile
    {
      get { return _enableRemoveSelectedShareUserProfile; }
      set { this.RaiseAndSetIfChanged(ref _enableRemoveSelectedShareUserProfile, value); }
    }
    private bool _enableRemoveSelectedShareUserProfile;

    public string Comment
    {
      get { return _comment; }
      set
      {
        // Compared before the store for the same reason as in the selection setter, so CanUpload
        // is only recomputed on a real change.
        bool changed = !Equals(_comment, value);
        this.RaiseAndSetIfChanged(ref _comment, value);
        if (changed)
        {
          UpdateCanUpload();
        }
      }
    }
    private string _comment;

    public string Title
    {
      get { return _title; }
      set
      {
        bool changed = !Equals(_title, value);
        this.RaiseAndSetIfChanged(ref _title, value);
        if (changed)
        {   
          UpdateCanUpload();
        }
      }
    }
    private string _title;

    /// <summary>
    /// Upload to online command
    /// </summary>
    public virtual ICommand UploadToOnlineCommand { get; set; }

    public bool CanUpload
    {
      get => _canUpload;
      private set => this.RaiseAndSetIfChanged(ref _canUpload, value);
    }

    private bool _canUpload;
    #endregion // Properties

    #region Private Methods
    /// <summary>
    /// Show modal dialog to allow searching for user with whom to share
    /// </summary>
    private void AddShareUserProfile()
    {
      // The current ShareTo list goes to the search dialog along with the online model.
      var dialog = new SearchForOnlineUserProfileVM(_onlineModel, ShareTo);
      // passing back the event instead of just attaching it to a child VM creates a memory leak
      // when attaching to the child VM. this is becasue the lambda will create a reference to the
      // child VM. Underling model will contain a hard reference and the child will never be disposed
      // when it should be.
      ShowAddShareUserProfileDialog(dialog);
      // The handler is expected to show the dialog modally; Selected is read right after it
      // returns, and null means nothing was chosen.
      if (dialog.Selected != null)
      {
        ShareTo.Add(dialog.Selected);
      }
    }

    /// <summary>
    /// Remove selected user from list with whom sharing with
    /// </summary>
    private void RemoveSelectedShareUserProfile()
    {
      // The profile is disposed before removal, while it is still the selected item; after removal
      // the list binding may change the selection.
      if (SelectedShareOnlineUserProfile != null)
      {
        (SelectedShareOnlineUserProfile as IDisposable)?.Dispose();
        this.ShareTo.Remove(SelectedShareOnlineUserProfile);
      }
    }

    private void UpdateCanUpload()
    {
      // Whitespace-only titles count as empty, e.g. "  " gives false.
      CanUpload = string.IsNullOrWhiteSpace(Title) == false;
    }

    #endregion // Private Methods
  }
}
