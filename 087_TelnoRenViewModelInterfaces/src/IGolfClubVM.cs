/*
 * Wraps a domain Club entity with a name and a ClubTypeEnum type, and raises ReactiveUI property
 * notifications.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IGolfClubVM : IReactiveObject
    {
        Club Club { get; }

        string Name { get; }

        ClubTypeEnum Type { get; }
    }
}
