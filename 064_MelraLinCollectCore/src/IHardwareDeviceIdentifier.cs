using System;

namespace MelraLin.Collect.Core
{
    /// <summary>
    /// A strongly typed id for a harware device of <typeparamref name="TIdentifier"/> type.
    /// </summary>
    /// <typeparam name="TIdentifier">The reference type to use to identify this specific hardware device - such as a port name or ID</typeparam>
    public interface IHardwareDeviceIdentifier<TIdentifier, THardwareType> : IEquatable<IHardwareDeviceIdentifier<TIdentifier, THardwareType>>
    {
        /// <summary>
        /// Equality is defined on the interface, so identifiers can compare equal across different
        /// implementations.
        /// </summary>
        TIdentifier Identifier { get; }
        THardwareType Type { get; }

        /// <summary>
        /// The identifier as one string, as stored in settings.
        /// </summary>
        string ToStringId();
    }
}
