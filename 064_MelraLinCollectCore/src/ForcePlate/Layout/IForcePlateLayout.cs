using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.ForcePlate.Layout;

/// <summary>
/// How the plates of a force plate device are laid out; TotalArea covers all of them.
/// </summary>
public interface IForcePlateLayout
{
    Length2d TotalArea { get; }
}
