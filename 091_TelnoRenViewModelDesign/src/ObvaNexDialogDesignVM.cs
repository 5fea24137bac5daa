namespace TelnoRen.ViewModel.Design;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using DynamicData;

using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.VM;

using TelnoRen.ViewModel.Interfaces;

#pragma warning disable CS0067 // The event 'event' is never used
/// <summary>
/// All three children are created once in the constructor. Only CurrentLoginVM has a setter, so it
/// is the only one that can be swapped afterwards.
/// </summary>
public class ObvaNexDialogDesignVM : ViewModelDialogBase, IObvaNexDialogVM
{
    public ObvaNexDialogDesignVM()
    {
        ExplorerVM = new ObvaNexExplorerDesignVM();
        InboxVM = new ObvaNexInboxDesignVM();
        CurrentLoginVM = new ObvaNexCurrentLoginDesignVM();
    }

    public IObvaNexExplorerVM ExplorerVM { get; }

    public IObvaNexInboxVM InboxVM { get; }

    public IObvaNexCurrentLoginVM CurrentLoginVM { get; set; }

    public event Action<IObvaNexLoginDialogVM> ShowLoginDialog;
}

public sealed class ObvaNexCurrentLoginDesignVM : IObvaNexCurrentLoginVM
{
    public ObvaNexCurrentLoginDesignVM()
    {
        // The profile is created eagerly, so bindings through UserProfileVM reach an object rather
        // than null. IsLoggedIn and IsLoginFailed keep their default of false.
        UserProfileVM = new ObvaNexUserProfileDesignVM();
    }

    /// <summary>
    /// Returns an already completed task, so an awaiting caller continues at once and nothing
    /// changes.
    /// </summary>
    public Task LoginAsync()
    {
        return Task.CompletedTask;
    }

    public bool IsLoggedIn { get; private set; }

    public System.Windows.Input.ICommand LogoutCommand { get; private set; }

    public System.Windows.Input.ICommand LoginCommand { get; private set; }

    public IObvaNexUserProfileVM UserProfileVM { get; }

    public System.Windows.Input.ICommand ShowObvaNexDialogCommand { get; private set; }

    public bool IsLoginFailed { get; set; }

    public event Func<IObvaNexLoginDialogVM, Task> ShowLoginDialogAsync;

    public event Action<IObvaNexDialogVM> ShowObvaNexDialog;
}

/// <summary>
/// The explorer owns its five recordings and disposes them together with the source list that holds
/// them.
/// </summary>
public sealed class ObvaNexExplorerDesignVM : ViewModelDialogBase, IObvaNexExplorerVM
{
    private readonly ReadOnlyObservableCollection<IObvaNexRecordingVM> _recordings;
    private readonly SourceList<IObvaNexRecordingVM> _sourceList;
    private bool _isDisposed;

    public ObvaNexExplorerDesignVM()
    {
        _sourceList = new SourceList<IObvaNexRecordingVM>();

        // The items are added before Connect, so the bound collection is already filled when the
        // constructor reads it below.
        for (int i = 0; i < 5; i++)
        {
            _sourceList.Add(new ObvaNexRecordingDesignVM());
        }

        // Connect emits the current contents as an initial change set, and Bind applies it to the
        // collection assigned to _recordings. Subscribe is what starts that flow; without it
        // Recordings would stay empty.
        _sourceList
            .Connect()
            .Bind(out _recordings)
            .Subscribe();

        // Preselects the first two recordings. This needs at least two items, because First on an
        // empty sequence throws InvalidOperationException.
        SelectedRecordings = new ObservableCollection<IObvaNexRecordingVM>
        {
            Recordings.First(),
            Recordings.Skip(1).First(),
        };

        // Every flag is set to true so the designer shows the populated, selected state instead of
        // empty placeholders.
        IsRecordingSelected = true;
        IsAnyRecordings = true;
        IsAnyTourSwings = true;
        IsTourSwingsCategoryVisible = true;
    }

    /// <summary>
    /// A second call returns at once. Each recording is disposed before the list that holds it. The
    /// finally block marks the object disposed even if one of those calls throws, so a later call
    /// does not try again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            foreach (IObvaNexRecordingVM recordingVM in _sourceList.Items)
            {
                recordingVM.Dispose();
            }

            _sourceList.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public ReadOnlyObservableCollection<IObvaNexRecordingVM> Recordings => _recordings;

    public ReadOnlyObservableCollection<IObvaNexRecordingVM> Lessons { get; private set; }

    public ReadOnlyObservableCollection<IObvaNexRecordingVM> TourSwings { get; private set; }

    public bool IsUpdating { get; set; }

    public System.Windows.Input.ICommand UpdateCommand { get; private set; }

    public bool IsRecordingSelected { get; set; }

    public bool IsTourSwingsCategoryVisible { get; }

    public ObservableCollection<IObvaNexRecordingVM> SelectedRecordings { get; }

    public System.Windows.Input.ICommand DeleteSelectedRecordingsCommand { get; private set; }

    public System.Windows.Input.ICommand DownloadSelectedRecordingsCommand { get; private set; }

    public System.Windows.Input.ICommand DownloadSelectedTourSwingsCommand { get; private set; }

    public bool IsAnyRecordings { get; set; }

    public bool IsAnyTourSwings { get; set; }

    public bool CanDeleteRecording { get; set; }

    #region IObvaNexExplorerVM

    /// <summary>
    /// Does nothing, so the recordings keep the five items set up in the constructor.
    /// </summary>
    public void Update()
    {
    }

    public event Action<IImportVideoVM> ShowImportVideoDialog;
    public event Func<int, bool> ShowDeleteConfirmationDialog;
    public bool SwingsCategorySelected { get; set; }
    public bool LessonsCategorySelected { get; set; }
    public bool TourSwingsCategorySelected { get; set; }
    public ObservableCollection<IObvaNexRecordingVM> SelectedLessons { get; private set; }
    public ObservableCollection<IObvaNexRecordingVM> SelectedTourSwings { get; private set; }
    public bool IsAnyLessons { get; set; }

    #endregion
}

public sealed class ObvaNexRecordingDesignVM : IObvaNexRecordingVM
{
    /// <summary>
    /// Every instance gets the same fixed thumbnail, title, comment and hand text, so the five list
    /// entries look alike. The other properties keep their defaults: null commands and coordinates,
    /// zero progress and DateTime.MinValue dates.
    /// </summary>
    public ObvaNexRecordingDesignVM()
    {
        string uri = "http://1.vgc.no/drfront/images/2013/10/17/w=238;h=167;113836.jpg";
        ThumbnailUri = uri;
        Title = "Title";
        Comment = "Comment";
        Hand = "7 Iron";
    }

    public string Comment { get; }

    public string ThumbnailUri { get; }

    public decimal? Latitude { get; private set; }

    public decimal? Longitude { get; private set; }

    public DateTime RecordedDateTime { get; private set; }

    public DateTime LastModifiedDateTime { get; private set; }

    public string Hand { get; }

    public string ClubType { get; private set; }

    public System.Windows.Input.ICommand DeleteRecordingCommand { get; private set; }

    public int DownloadProgress { get; set; }

    public bool IsDownloading { get; set; }

    public bool IsIndeterminate { get; set; }

    public RecordingType RecordingType
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public System.Windows.Input.ICommand DownloadRecordingCommand { get; private set; }

    public string Title { get; }

    public void Dispose()
    {
    }
}

public sealed class ObvaNexInboxDesignVM : ViewModelDialogBase, IObvaNexInboxVM
{
    private readonly ReadOnlyObservableCollection<IObvaNexInboxMessageVM> _inboxMessages;

    /// <summary>
    /// Built the same way as the explorer's list, but the SourceList is a local variable, so the
    /// inbox keeps no handle to it and has no Dispose of its own here.
    /// </summary>
    public ObvaNexInboxDesignVM()
    {
        SourceList<IObvaNexInboxMessageVM> sourceList = new();

        for (int i = 0; i < 5; i++)
        {
            sourceList.Add(new ObvaNexInboxMessageDesignVM());
        }

        IObservable<IChangeSet<IObvaNexInboxMessageVM>> changeSet = sourceList.Connect();
        changeSet.Bind(out _inboxMessages).Subscribe();

        // Needs at least one bound message, or First throws; the five added above meet that.
        SelectedInboxMessage = InboxMessages.First();
        IsInboxMessageSelected = true;
        IsAnyInboxMessages = true;
    }

    public ReadOnlyObservableCollection<IObvaNexInboxMessageVM> InboxMessages => _inboxMessages;

    public bool IsUpdating { get; set; }

    public IObvaNexInboxMessageVM SelectedInboxMessage { get; set; }

    public System.Windows.Input.ICommand UpdateCommand { get; private set; }

    public bool IsInboxMessageSelected { get; set; }

    public bool IsAnyInboxMessages { get; set; }

    public System.Windows.Input.ICommand AcceptSelectedInboxMessageShareRequestCommand { get; private set; }

    public System.Windows.Input.ICommand DiscardSelectedInboxMessageCommand { get; private set; }

    public System.Windows.Input.ICommand ImportSelectedInboxMessageCommand { get; private set; }

    /// <summary>
    /// Returns a completed task, so no messages are fetched or changed.
    /// </summary>
    public Task UpdateAsync()
    {
        return Task.CompletedTask;
    }

    public event Action<IImportVideoVM> ShowImportVideoDialog;
    public event Action AvailableRecordingsChanged;
    public event Func<bool> ShowDeclineShareConfirmationDialog;
}
