/*
 * Builds database import workers that use the current instructor, the active student and the
 * selected sport. Each worker is subscribed so that every take it finishes importing is added to
 * the stack model by its id. The factory keeps no state for each worker. Its only link to a worker
 * is the ItemComplete handler, which stays attached for as long as the worker is alive.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using UnitsNet;

namespace TelnoRen.Model.State;

public class DatabaseImportWorkerFactory
{
    private readonly PersistenceModel _persistenceModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IStackModel _stackModel;

    public DatabaseImportWorkerFactory(PersistenceModel persistenceModel, IUnitOfWork unitOfWork, IActiveStudentService activeStudentService, ISportActivityModel sportActivityModel, IStackModel stackModel)
    {
        // Every dependency is required, so a null argument fails here instead of later, when a
        // worker is created or an item completes.
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
    }

    public DatabaseImportWorker CreateImportWorkerForActiveStudent(IEnumerable<string> importFilePaths)
	{
			// The sport's Value is read at this moment, so the worker keeps the sport that was
			// selected when it was created, even if the selection changes before it runs.
			var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork,
			_activeStudentService.ActiveInstructorId, _activeStudentService.ActiveStudent, _sportActivityModel.Sport.Value, importFilePaths);

        worker.ItemComplete += WorkerOnItemComplete;

		return worker;
	}

	private void WorkerOnItemComplete(int completedItemCount, int itemCount, Take completedItem, Ratio progress)
	{
		// A completion that carries no take is ignored, so the stack model receives only real take
		// ids.
		if (completedItem != null)
		{
            _stackModel.Add(completedItem.Id);
		}
	}
}
