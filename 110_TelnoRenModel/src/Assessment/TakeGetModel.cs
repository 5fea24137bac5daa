/*
 * Loads takes from persistence through the unit of work. It returns either one take with its video
 * and data, wrapped together with its data files, or every take of a given session. When a loaded
 * take's activity is unspecified, the sport's default activity is filled in before wrapping.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Profiling;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Wrappers;

namespace TelnoRen.Model.Assessment;

public class TakeGetModel : ITakeGetModel
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITakeDataFilesService _takeDataFiles;

    public TakeGetModel(IUnitOfWork unitOfWork, ITakeDataFilesService takeDataFiles)
    {
        _unitOfWork = unitOfWork;
        _takeDataFiles = takeDataFiles;
    }

    public ITakeWithData OpenTakeWithData(int takeID)
    {
        // The outer span covers both the database read and the wrapping below.
        using var testReportProfiler = DotNetProfiler.Span("TestReportModeModel.OpenTake");

        Take? take;
        using (DotNetProfiler.Span("Read take from DB"))
        {
            // Read-only access; take is null when no take has this ID.
            take = _unitOfWork.DoReadOnly(db => db.GetTakeWithVideoAndData(takeID));

            if (take != null)
            {
                SportEnum sportId = take.SportID;
                ActivityEnum default_activity = MelraLin.Common.ActivityFallbackLogic.GetDefaultActivityEnumBySport(sportId);
                // The default replaces only an unspecified activity, and it is skipped when the
                // sport has no default itself.
                if (default_activity != ActivityEnum.Unspecified
                    && take.Activity == ActivityEnum.Unspecified)
                {
                    take.Activity = default_activity;
                }
            }
        }

        // The take, possibly null, is passed on as it is to build the wrapper with its data files.
        return TakeWithDataExtensions.GetTakeWithData(_takeDataFiles, take);
    }

    public List<Take> GetAllTakesForCurrentSession(ISession? activeSession)
    {
        // Uses Do rather than DoReadOnly, and the session passed in may be null.
        return _unitOfWork.Do(ctx => ctx.GetAllTakesForSession(activeSession));
    }
}
