using System;

namespace MelraLin.Collect.Core
{
    /// <summary>
    /// Uniquely identifies a particular instance of <see cref="IHardwareSystemStreamerFactory"/>
    /// </summary>
    /// <typeparam name="TIdentifier">The type to use to identify this specific hardware device - such as a port name or ID</typeparam>
    public interface IHardwareDeviceAddress<TIdentifier, THardwareType> : IEquatable<IHardwareDeviceAddress<TIdentifier, THardwareType>>
    {
        /// <summary>
        /// Equality is defined on the interface, so addresses can compare equal across
        /// implementations.
        /// </summary>
        TIdentifier Address { get; }
        THardwareType Type { get; }
    }
}
