/*
 * A device address paired with its hardware type, and comparable for equality with other such
 * addresses.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IHardwareDeviceAddress<TIdentifier, THardwareType> : IEquatable<IHardwareDeviceAddress<TIdentifier, THardwareType>>
    {
        TIdentifier Address { get; }
        THardwareType Type { get; }
    }
}
