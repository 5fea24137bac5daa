using System.Diagnostics.CodeAnalysis;

namespace MelraLin.Collect.Foresight;

/// <summary>
/// Carries the SDK's message with the SDK error as the inner exception.
/// </summary>
[SuppressMessage("Maintainability", "RS0016:Add public types and members to the declared API")]
// 99.9% it'll be wrapped around an exception from the Foresight SDK, so no need for other constructors
public sealed class ForesightLicensingException(string message, System.Exception e) : Exception(message, e);
