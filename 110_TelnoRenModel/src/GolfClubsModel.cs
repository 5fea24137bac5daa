/*
 * Loads every club from the database once, when the model is built, into a DynamicData SourceList
 * exposed as AllClubs; disposing the model disposes that list.
 */
using DynamicData;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Interfaces;
using Club = MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club;

namespace TelnoRen.Model;

public class GolfClubsModel : IGolfClubsModel
{
    private bool _isDisposed;
    private readonly SourceList<Club> _allClubs = new();


    public GolfClubsModel(IUnitOfWork unitOfWork)
    {
        ArgumentNullException.ThrowIfNull(unitOfWork);

        // Reads inside a read-only unit of work, and the result is copied into the list. Nothing
        // in this class reloads it afterwards.
        var clubs = unitOfWork.DoReadOnly(db => db.GetAllClubs());

        _allClubs.AddRange(clubs);

        Log.Model.Info($"Loaded {clubs.Count} clubs from database");
    }

    public ISourceList<Club> AllClubs => _allClubs;

    public void Dispose()
    {
        // A second Dispose does nothing. The finally block marks the model disposed even if
        // disposing the list throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _allClubs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

}
