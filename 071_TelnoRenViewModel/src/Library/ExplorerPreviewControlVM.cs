/*
 * Keeps a preview panel in step with the take last selected in the explorer view model. Each
 * selection change reloads the comment and golf flag, then raises change notices. Each edit to
 * Comment is pushed into a subject together with the take selected at that moment. After a
 * throttle window, the latest edit is saved to that take. Dispose completes the subject before
 * removing the subscription.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Utils.Types.Extensions;
// ReSharper disable UnusedMember.Global

namespace TelnoRen.ViewModel.Library;

public sealed class ExplorerPreviewControlVM : ReactiveObject, IExplorerPreviewControlVM
{
    private readonly ISettingsModel _settingsModel;
    private readonly ISwingExplorerVM _explorerVm;
    private string _comment;

    private bool _showGolfInfo;

    private bool _isDisposed;

    private readonly BehaviorSubject<CommentChangeInfo> _commentsChanged =
        new BehaviorSubject<CommentChangeInfo>(null);

    private readonly DisposableGroup _cd = new DisposableGroup();

    public ExplorerPreviewControlVM(ISettingsModel settingsModel, ISwingExplorerVM explorerVm)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _explorerVm = explorerVm ?? throw new ArgumentNullException(nameof(explorerVm));
        explorerVm.LastSelectedTakeChanged += OnSelectedTakeChanged;

        // Syncs at once if a take was already selected, because the event fires only on later
        // changes.
        if (explorerVm.LastSelectedTake != null)
        {
            OnSelectedTakeChanged(explorerVm.LastSelectedTake);
        }

        // Where drops the subject's null seed and any null comment, so clearing Comment to null
        // saves nothing. Throttle passes on only the last edit of a burst: typing "a", "ab", "abc"
        // quickly saves "abc" once.
        _cd.Add(_commentsChanged.Where(c => c?.Comment != null).Throttle(TimeSpanExtensions.s(1))
            .Subscribe(OnCommentsChanged));
    }

    public void Dispose()
    {
        // Without this guard, a second call would call OnCompleted on a subject that is already
        // disposed.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // Completing the subject flushes the throttle, so a pending comment save fires
            // before the subscription is removed.
            _commentsChanged.OnCompleted();
            _commentsChanged.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // Set in finally, so the object counts as disposed even if teardown throws.
            _isDisposed = true;
        }
    }

    public bool ShowGolfInfo
    {
        get => _showGolfInfo;
        private set => this.RaiseAndSetIfChanged(ref _showGolfInfo, value);
    }

    public IExplorerTakeVM SelectedTake => _explorerVm.LastSelectedTake;

    public bool IsCommentsEnabled => SelectedTake != null;

    public string Comment
    {
        get => _comment;
        set
        {
            this.RaiseAndSetIfChanged(ref _comment, value);
            // Runs on every set, even when the value is unchanged, so an identical assignment
            // still queues a save.
            _commentsChanged.OnNext(new CommentChangeInfo(value, SelectedTake));
        }
    }

    public bool UseDxRendering => _settingsModel.General.UseDxRendering;

    private void OnCommentsChanged(CommentChangeInfo c)
    {
        c.TakeVm.SaveComment(c.Comment);
    }

    private void OnSelectedTakeChanged(IExplorerTakeVM takeVM)
    {
        this.RaisePropertyChanged(nameof(SelectedTake));
        // Writes the backing field rather than the Comment setter, so loading a take's comment
        // does not queue a save back to it.
        _comment = takeVM?.Comment;

        // With no take, ShowGolfInfo keeps its previous value.
        if (takeVM != null)
        {
            ShowGolfInfo = takeVM.Sport == SportEnum.GOLF;
        }

        this.RaisePropertyChanged(nameof(IsCommentsEnabled));
        this.RaisePropertyChanged(nameof(Comment));
    }

    private sealed class CommentChangeInfo
    {
        public readonly string Comment;
        public readonly IExplorerTakeVM TakeVm;

        public CommentChangeInfo(string comment, IExplorerTakeVM takeVm)
        {
            Comment = comment;
            TakeVm = takeVm;
        }
    }
}
