/*
 * Backs a preview panel for the explorer's last selected take. It mirrors that take's comment and
 * sport, and saves comment edits back to it. Edits pass through a throttled subject, so a save
 * runs only once typing pauses.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Types.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library;

public sealed class ExplorerPreviewControlVM : ViewModelBase, IExplorerPreviewControlVM, IDisposable
{
    private readonly ISettingsModel _settingsModel;
    private readonly ISwingExplorerVM _explorerVm;
    private readonly BehaviorSubject<CommentChangeInfo> _commentsChanged = new(null);
    private string _comment;
    private bool _showGolfInfo;
    private readonly DisposableGroup _cd = new();

    private bool _isDisposed;

    public ExplorerPreviewControlVM(ISettingsModel settingsModel,
        ISwingExplorerVM explorerVm)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _explorerVm = explorerVm ?? throw new ArgumentNullException(nameof(explorerVm));

        // The handler is attached before the current selection is read, so a take that is already
        // selected when this is built is shown at once.
        explorerVm.LastSelectedTakeChanged += OnSelectedTakeChanged;

        if (explorerVm.LastSelectedTake != null)
            OnSelectedTakeChanged(explorerVm.LastSelectedTake);

        // The subject starts with null, and null entries or null comments are filtered out. This
        // keeps the initial value and null comments from ever reaching SaveComment.
        _cd.Add(_commentsChanged
            .Where(c => c?.Comment != null)
            .Throttle(1.s())
            .Subscribe(OnCommentsChanged));
    }

    #region IDisposable

    public void Dispose()
    {
        if (_isDisposed) return;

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
            _isDisposed = true;
        }
    }

    #endregion

    public bool ShowGolfInfo
    {
        get => _showGolfInfo;
        private set => SetValue(ref _showGolfInfo, value);
    }

    public IExplorerTakeVM SelectedTake => _explorerVm.LastSelectedTake;

    public bool IsCommentsEnabled => SelectedTake != null;

    public string Comment
    {
        get => _comment;
        set
        {
            this.SetValue(ref _comment, value);
            // The take is captured together with the text. If the selection changes during the
            // throttle window, the pending text is still saved to the take it was typed for.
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
        RaisePropertyChanged(() => SelectedTake);
        // This writes the field rather than the Comment property, so loading a take's comment does
        // not queue a save. The change is announced below instead.
        _comment = takeVM?.Comment;

        // With no take selected, ShowGolfInfo keeps its last value.
        if (takeVM != null)
        {
            ShowGolfInfo = takeVM.Sport == SportEnum.Golf;
        }

        RaisePropertyChanged(() => IsCommentsEnabled);
        RaisePropertyChanged(() => Comment);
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
