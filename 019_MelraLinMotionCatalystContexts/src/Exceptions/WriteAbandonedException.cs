namespace MelraLin.MotionCatalyst.Contexts.Exceptions
{
    /// <summary>
    /// Raised when the database stays locked past the retry window. The change was not
    /// saved; the caller is expected to tell the user and move on, rather than hang.
    /// </summary>
    public sealed class WriteAbandonedException : Exception
    {
        /// <summary>
        /// Waited and attempts go into the message; lastError becomes the inner exception, so the
        /// cause of the final lock survives.
        /// </summary>
        public WriteAbandonedException(TimeSpan waited, int attempts, Exception lastError)
            : base($"The database stayed locked for {waited.TotalSeconds:F0} seconds over {attempts} attempts, so the write was abandoned and nothing was saved.", lastError)
        {
            Waited = waited;
            Attempts = attempts;
        }

        public TimeSpan Waited { get; }

        public int Attempts { get; }
    }
}
