/*
 * Immutable name and email pair; both must be given at creation.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Entities;

public sealed class Owner
{
    public required string Name { get; init; }
    public required string Email { get; init; }
}
