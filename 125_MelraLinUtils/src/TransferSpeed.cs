namespace MelraLin.Utils
{
    /// <summary>
    /// A data rate, kept as whole bytes per second (1 KB = 1024 bytes).
    /// </summary>
    public readonly struct TransferSpeed
    {
        private readonly long _bytesPerSecond;

        private TransferSpeed(long bytesPerSecond)
        {
            _bytesPerSecond = bytesPerSecond;
        }

        public double TotalKiloBytes => _bytesPerSecond / 1024.0;

        /// <summary>
        /// The speed of the given number of bytes per second.
        /// </summary>
        public static TransferSpeed FromBytes(long bytesPerSecond) => new TransferSpeed(bytesPerSecond);
    }
}
