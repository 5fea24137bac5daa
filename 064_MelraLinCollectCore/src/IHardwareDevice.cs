/*
 * Ties a device to its address and identifier, and lets it be compared with identifiers.
 */
using System;

namespace MelraLin.Collect.Core {
    public interface IHardwareDevice<TIdentifier, out TAddress> : IEquatable<TIdentifier> {
        TAddress    Address    { get; }
        TIdentifier Identifier { get; }
    }
}
