namespace MelraLin.MotionCatalyst.Contexts.Exceptions
{
    /// <summary>
    /// Marks an exception as an expected operational outcome rather than a failure: it still
    /// rolls back and propagates, but is logged at Information instead of Error.
    /// </summary>
    public interface IExpectedOperationException
    {
    }
}
