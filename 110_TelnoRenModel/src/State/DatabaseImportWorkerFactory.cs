namespace TelnoRen.Model.State;

using System;
using System.Collections.Generic;
using DatabaseTools;
using Interfaces;
using Interfaces.Persistence.DB;
using Interfaces.State;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using Persistence.DB;

/// <summary>
/// Factory model for creating DatabaseImportWorker instances configured for import operations.
/// </summary>
public class DatabaseImportWorkerFactory
{
    private readonly PersistenceModel _persistenceModel;
    private readonly IDbRepository _dbRepository;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IStackModel _stackModel;

    public DatabaseImportWorkerFactory(
        PersistenceModel persistenceModel,
        IDbRepository dbRepository,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        IStackModel stackModel)
    {
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
    }

    /// <summary>
    /// Creates a DatabaseImportWorker configured with the active student and importPath.
    /// </summary>
    /// <param name="importFilePaths">Paths of the files to import.</param>
    /// <returns>The configured import worker.</returns>
    public DatabaseImportWorker CreateImportWorkerForActiveStudent(IEnumerable<string> importFilePaths)
    {
        // Unlike TakeLoadModel, this factory assigns the active student, read when the worker is
        // created. Later changes to the active student do not affect a worker that already exists.
        var worker = new DatabaseImportWorker(_persistenceModel, _dbRepository, _activeStudentService.ActiveInstructorId, _activeStudentService.ActiveStudent, _sportActivityModel.Sport.Value, importFilePaths);
        // The handler is attached before the worker is returned so no completion can be missed.
        // The caller owns the worker, has to run and dispose it, and the handler stays attached
        // for the worker's lifetime.
        worker.ItemComplete += WorkerOnItemComplete;
        return worker;
    }

    /// <summary>
    /// Handles completion events for individual take items during import processing.
    /// Updates the stack model with completed take IDs.
    /// </summary>
    /// <param name="completedItemCount">Number of items completed so far.</param>
    /// <param name="itemCount">Total number of items to process.</param>
    /// <param name="completedItem">The Take instance that completed import processing.</param>
    /// <param name="progress">Current progress information for the import operation.</param>
    private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take? completedItem, UnitsNet.Ratio progress)
    {
        // The completed item may be null here, and a null item is skipped. This handler adds every
        // non-null take regardless of progress or take type, including REANALYSIS takes.
        if (completedItem != null)
        {
            _stackModel.Add(completedItem.id);
        }
    }
}
