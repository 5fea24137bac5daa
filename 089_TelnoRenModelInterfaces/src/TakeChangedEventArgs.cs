using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces;

/// <summary>
///     Event arguments for when a Take changes
/// </summary>
public sealed class TakeChangedEventArgs(Take take) : EventArgs
{
    /// <summary>
    /// A null take throws at construction, so handlers can read Take without a null check.
    /// </summary>
    public Take Take { get; } = take ?? throw new ArgumentNullException(nameof(take));
}
