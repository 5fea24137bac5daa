namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>   Exception for a license. </summary>
[Serializable]
public class LicenseConfigurationException : Exception
{
    /// <summary>
    /// Exception that is thrown when license checks in code are not the same as the licenser. For example, if the
    /// date is off by a day, we don't want to charge the user for miscalculations.
    /// </summary>
    public LicenseConfigurationException() { }

    /// <summary>
    /// Exception that is thrown when license checks in code are not the same as the licenser. For example, if the
    /// date is off by a day, we don't want to charge the user for miscalculations.
    /// </summary>
    public LicenseConfigurationException(string message) : base(message) { }

    /// <summary>
    /// Exception that is thrown when license checks in code are not the same as the licenser. For example, if the
    /// date is off by a day, we don't want to charge the user for miscalculations.
    /// </summary>
    public LicenseConfigurationException(string message, Exception innerException) : base(message, innerException) { }
}

/// <summary>   Exception for a missing license. </summary>
public sealed class SCNoLicenseException : BaseCustomException
{
    /// <summary>
    /// Exception that is thrown when no license is available.
    /// </summary>
    /// <param name="message"></param>
    public SCNoLicenseException(string message) : base(message) { }

    /// <summary>   Gets the prefix placed in front of the message </summary>
    public override string Prefix => "SCNoLicenseException: ";
}
