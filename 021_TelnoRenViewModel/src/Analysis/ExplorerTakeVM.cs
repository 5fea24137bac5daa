/*
 * Presents one recording in the swing explorer and builds its context menu, handing almost every
 * action to the shared explorer view model or the menu-command helper. Selection lives in the
 * explorer, and this item reads it to enable its open commands, to decide which menu entries
 * apply, and to collect take IDs for raw-data export. Opening a take first closes the explorer
 * dialog, then opens the take in the left or right viewport through the base class. Session
 * deletion sends a yes/no question over the messenger, and only a Yes answer clears the selected
 * session and deletes it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.WPF.Dialogs;
using MelraLin.WPF.MultiSelect;
using MelraLin.WPF.VM;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ExplorerTakeVM : TakeVM, IExplorerTakeVM
{
    /// <summary>
    /// Shared explorer that owns the selection; most commands and menu states here read from it or
    /// act on it.
    /// </summary>
    private readonly ISwingExplorerVM _swingExplorerVM;
    private readonly ExplorerTakeMenuCommands _menuCommands;
    /// <summary>
    /// Kept as fields rather than only exposed as ICommand, so Dispose can release both commands.
    /// </summary>
    private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _openLeftCommand;
    private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _openRightCommand;

    /// <summary>
    /// Guards Dispose so that a second call does nothing.
    /// </summary>
    private bool _isDisposed;

    [UsedImplicitly]
    public ExplorerTakeVM(TakeResult take, ISessionVM session, bool isNewlyRecorded,
        ExplorerTakeMenuCommands menuCommands, IVideoSource videoSource, string thumbnailUri,
        TakeDataSummary summary, TakeValuesForFiltering valuesForFiltering, IWorkModel workModel,
        ISwingExplorerVM swingExplorerVM, IGolfClubsVM golfClubsVM, ITsvDataExporter tsvDataExporter,
        IDialogsVM dialogsVM, IPlaybackModel playbackModel, IDbRepository repository,
        IStackModel stackModel)
        : base(take, isNewlyRecorded, videoSource, thumbnailUri, summary, workModel, golfClubsVM,
            tsvDataExporter, dialogsVM, playbackModel, repository, stackModel)
    {
        // dialogsVM and stackModel are only checked here; they have already been handed to the
        // base constructor, which runs before this body.
        ArgumentNullException.ThrowIfNull(dialogsVM);
        ArgumentNullException.ThrowIfNull(stackModel);
        Session = session ?? throw new ArgumentNullException(nameof(session));
        _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        _menuCommands = menuCommands ?? throw new ArgumentNullException(nameof(menuCommands));

        ValuesForFiltering = valuesForFiltering;

        // Both open commands are enabled only while this recording is in the explorer's selection;
        // IsTakeSelected raises no notification, so it is read again on each selection change.
        var canOpenCommand = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => _swingExplorerVM.SelectionChanged += h, h => _swingExplorerVM.SelectionChanged -= h)
            .Select(_ => IsTakeSelected).StartWith(IsTakeSelected);
        // Both commands share one can-execute stream, so they are enabled and disabled together.
        _openLeftCommand = ReactiveCommand.CreateFromTask<System.Reactive.Unit>(_ => OpenLeftAsync(), canOpenCommand);
        _openRightCommand = ReactiveCommand.CreateFromTask<System.Reactive.Unit>(_ => OpenRightAsync(), canOpenCommand);
    }


    public override void Dispose()
    {
        if (_isDisposed)
            return;
        // The finally block makes sure the base class is disposed and the flag is set even if
        // releasing a command throws.
        try
        {
            _openLeftCommand.Dispose();
            _openRightCommand.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public ICommand OpenLeftCommand => _openLeftCommand;
    public ICommand OpenRightCommand => _openRightCommand;

    /// <summary>
    /// Each read builds a new command instance; how a toggle or a single selection changes the
    /// selection is decided by the explorer.
    /// </summary>
    public ICommand ToggleSelectionCommand => new DelegateCommand(() => _swingExplorerVM.ToggleTakeSelection(this));
    public ICommand SelectOnlyThisCommand => new DelegateCommand(() => _swingExplorerVM.SelectTake(this));

    /// <summary>
    /// True whenever the recording carries a group session ID, since GroupSessionId is nullable.
    /// </summary>
    public bool IsInGroupSession => GroupSessionId.HasValue;
    public ISessionVM Session { get; }
    public TakeValuesForFiltering ValuesForFiltering { get; }

    /// <summary>
    /// Builds the menu in a fixed order: the open entries, Open selected recordings, the club entry
    /// when ShowClub is set, then Open session in stack, Delete and Export. The items are collected
    /// in a list and returned wrapped in a read-only observable collection.
    /// </summary>
    protected override System.Collections.ObjectModel.ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu()
    {
        var items = new System.Collections.Generic.List<IDelegatedMenuItem>();

        // The single-recording open entries get the inverse of HasMultipleTakesSelected, and the
        // callback passed in closes the explorer dialog.
        AddOpenMenuItems(ref items, () => _swingExplorerVM.RaiseCloseDialog(),
            _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));

        // Takes the multi-selection stream without negation, the counterpart of the open entries
        // above, because it targets the case where several recordings are selected.
        items.Add(new DelegatedMenuItem("Open selected recordings", false,
            _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected))
        {
            Command = _swingExplorerVM.OpenSelectedTakesCommand
        });

        // The Delete parent receives its two children further down, before it is added to the
        // list.
        var menu_delete = new DelegatedMenuItem("Delete", false);

        var menu_deleteRecordings = new DelegatedMenuItem("Recording(s)", false)
        {
            Command = _swingExplorerVM.DeleteSelectedTakesCommand
        };

        // Session deletion is gated by CanHandleSession and still asks for confirmation in
        // DeleteSession.
        var menu_deleteSession = new DelegatedMenuItem("Session", false)
        {
            Command = new DelegateCommand(DeleteSession, CanHandleSession)
        };

        var menu_export = new DelegatedMenuItem("Export", false)
        {
            Children =
            {
                new DelegatedMenuItem("Add recording(s) to export list", false)
                {
                    Command = _swingExplorerVM.AddSelectedToExportCommand
                },
                new DelegatedMenuItem("Add session to export list", false)
                {
                    Command = new DelegateCommand(AddSessionToExportList, CanHandleSession)
                },
                new DelegatedMenuItem("Export recording(s) as raw data files", false)
                {
                    Command = new DelegateCommand(async () =>
                    {
                        // On failure an error dialog is shown, and then the exception is rethrown
                        // to the command.
                        try
                        {
                            await ExportRecordingsAsRawDataFilesAsync();
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Export failed",
                                "Export of recording as raw data files failed due to an unknown error.");
                            throw;
                        }
                    }, HasTakesSelected)
                },
                new DelegatedMenuItem("Export session as raw data files", false)
                {
                    Command = new DelegateCommand(async () =>
                    {
                        // Here the error ends at the dialog and is not rethrown, unlike the
                        // recordings export above.
                        try
                        {
                            await ExportSessionTakesAsRawDataAsync();
                        }
                        catch (Exception)
                        {
                            MessageDialog.Current.ShowErrorDialog("Export failed",
                                "Export of session as raw data files failed due to an unknown error.");
                        }
                    }, CanHandleSession)
                }
            }
        };

        // The club entry is built only when ShowClub is set and, like the open entries, gets the
        // inverse of the multi-selection stream.
        if (ShowClub)
        {
            var menu_club = _golfClubsVM.CreateContextMenuItem(this,
                _swingExplorerVM.WhenAnyValue(vm => vm.HasMultipleTakesSelected).Select(v => !v));
            items.Add(menu_club);
        }

        var menu_openSession = new DelegatedMenuItem("Open session in stack", false)
        {
            Command = new DelegateCommand(OpenSessionInStack, CanHandleSession)
        };

        menu_delete.Children.Add(menu_deleteRecordings);
        menu_delete.Children.Add(menu_deleteSession);

        items.Add(menu_openSession);
        items.Add(menu_delete);
        items.Add(menu_export);

        return new System.Collections.ObjectModel.ReadOnlyObservableCollection<IDelegatedMenuItem>(
            new System.Collections.ObjectModel.ObservableCollection<IDelegatedMenuItem>(items));
    }

    /// <summary>
    /// Can-execute test for exporting recordings: at least one take is selected in the explorer,
    /// whether or not this one is among them.
    /// </summary>
    private bool HasTakesSelected()
    {
        return _swingExplorerVM.SelectedTakes.Count > 0;
    }

    /// <summary>
    /// A session can be handled only when the explorer has a selected session and exactly one
    /// selected item overall; with two or more selected items the session entries are disabled even
    /// if SelectedSession is set.
    /// </summary>
    private bool CanHandleSession()
    {
        return _swingExplorerVM.SelectedSession is not null && _swingExplorerVM.TotalSelectedCount == 1;
    }

    /// <summary>
    /// The explorer dialog is closed before the take opens in the left viewport, and OpenRightAsync
    /// does the same for the right viewport.
    /// </summary>
    private Task OpenLeftAsync()
    {
        _swingExplorerVM.RaiseCloseDialog();
        return OpenTakeAsync(ViewPort.Left);
    }

    private Task OpenRightAsync()
    {
        _swingExplorerVM.RaiseCloseDialog();
        return OpenTakeAsync(ViewPort.Right);
    }

    private void AddSessionToExportList()
    {
        _menuCommands.AddParentSessionToExportList();
    }

    /// <summary>
    /// Deletes nothing itself: it sends a yes/no question through the default messenger, and the
    /// answer arrives in DeleteSessionCallback.
    /// </summary>
    private void DeleteSession()
    {
        var action_messageBoxSessionDelete =
            new System.Action<MessageBoxResult>(DeleteSessionCallback);
        var messageDialogMessageSessionDelete = new TelnoRenQuestionDialogMessage(
            "Delete session?",
            "Are you sure you want to delete this session and all its recordings?",
            TelnoRen.Model.Interfaces.Messages.MessageBoxButton.YesNo,
            new NotificationMessageAction<MessageBoxResult>(string.Empty, action_messageBoxSessionDelete), false);
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(messageDialogMessageSessionDelete);
    }

    private void DeleteSessionCallback(MessageBoxResult messageBoxResult)
    {
        // Any answer other than Yes leaves the selection and the data unchanged.
        if (messageBoxResult != MessageBoxResult.Yes) return;
        // The selected session is cleared before the delete request, so the explorer no longer
        // holds the session being removed.
        _swingExplorerVM.SelectedSession = null;
        _menuCommands.DeleteSession(StudentSessionId, GroupSessionId);
    }

    /// <summary>
    /// True when this view model instance is among the explorer's selected takes.
    /// </summary>
    public bool IsSelected => _swingExplorerVM.SelectedTakes.Contains(this);

    /// <summary>
    /// Alias of IsSelected that feeds the open commands' can-execute stream.
    /// </summary>
    private bool IsTakeSelected => IsSelected;

    private void OpenSessionInStack()
    {
        _menuCommands.AddParentSessionToStack();
    }

    private async Task ExportRecordingsAsRawDataFilesAsync()
    {
        // Exports every selected recording, not just this one; with an empty selection the export
        // call is skipped.
        var takeIDs = _swingExplorerVM.SelectedTakes.Select(v => v.TakeID).ToList();

        if (takeIDs.Count > 0)
            await ExportTakesAsRawDataSafeAsync(takeIDs, TsvDataTypeEnum.All).ConfigureAwait(false);
    }

    private Task ExportSessionTakesAsRawDataAsync()
    {
        // Uses the selected session's filtered takes, so takes hidden by the current filter are
        // left out; with no selected session an empty ID list is passed on, whereas the recordings
        // export above skips the call when it has no IDs.
        var takeIDs = _swingExplorerVM.SelectedSession?.FilteredTakes.Select(x => x.TakeID).ToList() ?? new System.Collections.Generic.List<int>();
        return ExportTakesAsRawDataSafeAsync(takeIDs, TsvDataTypeEnum.All);
    }
}
