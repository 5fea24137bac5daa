/*
 * Loads a single .take file, or imports one or more, and routes each import's completion into the
 * stack model and a callback from the caller. LoadOrImportTakeFileAsync validates the path and
 * reuses a take already stored under that path. Otherwise it runs an import worker to the end on a
 * pool thread and reports failure through a logged error and a dialog message. ImportTakeFiles
 * does not run the worker itself. It sends the worker in a ProcessImportRecordingsMessage and
 * returns it without disposing it. Dialogs are requested through the default messenger, not shown
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Recordings;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities.Threads;
using UnitsNet;
using TakeTypeEnum = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum;

namespace TelnoRen.Model;

/// <summary>
/// Represents the model for handling loading of a take.
/// </summary>
public sealed class TakeLoadModel : ITakeLoadModel
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly PersistenceModel _persistenceModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IStackModel _stackModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="TakeLoadModel"/> class.
    /// </summary>
    /// <param name="unitOfWork">The unit of work for database operations.</param>
    /// <param name="persistenceModel">The model used for saving and loading takes.</param>
    /// <param name="activeStudentService">The service for accessing the active student.</param>
    /// <param name="sportActivityModel">The model holding the current sport selection.</param>
    /// <param name="stackModel">The model managing the render loop.</param>
    public TakeLoadModel(IUnitOfWork unitOfWork, PersistenceModel persistenceModel, IActiveStudentService activeStudentService, ISportActivityModel sportActivityModel, IStackModel stackModel)
    {
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
    }

    /// <summary>
    /// Loads or imports a take file asynchronously.
    /// </summary>
    /// <param name="filePath">The path to the file.</param>
    /// <param name="actionAfterLoadOrImport">Action to be executed after import.</param>
    /// <returns>True if the take file is successfully loaded or imported, false otherwise.</returns>
    public async Task<bool> LoadOrImportTakeFileAsync(string filePath, Action<Take, Student> actionAfterLoadOrImport)
    {
	    // Checks run from cheapest to most costly: empty path, file existence, extension, then a
	    // database lookup. An empty path or a wrong extension is only logged, while a missing file
	    // also sends the not-found dialog.
	    try 
	    {
		    if (string.IsNullOrEmpty(filePath))
		    {
			    Log.App.Error("Invalid file path: the path is empty");
			    return false;
		    }

		    if (!File.Exists(filePath))
		    {
			    Log.App.Warn($"Take file not found: {filePath}");
			    ShowTakeFileNotFoundDialog();
			    return false;
		    }

		    if (!ValidateAllFilesTakeExtension(new[] { filePath }))
		    {
			    Log.App.Error($"File is not a .take file: {filePath}");
			    return false;
		    }

		    // A file that was imported before is not imported again. The stored take goes to the
		    // stack and to the callback on the main UI thread, and the method reports success.
		    Take importedTake = _persistenceModel.TryGetTakeByFilePath(filePath);
		    if (importedTake != null)
		    {
			    ThreadingDiscipline.Instance.MainUiThreadInvoke(() =>
			    {
				    _stackModel.Add(importedTake.Id);
				    actionAfterLoadOrImport?.Invoke(importedTake, importedTake.Session?.Student);
			    });
			    return true;
		    }

		    SportEnum sportEnum;
		    try
		    {
			    // Reading the sport can throw ObjectDisposedException while the application shuts
			    // down; that case is logged as a warning and returns false without the failure
			    // dialog.
			    sportEnum = _sportActivityModel.Sport.Value;
		    }
		    catch (ObjectDisposedException exception)
		    {
			    Log.App.Warn(exception, "Take file import abandoned: application is shutting down");
			    return false;
		    }

		    bool imported = false;
		    Exception itemFailure = null;
		    // No student is passed to this worker, unlike in ImportTakeFiles. The worker is
		    // disposed once the import has finished and the result has been decided.
		    using (var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork, _activeStudentService.ActiveInstructorId, null, sportEnum, [filePath]))
		    {
			    // Any completion marks the import as done and pushes the take to the stack. The
			    // callback runs only when progress equals exactly 100% and the take is not a
			    // video. Exceptions from the stack model or the callback are captured instead of
			    // being thrown back into the worker.
			    worker.ItemComplete += (_, _, take, progress) =>
			    {
				    imported = true;
				    try
				    {
					    _stackModel.Add(take.Id);
					    if (progress.Percent.Equals(100.0 ))
					    {
						    if (take.Type != TakeTypeEnum.Video)
							    actionAfterLoadOrImport?.Invoke(take, take.Session?.Student);
					    }
				    }
				    catch (Exception exception)
				    {
					    // The ??= operator keeps only the first failure, whether it comes from a
					    // completion handler or from ItemFailed. Any failure makes the method
					    // return false after the worker has finished.
					    itemFailure ??= exception;
				    }
			    };
			    worker.ItemFailed += (_, exception) => itemFailure ??= exception;
			    // RunAsync is waited on synchronously inside a pool thread, so the calling thread
			    // is free while the import runs. A fault from RunAsync arrives as an
			    // AggregateException in the outer catch.
			    await Task.Run(() => worker.RunAsync().Wait());

			    if (itemFailure != null)
			    {
				    Log.App.Error(itemFailure, "Failed to import take file");
				    ShowImportFailedDialog();
				    return false;
			    }

			    // True only if at least one item completed. If the worker ends without completing
			    // or failing any item, the result is false and no dialog is sent.
			    return imported;
		    }
	    }
	    catch (Exception exception)
	    {
		    Log.App.Error(exception, "Failed to import take file");
		    ShowImportFailedDialog();
		    return false;
	    }
	}

    public IDatabaseImportWorker ImportTakeFiles(string[] filePaths, Student student, Action<Take, Student> actionAfterLoadOrImport)
    {
        // Unlike the single-file path, empty input throws instead of returning false, and the
        // files are not checked for existence or extension here.
        if (filePaths == null || filePaths.Length == 0)
        {
            throw new ArgumentException("File paths cannot be null or empty", nameof(filePaths));
        }

        // The worker is returned and sent for processing, so it is not disposed here.
        var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork,
            _activeStudentService.ActiveInstructorId, student, _sportActivityModel.Sport.Value, filePaths);

        worker.ItemComplete += (completedItemCount, itemCount, take, progress) =>
        {
	        // Same routing as the single-file handler (every take to the stack, callback only for
	        // non-video takes at 100%), but exceptions here are not captured.
	        _stackModel.Add(take.Id);
	        if (progress.Percent.Equals(100.0 ))
	        {
		        // Video takes remain in library but shouldn't active
		        if (take.Type != TakeTypeEnum.Video)
			        actionAfterLoadOrImport?.Invoke(take, take.Session?.Student);
	        }
        };

        // Receivers of this message get the worker; this method does not start it itself.
        Messenger.Default.Send(new ProcessImportRecordingsMessage(worker));

        return worker;
    }

    public bool ValidateAllFilesTakeExtension(string[] filePaths)
    {
        if (filePaths == null || filePaths.Length == 0)
        {
            return false;
        }

        // The extension is compared case-insensitively, so "A.TAKE" passes. A single file with
        // another extension makes the whole set invalid.
        return filePaths.Select(fileName => new System.IO.FileInfo(fileName)).All(info => info.Extension.Equals(".take", StringComparison.OrdinalIgnoreCase));
    }

    #region Dialogs

    private static void ShowImportFailedDialog()
    {
        ShowOpenFailedDialog(Loc.Service.GetString("Dialog.OpenTakeFile.Failed.Message"));
    }

    private static void ShowTakeFileNotFoundDialog()
    {
        ShowOpenFailedDialog(Loc.Service.GetString("Dialog.OpenTakeFile.NotFound.Message"));
    }

    /// <summary>
    /// Every open failure uses the same title, a single OK button and the OpenFailed dialog kind;
    /// only the description text differs.
    /// </summary>
    private static void ShowOpenFailedDialog(string description)
    {
        var message = new TelnoRenDialogMessage(
            Loc.Service.GetString("Dialog.OpenTakeFile.Failed.Title"),
            description,
            MessageBoxButton.OK,
            TelnoRenDialogsEnum.OpenFailed);
        Messenger.Default.Send(message);
    }

    #endregion Dialogs
}
