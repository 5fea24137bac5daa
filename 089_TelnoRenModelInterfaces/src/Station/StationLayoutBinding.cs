using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// The resolution produced by <see cref="IStationLayoutResolver"/> for a single
/// station: which <see cref="DeviceLayout"/> (if any) the version-matching
/// heuristic picked, plus the <see cref="ISensorPlateVersion"/> the
/// <see cref="StationSnapshot"/> should advertise.
/// </summary>
/// <param name="StationId">The DB station this binding describes.</param>
/// <param name="DeviceLayoutId">
/// The DB <c>DeviceLayout.Id</c> the resolver matched, or <c>null</c> when
/// the heuristic fell through and the operator currently needs an explicit
/// pick.
/// </param>
/// <param name="Version">
/// The sensor plate version the station should advertise.
/// </param>
public sealed record StationLayoutBinding(
    Guid StationId,
    Guid? DeviceLayoutId,
    ISensorPlateVersion Version);
