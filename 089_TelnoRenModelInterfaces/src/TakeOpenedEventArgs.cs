/*
 * Event data for an opened take: the take must not be null, but its viewport may be.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces;

public sealed class TakeOpenedEventArgs(ViewPort viewPort, Take take) : EventArgs
{
    public Take Take { get; } = take ?? throw new ArgumentNullException(nameof(take));
    public ViewPort ViewPort { get; } = viewPort;
}
