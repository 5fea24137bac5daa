/*
 * A device identifier paired with its hardware type, equatable with others, and turned into a
 * string id by ToStringId.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IHardwareDeviceIdentifier<TIdentifier, THardwareType> :  IEquatable<IHardwareDeviceIdentifier<TIdentifier, THardwareType>>
    {
        TIdentifier Identifier { get; }
        THardwareType Type { get; }

        string ToStringId();
    }
}
