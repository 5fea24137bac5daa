/*
 * Wraps a domain golf club for binding, rejecting a null club at construction and exposing its
 * name and type read-only.
 */
using MelraLin.DomainModel.Core;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using Club = MelraLin.MotionCatalyst.DomainModel.Entities.Golf.Club;

namespace TelnoRen.ViewModel.General;

public sealed class GolfClubVM(Club club) : ReactiveObject, IGolfClubVM
{
    public Club Club { get; } = club ?? throw new ArgumentNullException(nameof(club));

    public string Name => Club.Name;

    public ClubTypeEnum Type => Club.Type;
}
