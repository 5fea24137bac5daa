/*
 * Ends the active session by deciding which of its takes to keep. Each choice command queues take
 * IDs for deletion, records a Result and calls Close. Close deletes the queued IDs in one Do call,
 * clears the queue and raises the dialog close. Cancel clears the queue without touching the
 * database. The session is read from the active student service at construction and replaced
 * whenever that service raises ActiveSessionChanged.
 */
namespace TelnoRen.ViewModel.Dialogs;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows.Input;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

using ReactiveUI;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.WpfFramework.VM;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using System.Data;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

public sealed class EndSessionDialogVM : ViewModelDialogBase, IEndSessionDialogVM
{
	public EndSessionDialogVM(
	IWorkModel workModel,
	IActiveStudentService activeStudentService,
	IUnitOfWork unitOfWork
	)
	{
		ArgumentNullException.ThrowIfNull(activeStudentService);

		_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
		_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));

		// init session
		activeStudentService.ActiveSessionChanged += WorkspaceActiveSessionChanged;
		// The handler is attached before this read, so a later session switch replaces this value
		// through WorkspaceActiveSessionChanged.
		_session = activeStudentService.ActiveSession;
	}

	public EndSessionResultEnum Result { get; private set; }

	public string? State
	{
		get => _state;
		set => this.RaiseAndSetIfChanged(ref _state, value);
	}

	/// <summary>
	/// Take IDs waiting for deletion. Close and Cancel both empty the list, so nothing queued by
	/// one choice carries over to the next.
	/// </summary>
	private readonly List<int> _takesToDelete = [];
	private readonly IWorkModel _workModel;

	private readonly IUnitOfWork _unitOfWork;

	#region command: KeepTouchedSwings

	private ReactiveCommand<Unit, Unit>? _cancelCommand;
	private ReactiveCommand<Unit, Unit>? _deleteAllSwingsCommand;
	private ReactiveCommand<Unit, Unit>? _keepAllSwingsCommand;
	private ReactiveCommand<Unit, Unit>? _keepTouchedSwingsCommand;

	private ISession? _session;
	private ReactiveCommand<Unit, Unit>? _keepRatedRecordingsCommand;
	private string? _state;

	public ICommand KeepTouchedSwingsCommand => _keepTouchedSwingsCommand ??= ReactiveCommand.Create(KeepTouchedSwings);
	#endregion

	#region command: KeepAllSwings
	public ICommand KeepAllSwingsCommand => _keepAllSwingsCommand ??= ReactiveCommand.Create(KeepAllSwings);
	#endregion

	#region command: DeleteAllSwings
	public ICommand DeleteAllSwingsCommand => _deleteAllSwingsCommand ??= ReactiveCommand.Create(DeleteAllSwings);
	#endregion

	#region command: Cancel
	public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(Cancel);
	#endregion

	#region command: KeepRatedRecordings

	public ICommand KeepRatedRecordingsCommand => _keepRatedRecordingsCommand ??= ReactiveCommand.Create(KeepRatedRecordings);

	#endregion

	#region Methods (6)

	// Private Methods (6) 
	private bool CanKeepRatedRecordings() =>
		_unitOfWork.DoReadOnly(ctx =>
		{
			if (_session is null)
			{
				Result = EndSessionResultEnum.KeptRatedRecordings;
				return false;
			}

			return ctx.GetTakesCountForSession(_session) > 0 && ctx.GetTakesWithRatingFromSession(_session).Any();
		});

	private void KeepRatedRecordings()
	{
		if (_session is { })
		{
			// If the session has no takes, the unrated-take query is skipped. With a null session
			// nothing runs: no Result is set and the dialog stays open.
			if (_unitOfWork.DoReadOnly(ctx => ctx.GetTakesCountForSession(_session)) > 0)
			{
				// Example: a session with takes 1, 2 and 3 where only 2 is rated queues 1 and 3,
				// so the rated take survives.
				IList<Take> nonRated = _unitOfWork.DoReadOnly(ctx => ctx.GetTakesWithoutRatingFromSession(_session));
				_takesToDelete.AddRange(nonRated.Select(t => t.Id));
			}

			Result = EndSessionResultEnum.KeptRatedRecordings;
			Close();
		}
	}

	private void WorkspaceActiveSessionChanged(ISession? session)
	{
		_session = session;
	}

	private bool CanKeepTouchedSwings()
	{
		if (_session is { })
		{
			List<int> takeIDs = _unitOfWork.DoReadOnly(ctx => ctx.GetAllTakeIDsForSession(_session));

			// The touched-take list lives on the shared work model, so it is read under a lock on
			// the list itself.
			lock (_workModel.TouchedTakesInSession)
			{
				return _workModel.TouchedTakesInSession.Any(t => takeIDs.Contains(t.Id));
			}
		}
		else
		{
			return false;
		}
	}

	public void KeepTouchedSwings()
	{
		lock (_workModel.TouchedTakesInSession)
		{
			List<Take> takes = _workModel.TouchedTakesInSession;

			if (_session is { })
			{
				// are there takes in this session that were NOT modified during this session. If so, we need to delete them.
				foreach (int takeID in _unitOfWork.DoReadOnly(ctx => ctx.GetAllTakeIDsForSession(_session)))
				{
					// Example: session takes 4, 5 and 6 with only 5 touched queues 4 and 6.
					// Touched takes from other sessions have no effect because only this session's
					// IDs are walked.
					if (takes.All(t => t.Id != takeID))
					{
						_takesToDelete.Add(takeID);
					}
				}
			}
		}

		// Set even when there is no session; nothing is queued in that case, but the dialog still
		// closes.
		Result = EndSessionResultEnum.KeptTouchedSwings;
		Close();
	}

	public void KeepAllSwings()
	{
		Result = EndSessionResultEnum.KeptAllSwings;
		Close();
	}

	public void DeleteAllSwings()
	{
		if (_session is { })
		{
			// Every take in the session is queued, whether it was touched or rated.
			List<int> takeIDs = _unitOfWork.DoReadOnly(ctx => ctx.GetAllTakeIDsForSession(_session));

			foreach (int takeID in takeIDs)
			{
				_takesToDelete.Add(takeID);
			}
		}

		Result = EndSessionResultEnum.DeletedAllSwings;
		Close();
	}


	private void Close()
	{
		// The write is skipped when nothing is queued, such as after KeepAllSwings or for a
		// session with no takes.
		if (_takesToDelete.Count > 0)
		{

			_unitOfWork.Do(db => { db.DeleteTakes(_takesToDelete); }, SessionFlushAction.FlushAfterChanges, IsolationLevel.Unspecified);
		}

		_takesToDelete.Clear();
		RaiseCloseDialog();
	}

	private void Cancel()
	{
		// Any queued IDs are dropped unsaved, so Result Cancelled means no take was deleted.
		_takesToDelete.Clear();
		Result = EndSessionResultEnum.Cancelled;
		RaiseCloseDialog();
	}
	#endregion
}
