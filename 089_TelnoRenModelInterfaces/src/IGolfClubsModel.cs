/*
 * Disposable model exposing all golf clubs as an editable DynamicData source list.
 */
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;

namespace TelnoRen.Model.Interfaces;

public interface IGolfClubsModel : IDisposable
{
    ISourceList<Club> AllClubs { get; }
}
