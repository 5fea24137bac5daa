/*
 * A view model for one take shown in the stack, built on TakeVM with commands and a context menu
 * for the stack. Remove only takes the take's id out of the stack model. Delete first asks for
 * confirmation through a question dialog message, and on Yes runs the inherited DeleteTakeAsync
 * without awaiting it, logging any error. GetMenu builds the context menu as a fixed snapshot.
 * Dispose can be called more than once.
 */
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class StackTakeVM : TakeVM, IStackTakeVM
    {
        private readonly ISettingsModel _settingsModel;
        private readonly IWorkModel _workModel;
        private ReactiveCommand<Unit, Unit> _removeTakeCommand;
        private ReactiveCommand<Unit, Unit> _deleteTakeCommand;
        private bool _isDisposed;
        private readonly IStackModel _stackModel;
        /// <summary>
        /// Disposed first in Dispose, before the base class.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();

        public StackTakeVM(
            TakeResult take,
            bool isNewlyRecorded,
            Func<IVideoSource> videoSourceFactory,
            string thumbnailUri,
            TakeDataSummary summary,
            IWorkModel workModel,
            IGolfClubsVM golfClubsVM,
            ITsvDataExporter tsvDataExporter,
            IDialogsVM dialogsVM,
            IPlaybackModel playbackModel,
            IUnitOfWork unitOfWork,
            IStackModel stackModel,
            ISettingsModel settingsModel)
            : base(take,
                isNewlyRecorded,
                videoSourceFactory,
                thumbnailUri,
                summary,
                workModel,
                golfClubsVM,
                tsvDataExporter,
                dialogsVM,
                playbackModel,
                unitOfWork, stackModel)
        {
            ArgumentNullException.ThrowIfNull(dialogsVM);
            ArgumentNullException.ThrowIfNull(stackModel);
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            // workModel is stored without a null check here; CloseRecording depends on it.
            _workModel = workModel;
            _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        }

        /// <summary>
        /// Repeated calls return at once. The finally block makes sure the base class is disposed
        /// and the flag is set even if _cds.Dispose throws; that exception still propagates.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _cds.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Read from settings on every get; this class raises no change notification for it.
        /// </summary>
        public bool UseDxRendering => _settingsModel.General.UseDxRendering;

        public ICommand RemoveTakeCommand => _removeTakeCommand ??= ReactiveCommand.Create(RemoveTakeFromStack);

        public ICommand DeleteTakeCommand => _deleteTakeCommand ??= ReactiveCommand.Create(DeleteTake);

        private void DeleteTake()
        {
            // The dialog handler calls DeleteTakeCallback with the user's answer; string.Empty is
            // the notification text of the callback action.
            Messenger.Default.Send(new TelnoRenQuestionDialogMessage("Delete recording", "Are you sure you want to delete this recording?",
                MessageBoxButton.YesNo, new NotificationMessageAction<MessageBoxResult>(string.Empty, DeleteTakeCallback)));
        }

        private void DeleteTakeCallback(MessageBoxResult messageBoxResult)
        {
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // Runs without awaiting, so the command returns before the deletion finishes; a
                // failure is only logged through Log.VM.
                DeleteTakeAsync().ForgetAsync(ex => Log.VM.Error(ex));
            }
        }

        protected override ReadOnlyObservableCollection<IDelegatedMenuItem> GetMenu()
        {
            var menu = new List<IDelegatedMenuItem>();

            AddOpenMenuItems(ref menu, null, Observable.Return(true));

            var deleteRootMenu = new DelegatedMenuItem("Delete", false);

            var deleteMenuItem = new DelegatedMenuItem("Recording", false)
            {
                Command = ReactiveCommand.Create(DeleteTake)
            };

            // Exceptions from closing are caught and logged inside the task, so the command itself
            // does not fault.
            menu.Add(new DelegatedMenuItem("Close recording", false)
            {
                Command = ReactiveCommand.CreateFromTask(async () =>
                {
                    try
                    {
                        await CloseRecording();
                    }
                    catch (Exception ex)
                    {
                        Log.VM.Error(ex, "Failed to close recording");
                    }
                })
            });

            // The club item is added only when ShowClub is true, so it sits between Close
            // recording and Delete.
            if (ShowClub)
            {
                var golfClubMenu = _golfClubsVM.CreateContextMenuItem(this);
                menu.Add(golfClubMenu);
            }

            var removeFromStackMenuItem = new DelegatedMenuItem("Clear stack", false)
            {
                Command = ReactiveCommand.Create(ClearStack)
            };
            // "Recording" is the only child of the Delete submenu.
            deleteRootMenu.Children.Add(deleteMenuItem);

            var removeMenuItem = new DelegatedMenuItem("Remove from stack", false)
            {
                Command = ReactiveCommand.Create(RemoveTakeFromStack)
            };

            var exportRootMenu = new DelegatedMenuItem("Export", false)
            {
                Children =
                {
                    new DelegatedMenuItem("Export recording", false)
                    {
                        // Exports this take alone; the next item exports a snapshot of every take
                        // id in the stack at click time.
                        Command = ReactiveCommand.Create(() => Messenger.Default.Send(new ShowExportDataDialogMessage(new[] { TakeID })))
                    },
                    new DelegatedMenuItem("Export all recordings in stack", false)
                    {
                        Command = ReactiveCommand.Create(() => Messenger.Default.Send(new ShowExportDataDialogMessage(_stackModel.StackTakes.Items.ToArray())))
                    }
                }
            };

            // Resulting order: open items, Close recording, optional club item, Delete, Remove
            // from stack, Export, Clear stack.
            menu.Add(deleteRootMenu);
            menu.Add(removeMenuItem);
            menu.Add(exportRootMenu);
            menu.Add(removeFromStackMenuItem);

            // Matches SelectedClubID against all clubs; if none matches, OnClubChanged receives
            // null.
            OnClubChanged(_golfClubsVM.AllClubs.Items.FirstOrDefault(c => c.Club.Id == SelectedClubID));

            // A snapshot: items added to the list later would not appear in the returned
            // collection.
            return new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>(menu));
        }

        private async Task CloseRecording()
        {
            await _workModel.CloseTakeAsync(TakeID);
        }

        /// <summary>
        /// Only takes the id out of the stack model; unlike DeleteTake, it asks no question and
        /// deletes nothing.
        /// </summary>
        private void RemoveTakeFromStack()
        {
            _stackModel.Remove(TakeID);
        }
    }
}
