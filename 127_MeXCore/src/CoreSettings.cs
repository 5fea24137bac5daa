namespace MeXCore
{
    /// <summary>
    /// Settings shared by the whole library.
    /// </summary>
    public static class CoreSettings
    {
        private static bool recordingCancelWindow = true;

        /// <summary>
        /// Whether recording shows a modal window with a Cancel button until it ends.
        /// </summary>
        public static bool RecordingCancelWindow
        {
            get { return recordingCancelWindow; }
            set { recordingCancelWindow = value; }
        }
    }
}
