/*
 * Abstract base for force plate and pressure pad info that fixes their shared identity and
 * placement properties, with identifier, address and version types chosen by each subclass; it
 * holds no state itself.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;

namespace TelnoRen.Model.Setup;


public abstract class SensorPlateInfoBase<TId, TAddress, TVersion>
{
    protected SensorPlateInfoBase()
    { }

    public abstract TAddress Address { get; }
    public abstract Length2d Anchor { get; }
    public abstract Length2d CenterPosition { get; }
    public abstract Guid Id { get; }
    public abstract TId Identifier { get; }
    public abstract Guid LayoutDeviceId { get; }
    public abstract string Name { get; }
    public abstract Angle Orientation { get; }
    public abstract TVersion Version { get; }
    public abstract Angle RotationCcw { get; }
}
