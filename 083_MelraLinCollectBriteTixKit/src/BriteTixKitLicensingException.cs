/*
 * Sealed exception that carries a message and wraps the causing exception as its inner exception.
 */
using System;

namespace MelraLin.Collect.BriteTixKit;

public sealed class BriteTixKitLicensingException : Exception {
    /// <summary>
    /// This is the only constructor, so every instance must be given both a message and an inner
    /// exception.
    /// </summary>
    public BriteTixKitLicensingException(string message, Exception e) : base(message, e) {
    }
}
