namespace TelnoRen.Utilities.Threads.DataWorker
{
    /// <summary>
    /// Lifecycle states in order. Each Requested value marks a change asked for but not yet
    /// reached, so it sits between two settled states. Dead is last.
    /// </summary>
    public enum WorkerStatus
    {
        /// <summary>
        /// The worker has been created
        /// </summary>
        Created,

        /// <summary>
        /// Run has been requested
        /// </summary>
        RunRequested,

        /// <summary>
        /// Worker is running
        /// </summary>
        Running,

        /// <summary>
        /// Suspend has been requested.
        /// </summary>
        SuspendRequested,

        /// <summary>
        /// Worker is suspended
        /// </summary>
        Suspended,


        /// <summary>
        /// Kill has been requested
        /// </summary>
        KillRequested,

        /// <summary>
        /// Worker tread is dead
        /// </summary>
        Dead,
    }
}
