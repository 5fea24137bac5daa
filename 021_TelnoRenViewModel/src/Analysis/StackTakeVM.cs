/*
 * View model for one recording shown in the stack, extending TakeVM with stack-specific actions.
 * It exposes commands to remove the take from the stack or to delete the recording after a yes/no
 * question. It also overrides GetMenu to build the context menu with open, close, club, delete,
 * remove, export and clear-stack entries. Stack membership changes go through the stack model by
 * take id, closing goes through the work model, and deletion goes through the base class's
 * DeleteTakeAsync.
 */
using System.Windows.Input;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Logging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Extensions;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using ReactiveUI;

namespace TelnoRen.ViewModel.Analysis;

public sealed class StackTakeVM : TakeVM, IStackTakeVM
{
    /// <summary>
    /// Disposed together with the instance in Dispose.
    /// </summary>
    private readonly DisposableGroup _cds = new();

    private readonly ISettingsModel _settingsModel;
    private readonly IWorkModel _workModel;
    private DelegateCommand _removeTakeCommand;
    private DelegateCommand _deleteTakeCommand;
    private bool _isDisposed;
    private readonly IStackModel _stackModel;

    public StackTakeVM(TakeResult take, bool isNewlyRecorded, IVideoSource videoSource, string thumbnailUri, TakeDataSummary summary,
                       IWorkModel workModel, IGolfClubsVM golfClubsVM, ITsvDataExporter tsvDataExporter, IDialogsVM dialogsVM,
                       IPlaybackModel playbackModel, IDbRepository repository, IStackModel stackModel,
                       ISettingsModel settingsModel) : base(take, isNewlyRecorded, videoSource, thumbnailUri, summary, workModel,
                                                            golfClubsVM, tsvDataExporter, dialogsVM, playbackModel, repository,
                                                            stackModel)
    {
        ArgumentNullException.ThrowIfNull(dialogsVM);
        ArgumentNullException.ThrowIfNull(stackModel);

        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _workModel = workModel;
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
    }

    public override void Dispose()
    {
        // Repeated Dispose calls return early once the first has finished.
        if (_isDisposed) return;

        // The finally block makes the base class dispose even if disposing the group throws; the
        // flag is set only after both.
        try { _cds.Dispose(); }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Read from the settings on each access; no change notification is raised for it here.
    /// </summary>
    public bool UseDxRendering => _settingsModel.General.UseDxRendering;

    public ICommand RemoveTakeCommand => _removeTakeCommand ??= new DelegateCommand(RemoveTakeFromStack);

    public ICommand DeleteTakeCommand => _deleteTakeCommand ??= new DelegateCommand(DeleteTake);

    private void DeleteTake()
    {
        // Deletion is two-step: this only posts the question, and the callback does the work once
        // the dialog answers.
        Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Delete recording",
                                                                      "Are you sure you want to delete this recording?",
                                                                      MessageBoxButton.YesNo,
                                                                      new NotificationMessageAction<MessageBoxResult>(string.Empty,
                                                                                                                      DeleteTakeCallback)));
    }

    private void DeleteTakeCallback(MessageBoxResult messageBoxResult)
    {
        // Any answer other than Yes leaves the recording untouched; on Yes the deletion runs
        // without being awaited, and its failure is only logged.
        if (messageBoxResult == MessageBoxResult.Yes)
            DeleteTakeAsync().ForgetAsync(exception =>
                                          {
                                              Log.VM.Error(exception);
                                          });
    }

    protected override ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu()
    {
        var menuItems = new List<IDelegatedMenuItem>();
        // The base adds the open items first, passing null and an observable that emits true once,
        // so these items lead the menu.
        AddOpenMenuItems(ref menuItems, null, Observable.Return(true));

        // The Delete entry has no command; it only groups the Recording child that triggers the
        // confirmation.
        var deleteMenu = new DelegatedMenuItem("Delete", false, null);

        var recordingMenu = new DelegatedMenuItem("Recording", false, null)
        {
            Command = new DelegateCommand(DeleteTake, () => true)
        };

        menuItems.Add(new DelegatedMenuItem("Close recording", false, null)
        {
            Command = new DelegateCommand(async () =>
                                          {
                                              // The failure is caught inside the lambda because
                                              // the command does not await it, so a failed close
                                              // is logged instead of escaping the command.
                                              try
                                              {
                                                  await CloseRecording();
                                              }
                                              catch (Exception e)
                                              {
                                                  Log.VM.Error(e, "Failed to close recording");
                                              }
                                          })
        });

        // The club submenu appears only when ShowClub is true at the time the menu is built.
        if (ShowClub)
        {
            var clubsMenuItem = _golfClubsVM.CreateContextMenuItem(this);
            menuItems.Add(clubsMenuItem);
        }

        // Created here but appended last, after Export.
        var clearTakesMenu = new DelegatedMenuItem("Clear stack", false, null)
        {
            Command = new DelegateCommand(ClearStack)
        };

        deleteMenu.Children.Add(recordingMenu);

        var removeMenu = new DelegatedMenuItem("Remove from stack", false, null)
        {
            Command = new DelegateCommand(RemoveTakeFromStack)
        };

        var exportMenu = new DelegatedMenuItem("Export", false, null)
        {
            Children =
            {
                new DelegatedMenuItem("Export recording", false, null)
                {
                    Command = new DelegateCommand(() =>
                    {
                        Messenger.Default.Send(new ShowExportDataDialogMessage(new[]
                                                                               {
                                                                                   TakeID
                                                                               }));
                    })
                },
                new DelegatedMenuItem("Export all recordings in stack", false, null)
                {
                    Command = new DelegateCommand(() =>
                    {
                        // The stack is read when the item is clicked, so the export covers the
                        // takes in the stack at that moment.
                        Messenger.Default.Send(new ShowExportDataDialogMessage(_stackModel.StackTakes.Items.ToArray()));
                    })
                }
            }
        };

        // Final order: open items, Close recording, the club submenu if shown, Delete, Remove from
        // stack, Export, Clear stack.
        menuItems.Add(deleteMenu);
        menuItems.Add(removeMenu);
        menuItems.Add(exportMenu);
        menuItems.Add(clearTakesMenu);

        //Will call the callback that will update menu item of active golf club
        OnClubChanged(_golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.id == SelectedClubID));

        // The list is copied into a new observable collection and wrapped read-only, so the menu
        // cannot be changed through the returned value.
        return new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>(menuItems));
    }

    private async Task CloseRecording()
    {
        await _workModel.CloseTakeAsync(TakeID);
    }

    private void RemoveTakeFromStack()
    {
        // Only the take's membership in the stack changes; unlike DeleteTake, the recording itself
        // is kept.
        _stackModel.Remove(TakeID);
    }
}
