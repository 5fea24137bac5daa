/*
 * Immutable value pairing a force plate's layout device id, display name and oriented footprint.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.SensorPlate.Versions;

public readonly record struct ForcePlateDescriptor(Guid LayoutDeviceId, string Name, OrientedSize Size);
