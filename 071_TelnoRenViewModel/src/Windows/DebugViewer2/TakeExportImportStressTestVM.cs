/*
 * Runs an endless export/delete/import cycle on the take selected in the stack. Each pass exports
 * the selected take into a fixed folder and deletes the take. It then imports every file in that
 * folder for the active student, waits until the stack holds a take, and selects the first one so
 * the next pass works on it. With nothing selected, a pass just waits 150 ms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer2;

namespace TelnoRen.ViewModel.Windows.DebugViewer2
{
	public sealed class TakeExportImportStressTestVM : ReactiveObject, ITakeExportImportStressTestVM
	{
		private readonly IActiveStudentService _activeStudentService;
		private readonly IStackVM _stackVM;
		private readonly IQuickStartPanelVM _quickStart;
		private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _exportImportCommand;

		public TakeExportImportStressTestVM(IActiveStudentService activeStudentService, IStackVM stackVM, IQuickStartPanelVM quickStart)
		{
			this._activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
			_stackVM = stackVM;
			_quickStart = quickStart;

			_exportImportCommand = ReactiveCommand.CreateFromTask(ExportImportLoopAsync);
		}

		private async Task ExportImportLoopAsync()
		{
			while (true)
			{
				await ExportImportAsync();
			}
		}

		private async Task ExportImportAsync()
		{
			// With no selection this waits briefly and returns, so the outer loop polls for a
			// selection.
			if (_stackVM.SelectedTake == null)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(150));
				return;
			}

			// TakeID and DeleteTakeAsync are used below, so the selection is read as a
			// StackTakeVM.
			var take = _stackVM.SelectedTake as StackTakeVM;

			// The folder is emptied first so that GetFiles later returns only this pass's export.
			// Any delete error, such as a missing folder, is ignored, and the folder is then
			// created again.
			try { System.IO.Directory.Delete(@"C:\if\takes\exported", recursive: true); } catch { }
			System.IO.Directory.CreateDirectory(@"C:\if\takes\exported");

			var pleaseWaitVm = _stackVM.StartNewExportSession
			(
				takeIds: new List<int>() { take.TakeID },
				selectedPath: @"C:\if\takes\exported"
			);

			// Disposing the please-wait view model only after RunAsync finishes means the export
			// is complete before the folder is read.
			using(pleaseWaitVm)
			{
				await pleaseWaitVm.RunAsync();
			}

			var exportedFile = System.IO.Directory.GetFiles(@"C:\if\takes\exported");

			// The original take is removed after its export and before the import.
			await take.DeleteTakeAsync();

			var student = _activeStudentService.ActiveStudent;
			pleaseWaitVm = _quickStart.ProcessImportRecordings(exportedFile, student);

			using (pleaseWaitVm)
			{
				await pleaseWaitVm.RunAsync();
			}

			// Polls every 150 ms until the stack has at least one take, then selects index 0 for
			// the next pass.
			while(_stackVM.Takes.Count == 0)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(150));
			}

			_stackVM.SelectedTake = _stackVM.Takes[0];
		}

		public void Dispose()
		{
			_exportImportCommand.Dispose();
		}

		public ICommand Start => _exportImportCommand;
	}
}
