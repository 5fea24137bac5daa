namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>   Base class for exceptions whose message starts with a fixed prefix. </summary>
public abstract class BaseCustomException : Exception
{
    protected BaseCustomException(string message) : base(message) { }
    protected BaseCustomException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>   Prefix placed in front of the message. </summary>
    public abstract string Prefix { get; }

    /// <summary>   Gets the message with the prefix in front of it exactly once </summary>
    public override string Message
    {
        get
        {
            // Every copy of the prefix is removed from the stored text before one is put in front,
            // so "SCNoLicenseException: no seat" keeps a single prefix instead of gaining a
            // second.
            return Prefix.Length > 0
                ? Prefix + base.Message.Replace(Prefix, "")
                : base.Message;
        }
    }
}
