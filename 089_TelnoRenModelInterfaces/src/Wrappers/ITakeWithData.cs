using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;

namespace TelnoRen.Model.Interfaces.Wrappers;

/// <summary>
/// Public read-only view of a wrapped <see cref="Take"/> plus its loaded
/// data-file content. Consumers (node/timeline plugins, calculation engines)
/// should type-hint against this interface instead of the concrete
/// <c>TelnoRen.Model.WrapperObjects.TakeWithData</c> class.
/// </summary>
public interface ITakeWithData
{
    /// <summary>
    /// Byte snapshot of this take's loaded data files — exposed behind
    /// the <see cref="ITakeWithData"/> interface so plugin consumers
    /// don't carry a hard dependency on the concrete
    /// <c>WrapperObjects.TakeWithData</c> class.
    /// </summary>
    TakeData DataFromFiles { get; }

    /// <summary>
    /// The underlying wrapped <see cref="Take"/> domain entity. Exposed on
    /// the read-only surface so plugin consumers can type-hint against
    /// <see cref="ITakeWithData"/> without also referencing the concrete
    /// <c>TelnoRen.Model.WrapperObjects.TakeWithData</c> class
    /// solely to reach the entity.
    /// </summary>
    Take Entity { get; }

    /// <summary>
    /// Identifier of the wrapped take — matches
    /// <c>Entity.TakeId</c>. Exposed on the read-only surface so
    /// plugin consumers can log / key-by-id without reaching through
    /// the entity.
    /// </summary>
    int Id { get; }

    /// <summary>
    /// True when the take has at least one loaded force-plate sample
    /// stream.
    /// </summary>
    bool HasForceData();

    /// <summary>
    /// True when the take has at least one loaded pressure-pad sample
    /// stream.
    /// </summary>
    bool HasPressureData();

    /// <summary>
    /// True when the take has any Center-of-Pressure distribution data
    /// loaded.
    /// </summary>
    bool HasCoPDistributionData();
}
