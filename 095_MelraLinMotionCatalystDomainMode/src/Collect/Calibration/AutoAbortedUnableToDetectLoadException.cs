namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

/// <summary>
/// Thrown when automatic calibration stopped because devices have no valid stored zero level and need the
/// user to confirm the plate is empty before a forced calibration. <see cref="ConsentType"/> tells which
/// kind of consent is needed.
/// </summary>
public sealed class AutoAbortedUnableToDetectLoadException : CalibrationFailedException
{
    /// <summary>
    /// Tells which kind of user consent the forced calibration needs.
    /// </summary>
    public readonly ForcedCalibrationUserConsentType ConsentType;

    /// <summary>
    /// The devices that still need the user's consent. Empty when no devices were named
    /// (see <see cref="AutoAbortedUnableToDetectLoadException(ForcedCalibrationUserConsentType)"/>).
    /// </summary>
    public IReadOnlyList<string> DevicesNeedingConsent { get; }
    
    /// <summary>
    /// Creates the exception without naming the devices that need consent;
    /// <see cref="DevicesNeedingConsent"/> stays empty here.
    /// </summary>
    public AutoAbortedUnableToDetectLoadException(ForcedCalibrationUserConsentType consentType)
        : this(consentType, Array.Empty<string>())
    {
    }

    /// <summary>
    /// Carries no calibration results; a null device list is shown and stored as empty.
    /// </summary>
    public AutoAbortedUnableToDetectLoadException(ForcedCalibrationUserConsentType consentType,
        IReadOnlyList<string> devicesNeedingConsent)
        : base(Array.Empty<ICalibrationResult>(),
            "Automatic calibration stopped. These devices have no valid stored zero level and need the user to " +
            $"confirm the plate is empty before a forced calibration: [{string.Join(", ", devicesNeedingConsent ?? Array.Empty<string>())}]")
    {
        ConsentType = consentType;
        DevicesNeedingConsent = devicesNeedingConsent ?? Array.Empty<string>();
    }
}
