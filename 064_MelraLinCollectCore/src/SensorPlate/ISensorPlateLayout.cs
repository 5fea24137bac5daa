/*
 * Base layout contract: a sensor plate layout exposes only its total two-dimensional area.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate;

public interface ISensorPlateLayout
{
    Length2d TotalArea { get; }
}
