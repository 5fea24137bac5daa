/*
 * Keeps an export list of recordings grouped by student name, filled by drag-and-drop or AddTake,
 * and on export sends a dialog message carrying the take ids that still exist. Writes go to a
 * SourceList whose change stream is moved onto the UI dispatcher and bound into a read-only
 * collection. After each change, the button state, the emptiness flag and the count properties are
 * recomputed. Repository deletion events and Export both prune items whose takes are gone. Dispose
 * unhooks the repository events and ends the binding subscription.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;

using DynamicData;

using GalaSoft.MvvmLight.Messaging;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;

using MotionCatalyst.Logging;

using ReactiveUI;

using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Library;

using Splat;

namespace TelnoRen.ViewModel.Library;

public sealed class StudentMediaVM
	: ReactiveObject, IStudentMediaVM, IDropTarget, IDropTargetEx, IDisposable
{
	private bool _makeButtonEnabled;
	private ReactiveCommand<Unit, Unit> _makeCommand;
	private ReactiveCommand<Unit, Unit> _clearListOfRecordingsCommand;
	private bool _showDropZoneIndication;
	private bool _isListEmpty;
	private readonly IUnitOfWork _unitOfWork;

	private bool _isDisposed;

	/// <summary>
	/// Write side of the list; the bound collection only reflects a write once the UI dispatcher
	/// has delivered the change, so reads through TakesToExport can lag behind writes made off the
	/// UI thread.
	/// </summary>
	private readonly SourceList<IExportTakeVM> _takesToExport = new();
	private readonly ReadOnlyObservableCollection<IExportTakeVM> _takesToExportCollection;

	private readonly DisposableGroup _cd = new();

	public StudentMediaVM(IUnitOfWork unitOfWork, ISchedulers schedulers)
	{
		_unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));

		// Bind assigns the readonly _takesToExportCollection through its out parameter, so this
		// must run in the constructor; Do runs after Bind has applied each change, so the
		// recomputed counts see the updated collection.
		_cd.Add(_takesToExport.Connect()
			.ObserveOn(schedulers.UiDispatcher)
			.Bind(out _takesToExportCollection)
			.Do(_ => TakesToExportCollectionChanged())
			.Subscribe());

		// These handlers are detached in Dispose; while attached, the unit of work holds a
		// reference to this instance.
		unitOfWork.DeletedTake += OnRepositoryTakeDeleted;
		unitOfWork.DeletedSession += OnRepositorySessionDeleted;
		unitOfWork.DeletedStudent += OnRepositoryDeletedStudent;

		IsListEmpty = true;
	}

	public void Dispose()
	{
		Dispose(true);
	}

	/// <summary>
	/// The flag is set in finally, so a throw during teardown still marks the instance disposed and
	/// a later call returns early.
	/// </summary>
	private void Dispose(bool isDisposing)
	{
		try
		{
			if (_isDisposed)
			{
				return;
			}

			if (isDisposing)
			{
				_unitOfWork.DeletedTake -= OnRepositoryTakeDeleted;
				_unitOfWork.DeletedSession -= OnRepositorySessionDeleted;
				_unitOfWork.DeletedStudent -= OnRepositoryDeletedStudent;

				_cd.Dispose();
				_takesToExport.Dispose();
			}
		}
		finally
		{
			_isDisposed = true;
		}
	}

	private ExportTakeVM CreateExportTakeVM(ITakeVM take)
	{
		var exportTakeItemVm = CreateExportTakeItemVM(take);

		var exportTake =
			new ExportTakeVM(
				this,
				take.StudentName,
				[exportTakeItemVm]);

		return exportTake;
	}

	/// <summary>
	/// For student "Ann" and take 7 the name is "Ann - 7"; for GolfMod, if there is no launch
	/// monitor data, carry is null and the description ends in " - ".
	/// </summary>
	private ExportTakeItemVM CreateExportTakeItemVM(ITakeVM take)
	{
		var name = $"{take.StudentName} - {take.TakeID}";
		var carry = take.Summary.LaunchMonitor?.Carry.ToString();
		var description = take.Activity == ActivityEnum.GolfMod ? $"{take.ClubTitle} - {carry}" : ActivityDescription.Activities[take.Activity].Description;

		return new ExportTakeItemVM(this, take.TakeID, take.ThumbnailURI, name, description);
	}

	/// <summary>
	/// The matches are copied into a list before removal because RemoveFromExportList changes the
	/// source list; a null id list leaves the export list unchanged.
	/// </summary>
	private void OnRepositoryDeletedStudent(Student student, List<int> takes)
	{
		if (takes == null)
		{
			return;
		}

		var exportTakeItemsToRemove = TakesToExport
			.SelectMany(takesToExport => takesToExport.Items)
			.Where(takeVM => takes.Contains(takeVM.TakeId))
			.ToList();

		foreach (var takeVM in exportTakeItemsToRemove)
		{
			RemoveFromExportList(takeVM);
		}
	}

	private void OnRepositorySessionDeleted(ISession session, List<int> takeIdsToDelete)
	{
		if (takeIdsToDelete == null)
		{
			return;
		}

		var exportTakeItemsToRemove = TakesToExport
			.SelectMany(takesToExport => takesToExport.Items)
			.Where(takeVM => takeIdsToDelete.Contains(takeVM.TakeId))
			.ToList();

		foreach (var takeVM in exportTakeItemsToRemove)
		{
			RemoveFromExportList(takeVM);
		}
	}

	private void OnRepositoryTakeDeleted(Take take)
	{
		if (take == null)
		{
			return;
		}

		var exportTakeItemsToRemove = TakesToExport
			.SelectMany(takesToExport => takesToExport.Items)
			.Where(takeVM => takeVM.TakeId == take.Id)
			.ToList();

		foreach (var takeVM in exportTakeItemsToRemove)
		{
			RemoveFromExportList(takeVM);
		}
	}

	public bool ExportCancelled { get; set; }

	public ReadOnlyObservableCollection<IExportTakeVM> TakesToExport => _takesToExportCollection;

	public ICommand MakeCommand => _makeCommand ??= ReactiveCommand.Create(Make);

	public ICommand ClearListOfRecordingsCommand =>
		_clearListOfRecordingsCommand ??= ReactiveCommand.Create(ClearExportList);

	public bool MakeButtonEnabled
	{
		get => _makeButtonEnabled;
		set => this.RaiseAndSetIfChanged(ref _makeButtonEnabled, value);
	}

	/// <summary>
	/// The Make button follows whether any student group exists, and every count-derived property
	/// is re-raised so bindings refresh.
	/// </summary>
	private void TakesToExportCollectionChanged()
	{
		if (TakesToExport.Count > 0)
		{
			if (!MakeButtonEnabled)
			{
				MakeButtonEnabled = true;
			}
		}
		else
		{
			MakeButtonEnabled = false;
		}

		IsListEmpty = TakesToExport.Count == 0;
		this.RaisePropertyChanged(nameof(NumberOfUsers));
		this.RaisePropertyChanged(nameof(OneOrMoreUsers));
		this.RaisePropertyChanged(nameof(NumberOfRecordings));
		this.RaisePropertyChanged(nameof(OneOrMoreRecordings));
	}

	private void Make()
	{
		Export();
	}

	/// <summary>
	/// Counts groups, one per distinct student name; with groups of 3 and 1 recordings this gives 2
	/// "Users" and 4 "Recordings".
	/// </summary>
	public int NumberOfUsers => TakesToExport.Count;

	public string OneOrMoreUsers =>
		NumberOfUsers == 1 ? "User" : "Users";

	public int NumberOfRecordings => TakesToExport
		.SelectMany(e => e.Items)
		.ToArray()
		.Length;

	public string OneOrMoreRecordings =>
		TakesToExport
			.SelectMany(e => e.Items)
			.ToArray()
			.Length == 1
			? "Recording"
			: "Recordings";

	/// <summary>
	/// A take id already present in any group is ignored, so dropping the same recording twice has
	/// no effect; groups are matched by exact student name.
	/// </summary>
	public void AddTake(ITakeVM takeVm)
	{
		if (_takesToExport.Items.Any(vm =>
				vm.Items.Any(take => take.TakeId == takeVm.TakeID)))
		{
			return;
		}

		// find any ExportTakeVM with the same student name
		var itemToListFor = _takesToExport.Items.FirstOrDefault(toExport => toExport.StudentName == takeVm.StudentName);
		if (itemToListFor == null)
		{
			// if there is none, create and add to list
			var exportTakeVm = CreateExportTakeVM(takeVm);
			_takesToExport.Add(exportTakeVm);
		}
		else
		{
			// The source list raises no change when a group's Items is modified in place, so the
			// group is removed, changed and reinserted at its old index to notify the bound view
			// without moving it.
			var existingPosition = _takesToExport.Items.IndexOf(itemToListFor);
			// if there is one, add the recording and re-add to list
			var itemToAdd = CreateExportTakeItemVM(takeVm);
			_ = _takesToExport.Remove(itemToListFor);
			itemToListFor.Items.Add(itemToAdd);
			_takesToExport.Insert(existingPosition, itemToListFor);
		}
	}

	/// <summary>
	/// Checks the listed ids against the database before opening the dialog; with ids 3, 5 and 9
	/// listed and only {3, 9} found, item 5 is logged and removed, and the message carries [3, 9].
	/// </summary>
	public void Export()
	{
		var recordingsToExport = TakesToExport
			.SelectMany(e => e.Items)
			.ToArray();

		var listedIds = recordingsToExport
			.Select(item => item.TakeId)
			.ToArray();

		if (listedIds.Length == 0)
		{
			return;
		}

		HashSet<int> existingIds;
		try
		{
			existingIds = _unitOfWork.DoReadOnly(db => db.Takes.Where(t => listedIds.Contains(t.Id)).Select(t => t.Id).ToHashSet());
		}
		catch (Exception ex)
		{
			MotionCatalyst.Logging.Log.VM.Warn(ex,
				"Could not check which recordings in the export list still exist.");
			// If the lookup fails, every listed id is treated as existing, so the export still
			// proceeds with the full list.
			existingIds = listedIds.ToHashSet();
		}

		foreach (var staleItem in recordingsToExport.Where(item => !existingIds.Contains(item.TakeId)))
		{
			MotionCatalyst.Logging.Log.VM.Warn(
				$"Recording {staleItem.TakeId} was deleted, so it is removed from the export list.");
			RemoveFromExportList(staleItem);
		}

		var takeIdsToExport = listedIds.Where(existingIds.Contains).ToArray();
		if (takeIdsToExport.Length == 0)
		{
			return;
		}

		Messenger.Default.Send(new ShowExportDataDialogMessage(takeIdsToExport));
	}

	public bool IsListEmpty
	{
		get => _isListEmpty;
		set => this.RaiseAndSetIfChanged(ref _isListEmpty, value);
	}

	/// <summary>
	/// Only take payloads show the drop-zone hint, while DragStopped clears it for any drag.
	/// </summary>
	public void DragStarted(IDragInfo dragInfo)
	{
		if (dragInfo?.Data is ITakeVM)
		{
			ShowDropZoneIndication = true;
		}
	}
	public bool ShowDropZoneIndication
	{
		get => _showDropZoneIndication;
		set => this.RaiseAndSetIfChanged(ref _showDropZoneIndication, value);
	}

	public void DragStopped(IDragInfo dragInfo)
	{
		ShowDropZoneIndication = false;
	}

	/// <summary>
	/// Only takes get the highlight adorner and a Move effect; any other payload is refused with
	/// None.
	/// </summary>
	void IDropTarget.DragOver(IDropInfo dropInfo)
	{
		if (dropInfo.Data is ITakeVM)
		{
			dropInfo.DropTargetAdorner = DropTargetAdornerType.Highlight;
			dropInfo.ActiveEffects = DragDropEffects.Move;
		}
		else
		{
			dropInfo.ActiveEffects = DragDropEffects.None;
		}
	}

	void IDropTarget.Drop(IDropInfo dropInfo)
	{
		if (dropInfo.Data is not ITakeVM takeVm)
		{
			return;
		}

		_ = CreateExportTakeVM(takeVm);
		AddTake(takeVm);
	}

	public void ClearExportList()
	{
		_takesToExport.Clear();
	}

	/// <summary>
	/// The owning group is taken out, the item is removed from it, and the group goes back at its
	/// old index only if items remain, so removing a student's last recording drops that student's
	/// group.
	/// </summary>
	public void RemoveFromExportList(IExportTakeItemVM takeToRemove)
	{
		foreach (var t in _takesToExport.Items)
		{
			if (t.Items.Contains(takeToRemove))
			{
				var existingPosition = _takesToExport.Items.IndexOf(t);

				_takesToExport.Remove(t);

				_ = t.Items.Remove(takeToRemove);

				if (t.Items.Count > 0)
				{
					_takesToExport.Insert(existingPosition, t);
				}
			}
		}
	}
}
