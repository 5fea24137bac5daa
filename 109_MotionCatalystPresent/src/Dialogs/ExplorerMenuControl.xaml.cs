/*
 * Menu control for the swing explorer that imports recordings from files, folders or older .mdb
 * databases and exports every recording as take files to a folder. It keeps one bound
 * explorer-menu view model, attached and detached through DataContext changes. Each handler first
 * clears the student search text, then asks for a path in a dialog, starts a processing session on
 * the view model, and shows a please-wait dialog unless the session has already failed. Sessions
 * are started with RunAsync and not awaited, so Failed is read as soon as RunAsync returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Logging;
using Ookii.Dialogs.Wpf;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Dialogs;

public sealed partial class ExplorerMenuControl
	: IBindUserControl<IExplorerMenuVM>
{
	/// <summary>
	/// The bound view model; null while unbound, and then every menu handler returns at once.
	/// </summary>
	private IExplorerMenuVM? _vm;

	public ExplorerMenuControl()
	{
		InitializeComponent();

		ImportSwingMenuItem.Click+= ImportSwingMenuItemClick;
		ImportRecordingsFromFolder.Click+= ImportRecordingsFromFolderClick;
		Import_V1_Database.Click+= ImportV1DatabaseMenuItemClick;
		Import_JC_Database.Click+= ImportJCDatabaseMenuItemClick;
		ExportAllRecordingsAsTakeFilesMenuItem.Click+= ExportAllRecordingsAsTakeFilesToSubFolderClick;
		// Bind and Unbind are driven by DataContext changes.
		DataContextChanged+= HandleDataContextChanged;

		// if created in xaml designer data context will be already set => binding to
		// vm will not be possible since data context chaning event will not be fired
		if (DataContext is IExplorerMenuVM vm)
			Bind(vm);
	}

	/// <summary>
	/// The old view model is unbound first, because Bind throws if one is still held.
	/// </summary>
	private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (e.OldValue is IExplorerMenuVM oldVM)
			Unbind(oldVM);
		if (e.NewValue is IExplorerMenuVM newVM)
			Bind(newVM);
	}

	/// <summary>
	/// Only one view model may be bound at a time; binding again without unbinding throws.
	/// </summary>
	public void Bind(IExplorerMenuVM newValue)
	{
		if (_vm is not null)
			throw new ArgumentException($"{nameof(_vm)} is not null");

		_vm = newValue;

		// Resets the student search text on the new view model, if it has a students list.
		if (_vm?.SwingExplorerVM?.StudentsList is not null)
			_vm.SwingExplorerVM.StudentsList.SearchText = "";
	}

	/// <summary>
	/// Clears the binding; if nothing is bound it just leaves _vm null, but another view model than
	/// the bound one throws.
	/// </summary>
	public void Unbind(IExplorerMenuVM oldValue)
	{
		var vm = oldValue;

		// attempt to unbind from differnet vm then bound	
		if (_vm != null && _vm != vm)
			throw new ArgumentException("vm argument is not same as already bound vm");

		_vm = null;
	}

	private void ImportJCDatabaseMenuItemClick(object sender, RoutedEventArgs e)
	{
		if (_vm is null) return;

		_vm.SwingExplorerVM.StudentsList.SearchText = "";

		const string PATH_SEGMENT = "JC Video\\Golf Analyzer";
		// Builds a folder on the system drive's root, e.g. "C:\" + segment gives "C:\JC Video\Golf
		// Analyzer"; My Documents is used if that folder is absent.
		var defaultFolder = Path.GetPathRoot(Environment.SystemDirectory) + PATH_SEGMENT;

		if (!Directory.Exists(defaultFolder))
			defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		var dialog = new VistaOpenFileDialog
		{
			Filter = "JC Database (*.mdb)|*.mdb",
			InitialDirectory = Path.GetFullPath(defaultFolder),
			FilterIndex = 1,
			RestoreDirectory = true,
			Title = "Locate JC database",
			Multiselect = false
		};

		dialog.ShowDialog();

		var fileName = dialog.FileName;

		// Returns when no existing file was chosen, such as after the dialog is cancelled.
		if (fileName is null || !File.Exists(fileName))
			return;

		// The session is disposed when the handler ends, after the please-wait dialog closes.
		using var vm = _vm.StartNewJCImportSession(fileName);
		// The task is started but not awaited, so Failed below holds only what is set by the time
		// RunAsync returns.
		vm.RunAsync().GetAwaiter().OnCompleted(() => { });

		if (vm.Failed)
			return;

		using var window = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, vm);
		window.ShowDialog();
	}

	private void ImportV1DatabaseMenuItemClick(object sender, RoutedEventArgs e)
	{
		if (_vm is null) return;

		_vm.SwingExplorerVM.StudentsList.SearchText = "";

		const string PATH_SEGMENT = "v1_video";
		// Same default-folder rule as the JC import, with a different folder under the system
		// drive root.
		var defaultFolder = Path.GetPathRoot(Environment.SystemDirectory) + PATH_SEGMENT;

		if (!Directory.Exists(defaultFolder))
			defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		var dialog = new VistaOpenFileDialog
		{
			Filter = "V1 Database (*.mdb)|*.mdb",
			InitialDirectory = Path.GetFullPath(defaultFolder),
			FilterIndex = 1,
			RestoreDirectory = true,
			Title = "Locate V1 database",
			Multiselect = false
		};

		dialog.ShowDialog();

		var fileName = dialog.FileName;

		if (fileName is null || !File.Exists(fileName))
			return;

		using var vm = _vm.StartNewV1ImportSession(fileName);
		vm.RunAsync().GetAwaiter().OnCompleted(() => { });

		if (vm.Failed)
			return;

		using var window = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, vm);
		window.ShowDialog();
	}

	private void ImportSwingMenuItemClick(object sender, RoutedEventArgs e)
	{
		if (_vm is null) return;

		_vm.SwingExplorerVM.StudentsList.SearchText = "";

		var wd = new VistaOpenFileDialog
		{
			Filter = ProductGlobals.ImportDialogFilter,
			FilterIndex = 1,
			RestoreDirectory = true,
			Title = "Import recordings",
			Multiselect = true
		};
		wd.ShowDialog();

		// canceled
		if (wd.FileNames is not null && wd.FileNames.Length == 0)
			return;

		var importVM = _vm.ImportVideoVM;

		if (wd.FileNames is not null)
		{
			// True when at least one chosen file's extension is not exactly ".take"; only then is
			// the import dialog shown, where the user can cancel.
			var hasAnyTakeFiles = wd.FileNames
				.Select(c => new FileInfo(c))
				.Any(c => c.Extension != ".take");

			if (hasAnyTakeFiles)
			{
				using var window = WindowManager.Instance.CreateChildWindow<ImportVideoDialog, IImportVideoVM>(this, importVM);
				window.ShowDialog();

				// canceled
				if (importVM.Cancelled)
					return;
			}
		}

		// The student picked in the import dialog (or left from an earlier import) is attached to
		// the session; null if none.
		var selectedStudent = importVM.SelectedStudent is not null
			? importVM.GetStudentFromVM(importVM.SelectedStudent)
			: null;

		using var vmForProcessingPleaseWait = _vm.StartNewImportSession(wd.FileNames!, selectedStudent);
		using var windowForProcessingPleaseWait = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, vmForProcessingPleaseWait);
		// Unlike the database imports, the please-wait window is created before the session starts
		// running.
		vmForProcessingPleaseWait.RunAsync().GetAwaiter().OnCompleted(() => { });

		if (vmForProcessingPleaseWait.Failed)
			return;

		windowForProcessingPleaseWait.ShowDialog();
	}

	private void ImportRecordingsFromFolderClick(object sender, RoutedEventArgs e)
	{
		if (_vm is null) return;

		_vm.SwingExplorerVM.StudentsList.SearchText = "";

		var dialog = new VistaFolderBrowserDialog()
		{
			Description = "Select folder(s) to import recordings from",
			Multiselect = true
		};

		bool? result = dialog.ShowDialog();

		// Returns unless the dialog was confirmed with at least one folder chosen.
		if (!result.HasValue || !result.Value || dialog.SelectedPaths.Length == 0)
			return;

		var importVM = _vm.ImportVideoVM;

		var selectedStudent = importVM.SelectedStudent is not null
			? importVM.GetStudentFromVM(importVM.SelectedStudent)
			: null;

		var dirInfo = dialog.SelectedPaths.Select(c => new DirectoryInfo(c));

		var vmForProcessingPleaseWait = _vm.StartNewImportSessionFromFolders(dirInfo, selectedStudent);
		using var windowForProcessingPleaseWait = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, vmForProcessingPleaseWait);
		vmForProcessingPleaseWait.RunAsync().GetAwaiter().OnCompleted(() => { });

		// Here a failure is reported to the user and logged, not just silently skipped.
		if (vmForProcessingPleaseWait.Failed)
		{
			MessageDialog.Current.ShowErrorDialog("Import Recordings From Folder", "Unable to import recording");
			Log.Present.Error("Unable to import take file from folder");
			return;
		}

		windowForProcessingPleaseWait.ShowDialog();
	}

	private void ExportAllRecordingsAsTakeFilesToSubFolderClick(object sender, RoutedEventArgs e)
	{
		if (_vm is null) return;

		_vm.SwingExplorerVM.StudentsList.SearchText = "";

		var dialog = new VistaFolderBrowserDialog()
		{
			Description = "Select folder to export recordings to",
			ShowNewFolderButton = true,
		};

		bool? result = dialog.ShowDialog();

		if (!result.HasValue || !result.Value || string.IsNullOrEmpty(dialog.SelectedPath))
			return;

		DirectoryInfo subFolder = new(dialog.SelectedPath);

		IProcessingPleaseWaitVM vmForProcessingPleaseWait;
		try
		{
			// Creating the export session can throw TakeExportException; that is shown and logged,
			// and nothing is run.
			vmForProcessingPleaseWait = _vm.ExportAllRecordingsAsTakeFiles(subFolder, true);
		}
		catch (TakeExportException exception)
		{
			MessageDialog.Current.ShowErrorDialog("Export All Recordings", "Error while parsing recording");
			Log.VM.Error(exception, "ExportWorkerVM: ExportAllRecordingsAsTakeFiles: Error while parsing take file");
			return;
		}

		// The session is disposed at the end of the handler only once it was created.
		using var _ = vmForProcessingPleaseWait;

		using var windowForProcessingPleaseWait = WindowManager.Instance.CreateChildWindow<ProcessingPleaseWaitDialog, IProcessingPleaseWaitVM>(this, vmForProcessingPleaseWait);
		vmForProcessingPleaseWait.RunAsync().GetAwaiter().OnCompleted(() => { });

		if (vmForProcessingPleaseWait.Failed)
		{
			Log.Present.Error("ExportWorkerVM: Unable to export take file to selected folder");
			MessageDialog.Current.ShowErrorDialog("Export All Recordings", "Error while exporting recording");
			return;
		}

		windowForProcessingPleaseWait.ShowDialog();
	}

	/// <summary>
	/// Opens the clicked button's own context menu right below it.
	/// </summary>
	private void ShowContextMenu(object sender, RoutedEventArgs e)
	{
		var button = (Button)sender;

		// Only a null sender reaches this return; a sender that is not a Button makes the cast
		// throw.
		if (button is null)
			return;

		button.ContextMenu.IsEnabled = true;
		button.ContextMenu.PlacementTarget = (Button)sender;
		button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
		button.ContextMenu.IsOpen = true;
	}
}
