namespace MotionCatalyst.Installation.Windows
{
    /// <summary>
    /// The application's registry key, or one of its values, does not exist: the program is not
    /// installed on this machine, or its installation is incomplete.
    /// </summary>
    public sealed class AppRegistryKeyNotFoundException : Exception
    {
        public AppRegistryKeyNotFoundException(string message)
            : base(message)
        {
        }

        public AppRegistryKeyNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
